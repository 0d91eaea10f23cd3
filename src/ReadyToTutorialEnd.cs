/*
 * Final tutorial step: the guide finger is hidden and the closing message shown, then 0.1 seconds
 * later an input observer is registered. The first input of any type is re-broadcast through the
 * owner, the HUD message is hidden and the tutorial advances.
 */
using UnityEngine;
using System;

public class ReadyToTutorialEnd : FSMState<GameSceneDirector>
{
    private NotiCenter.Canceller _escaperFromTutorialInput;

    public ReadyToTutorialEnd() : base((int)eTutorialState.ToGameStart) { }

    public override void Enter(GameSceneDirector owner)
    {
        GuideFinger.Hide();

        SceneDirector.Notification.Send(Notifications.NotifyingMessageOnHUD, true
        ,SceneDirector.String.Get("UI", "TUTORIAL_END"));

        // The delay keeps input arriving in the first 0.1 seconds from ending the step.
        DelegationWorker.CreateReservedJob(0.1f, () =>
        {
            _escaperFromTutorialInput = SceneDirector.Notification.AddObserver(Notifications.InputOnTutorial, delegate(int notiID, object[] parameters)
            {
                var inputType = (InputBroadcaster.eInputType)parameters[0];
                owner.BroadcastInputNotification(inputType);

                SceneDirector.Notification.Send(Notifications.NotifyingMessageOnHUD, false);
                owner.ProgressNextTutorialStep();
            });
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
