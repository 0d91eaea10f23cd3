using System;
using UnityEngine;

/// <summary>
/// Reads the touch (mouse button 0) and the back key and tells the observers what the user did.
/// </summary>
public class InputBroadcaster : MonoBehaviour
{
    public enum eInputType
    {
        BeginTouch,
        EndTouch,
        LeftSwipe,
        RightSwipe,
        DownSwipe,
        Escape
    }

    // A drag longer than this part of the screen width is a swipe.
    private const float SwipeRatioOfScreenWidth = 0.1f;

    private Action<eInputType> _observers;
    private Vector3 _touchBeganPosition;
    private bool _touching;

    public void AddObserver(Action<eInputType> observer)
    {
        _observers += observer;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Broadcast(eInputType.Escape);
        }

        if (Input.GetMouseButtonDown(0))
        {
            _touching = true;
            _touchBeganPosition = Input.mousePosition;
            Broadcast(eInputType.BeginTouch);
        }

        if (Input.GetMouseButtonUp(0) && _touching)
        {
            _touching = false;
            Broadcast(InputOnRelease(Input.mousePosition - _touchBeganPosition));
        }
    }

    private eInputType InputOnRelease(Vector3 drag)
    {
        if (drag.magnitude <= Screen.width * SwipeRatioOfScreenWidth)
        {
            return eInputType.EndTouch;
        }

        if (Mathf.Abs(drag.x) >= Mathf.Abs(drag.y))
        {
            return (drag.x < 0f) ? eInputType.LeftSwipe : eInputType.RightSwipe;
        }

        // There is no up swipe: an upward drag is a release.
        return (drag.y < 0f) ? eInputType.DownSwipe : eInputType.EndTouch;
    }

    private void Broadcast(eInputType inputType)
    {
        if (_observers != null)
        {
            _observers(inputType);
        }
    }
}
