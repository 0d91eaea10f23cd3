/*
 * Tutorial step that teaches side swipes. It shows a sideways guide finger at a fixed spot plus a
 * message, forwards touch begin and left/right swipes as game notifications, and forces
 * LinkedPlayer to Idle on touch end or down swipe. A second observer counts looted coins, and the
 * second coin advances the tutorial. Two seconds after entry the player is moved to floor 3 if
 * elsewhere. Exit cancels both observers.
 */
using System;
using UnityEngine;

public class SideMoveTutorial : FSMState<GameSceneDirector>
{
    public SideMoveTutorial() : base((int)eTutorialState.SideMove) { }
    
    public Player LinkedPlayer { get; set; }

    private NotiCenter.Canceller _escaperFromTutorialInput;
    private NotiCenter.Canceller _escaperFromCoinObserver;

    public override void Enter(GameSceneDirector owner)
    {
        var finger = GuideFinger.Show();
        finger.Guide(GuideFinger.eGuideType.SwipeToSide);

        // Exception. posY : 3
        finger.transform.parent.position = new Vector3(0.25f, 3, 0);

        SceneDirector.Notification.Send(Notifications.NotifyingMessageOnHUD, true,
        SceneDirector.String.Get("UI", "TUTORIAL_SIDE_MOVE"));

        _escaperFromTutorialInput = SceneDirector.Notification.AddObserver(Notifications.InputOnTutorial, delegate(int notiID, object[] parameters)
        {
            var inputType = (InputBroadcaster.eInputType)parameters[0];
            if(inputType == InputBroadcaster.eInputType.BeginTouch)
                SceneDirector.Notification.Send(Notifications.ScreenTouchDown);
                
            else if(inputType == InputBroadcaster.eInputType.EndTouch || inputType == InputBroadcaster.eInputType.DownSwipe)
                this.LinkedPlayer.ChangeState(eStateId.Idle, 0);

            else if(inputType == InputBroadcaster.eInputType.LeftSwipe)
                SceneDirector.Notification.Send(Notifications.LeftSwipe);
                
            else if(inputType == InputBroadcaster.eInputType.RightSwipe)
                SceneDirector.Notification.Send(Notifications.RightSwipe);
        });

        // Local counter captured by the coin handler; each Enter starts a fresh count at 0.
        int acquiredCoinCount = 0;

        _escaperFromCoinObserver = SceneDirector.Notification.AddObserver(Notifications.ItemLooted, delegate(int notiID, object[] parameters)
        {
            var itemType = (eItemType)parameters[0];

            // Non-coin items are ignored; e.g. coin, other item, coin reaches the count of 2 on
            // the third loot and advances.
            if(itemType == eItemType.Coin)
            {
                ++acquiredCoinCount;

                // With >=, any coin after the second also advances if the observer is still
                // registered.
                if(acquiredCoinCount >= 2)
                    owner.ProgressNextTutorialStep();
            }
        });
        
        DelegationWorker.CreateReservedJob(2f, () =>
        {
            if(owner.PlayerFloor != 3)
                owner.SetPlayerPositionToFloor(3);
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

        if(_escaperFromCoinObserver != null)
        {
            _escaperFromCoinObserver.Invoke();
            _escaperFromCoinObserver = null;
        }
    }
}
