/*
 * Runs the tutorial step that teaches a downward swipe. On entry it shows a guide finger animating
 * a swipe down and a HUD message, then listens for tutorial input until the step exits. Touch
 * begin and side swipes are forwarded as the matching game notifications, and touch end forces
 * LinkedPlayer to Idle. Only a down swipe both forwards its notification and advances the owner to
 * the next tutorial step. LinkedPlayer must be set before any EndTouch input arrives.
 */
using System;

public class DownJumpTutorial : FSMState<GameSceneDirector>
{
    public DownJumpTutorial() : base((int)eTutorialState.DownJump) { }
    
    public Player LinkedPlayer { get; set; }

    private NotiCenter.Canceller _escaperFromTutorialInput;

    public override void Enter(GameSceneDirector owner)
    {
        var finger = GuideFinger.Show();
        finger.Guide(GuideFinger.eGuideType.SwipeToDown);

        SceneDirector.Notification.Send(Notifications.NotifyingMessageOnHUD, true,
            SceneDirector.String.Get("UI", "TUTORIAL_DOWN_MOVE"));

        _escaperFromTutorialInput = SceneDirector.Notification.AddObserver(Notifications.InputOnTutorial, delegate(int notiID, object[] parameters)
        {
            // parameters[0] is cast to the input type, so the sender must pass it as the first
            // argument; any other input type falls through every branch and is ignored.
            var inputType = (InputBroadcaster.eInputType)parameters[0];
            
            if(inputType == InputBroadcaster.eInputType.BeginTouch)
                SceneDirector.Notification.Send(Notifications.ScreenTouchDown);
            
            else if(inputType == InputBroadcaster.eInputType.EndTouch)
                this.LinkedPlayer.ChangeState(eStateId.Idle, 0);

            else if(inputType == InputBroadcaster.eInputType.LeftSwipe)
                SceneDirector.Notification.Send(Notifications.LeftSwipe);
                
            else if(inputType == InputBroadcaster.eInputType.RightSwipe)
                SceneDirector.Notification.Send(Notifications.RightSwipe);
            
            else if(inputType == InputBroadcaster.eInputType.DownSwipe)
            {
                // Forward the swipe first, then advance; a down swipe is the only input that ends
                // this step.
                SceneDirector.Notification.Send(Notifications.DownSwipe);
                owner.ProgressNextTutorialStep();
            }
        });
    }

    public override void Execute(GameSceneDirector owner)
    {
    }

    public override void Exit(GameSceneDirector owner)
    {
        // Invoking the stored canceller undoes the registration made in Enter; nulling it keeps a
        // repeated Exit from invoking it twice.
        if(_escaperFromTutorialInput != null)
        {
            _escaperFromTutorialInput.Invoke();
            _escaperFromTutorialInput = null;
        }
    }
}
