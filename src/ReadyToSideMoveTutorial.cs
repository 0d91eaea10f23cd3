/*
 * Tutorial step that waits for a tap before the side-move lesson. It shows a touch guide and
 * message and forwards touch begin as ScreenTouchDown. On touch end it sends ScreenTouchUp at once
 * and again 0.2 seconds later. The first of those delayed jobs advances the tutorial, and
 * _lockProgressNextStep keeps later taps from advancing it again.
 */
using System;

public class ReadyToSideMoveTutorial : FSMState<GameSceneDirector>
{
    public ReadyToSideMoveTutorial() : base((int)eTutorialState.ReadyToSideMove) { }
    
    private NotiCenter.Canceller _escaperFromTutorialInput;
    private bool _lockProgressNextStep = false;

    public override void Enter(GameSceneDirector owner)
    {
        var finger = GuideFinger.Show();
        finger.Guide(GuideFinger.eGuideType.Touch);

        SceneDirector.Notification.Send(Notifications.NotifyingMessageOnHUD, true
        ,SceneDirector.String.Get("UI", "TUTORIAL_TOUCH"));

        _escaperFromTutorialInput = SceneDirector.Notification.AddObserver(Notifications.InputOnTutorial, delegate(int notiID, object[] parameters)
        {
            // Inputs other than touch begin and end, such as swipes, are ignored in this step.
            var inputType = (InputBroadcaster.eInputType)parameters[0];
            if(inputType == InputBroadcaster.eInputType.BeginTouch)
                SceneDirector.Notification.Send(Notifications.ScreenTouchDown);

            else if(inputType == InputBroadcaster.eInputType.EndTouch)
            {
                SceneDirector.Notification.Send(Notifications.ScreenTouchUp);

                // Delay release input time.
                DelegationWorker.CreateReservedJob(0.2f, () =>
                {
                    SceneDirector.Notification.Send(Notifications.ScreenTouchUp);
                    if(_lockProgressNextStep == false)
                    {
                        owner.ProgressNextTutorialStep();
                        _lockProgressNextStep = true;
                    }
                });
            }
        });
    }

    public override void Execute(GameSceneDirector owner)
    {
    }

    public override void Exit(GameSceneDirector owner)
    {
        if(_escaperFromTutorialInput != null)
        {
            _escaperFromTutorialInput.Invoke();
            _escaperFromTutorialInput = null;
        }
    }
}
