/*
 * Runs the tutorial step that teaches holding a touch. It shows a hold-touch guide finger and
 * message, asks the owner for a side attacker spot, and records touch state from tutorial input.
 * Execute adds up how long the touch is held; once that passes one second, the spot is warned,
 * shoots one second later, and two seconds after the trigger the player is set to Idle and the
 * tutorial advances. _shootedSideAttacker makes that sequence fire once, and after it fires
 * touches no longer send ScreenTouchDown or force Idle. Two seconds after entry the player is
 * moved to floor 2 if not already there.
 */
using UnityEngine;
using System;
using CalmeRel;

public class DownTutorial : FSMState<GameSceneDirector>
{
    public DownTutorial() : base((int)eTutorialState.Down) { }
    
    public Player LinkedPlayer { get; set; }

    /// <summary>
    /// Spot created by the owner in Enter; Execute drives its warning and shot by hand.
    /// </summary>
    private SideAttackerSpot _manualedSideAttackerSpot;
    private NotiCenter.Canceller _escaperFromTutorialInput;

    private bool _holdingTouch = false;
    private bool _shootedSideAttacker = false;
    /// <summary>
    /// Seconds the current touch has been held; reset to zero on each EndTouch, so only one
    /// continuous hold counts toward the threshold.
    /// </summary>
    private float _elapsedSecondsOnHoldingTouch = 0f;

    public override void Enter(GameSceneDirector owner)
    {
        var finger = GuideFinger.Show();
        finger.Guide(GuideFinger.eGuideType.HoldingTouch);

        // Exception. posY : 490
        (finger.transform.parent.gameObject).SetPositionY(490);

        // Finger Message.
        SceneDirector.Notification.Send(Notifications.NotifyingMessageOnHUD, true
        , SceneDirector.String.Get("UI", "TUTORIAL_HOLD_TOUCH"));

        // Create SideAttackerSpot.
        _manualedSideAttackerSpot = owner.CreateSideAttackerSpotForTutorial();

        _escaperFromTutorialInput = SceneDirector.Notification.AddObserver(Notifications.InputOnTutorial, delegate(int notiID, object[] parameters)
        {
            var inputType = (InputBroadcaster.eInputType)parameters[0];

            if(inputType == InputBroadcaster.eInputType.BeginTouch)
            {
                if(_shootedSideAttacker == false)
                    SceneDirector.Notification.Send(Notifications.ScreenTouchDown);

                // Holding is still tracked after the shot, but Execute ignores it then.
                _holdingTouch = true;
            }
            else if(inputType == InputBroadcaster.eInputType.EndTouch)
            {
                if(_shootedSideAttacker == false)
                    this.LinkedPlayer.ChangeState(eStateId.Idle, 0);

                _elapsedSecondsOnHoldingTouch = 0f;
                _holdingTouch = false;
            }
        });
        
        DelegationWorker.CreateReservedJob(2f, () =>
        {
            if(owner.PlayerFloor != 2)
                owner.SetPlayerPositionToFloor(2);
        });
    }

    public override void Execute(GameSceneDirector owner)
    {
        // Holding Touch.
        if(_holdingTouch)
        {
            // Example: at 60 fps each frame adds about 0.0167 s, so the threshold is crossed on
            // roughly the 61st held frame.
            _elapsedSecondsOnHoldingTouch += Time.deltaTime;

            if(_elapsedSecondsOnHoldingTouch > 1f && _shootedSideAttacker == false)
            {
                // Set before scheduling so later frames of the same hold don't schedule the jobs
                // again.
                _shootedSideAttacker = true;
                
                // Warning.
                _manualedSideAttackerSpot.WarnToShoot();

                // Shoot.
                DelegationWorker.CreateReservedJob(1f, () =>
                {
                    _manualedSideAttackerSpot.Shoot();
                });

                // Both delays count from the trigger, so the player is forced to Idle one second
                // after the shot.
                DelegationWorker.CreateReservedJob(2f, () =>
                {
                    this.LinkedPlayer.ChangeState(eStateId.Idle, 0);
                    owner.ProgressNextTutorialStep();
                });
            }
        }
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
