using System.Collections.Generic;

namespace CalmeRel
{
    /// <summary>
    /// Observer list of one scene: senders and receivers meet by notification id.
    /// </summary>
    public class NotiCenter
    {
        public delegate void NotiHandler(int notiID, object[] parameters);
        public delegate void Canceller();

        // One registration; the canceller removes exactly this one.
        private class Observer
        {
            public int NotiID;
            public NotiHandler Handler;
            public bool Cancelled;
        }

        private List<Observer> _observers = new List<Observer>();

        public Canceller AddObserver(int notiID, NotiHandler handler)
        {
            var observer = new Observer { NotiID = notiID, Handler = handler };
            _observers.Add(observer);

            return () =>
            {
                observer.Cancelled = true;
                _observers.Remove(observer);
            };
        }

        public void Send(int notiID, params object[] parameters)
        {
            // Handlers may add or cancel observers, so walk over a copy.
            // A handler cancelled by an earlier one in this dispatch is skipped.
            foreach (Observer observer in _observers.ToArray())
            {
                if (observer.NotiID == notiID && !observer.Cancelled)
                {
                    observer.Handler(notiID, parameters);
                }
            }
        }
    }
}
