/*
 * Runs the tutorial step that teaches a tap. A touch guide finger and message are shown, and each
 * tutorial input, whatever its type, sends ScreenTouchDown at once and ScreenTouchUp 0.2 seconds
 * later. The first delayed job to run advances the owner's tutorial.
 */
using System;
using CalmeRel;

public class JumpTutorial : FSMState<GameSceneDirector>
{
    public JumpTutorial() : base((int)eTutorialState.Jump) { }

    private NotiCenter.Canceller _escaperFromTutorialInput;
    /// <summary>
    /// Ensures only the first delayed release advances the tutorial, even if several inputs arrive
    /// within the delay or after it.
    /// </summary>
    private bool _lockProgressNextStep = false;

    public override void Enter(GameSceneDirector owner)
    {
        var finger = GuideFinger.Show();
        finger.Guide(GuideFinger.eGuideType.Touch);

        // Exception. posY : 488
        (finger.transform.parent.gameObject).SetPositionY(488);

        // Finger Message.
        SceneDirector.Notification.Send(Notifications.NotifyingMessageOnHUD, true
        ,SceneDirector.String.Get("UI", "TUTORIAL_TOUCH"));

        _escaperFromTutorialInput = SceneDirector.Notification.AddObserver(Notifications.InputOnTutorial, delegate(int notiID, object[] parameters)
        {
            // The input type is not inspected, so both touch begin and touch end trigger a full
            // press and release.
            SceneDirector.Notification.Send(Notifications.ScreenTouchDown);
            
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
        });
    }

    public override void Execute(GameSceneDirector owner)
    {
    }

    public override void Exit(GameSceneDirector owner)
    {
        // Cancel the input registration from Enter once, then forget it.
        if(_escaperFromTutorialInput != null)
        {
            _escaperFromTutorialInput.Invoke();
            _escaperFromTutorialInput = null;
        }
    }
}
