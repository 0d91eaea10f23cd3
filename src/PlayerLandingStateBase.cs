/*
 * Shared base for player states that end on landing. Enter subscribes to PlayerLandedOnFloor and
 * Exit cancels it, so subclasses must call both base methods. On landing the velocity is zeroed
 * and the player is snapped to the reported floor height. If the player is alive, a job 0.01
 * seconds later picks the next state.
 */
using UnityEngine;
using CalmeRel;

public class PlayerLandingStateBase : FSMState<Player>
{
    private NotiCenter.Canceller _playerLandingObserverCanceller;

    public PlayerLandingStateBase(int stateID) : base(stateID) { }

    public override void Enter(Player owner)
    {
        _playerLandingObserverCanceller = SceneDirector.Notification.AddObserver(Notifications.PlayerLandedOnFloor, delegate (int notiID, object[] parameters)
        {
            if(owner.RigidBody != null)
                owner.RigidBody.velocity = Vector2.zero;
            
            // The first parameter, when present, is the floor Y the player is snapped to; an empty
            // array leaves Y untouched.
            if(!parameters.IsNullOrEmpty())
                owner.gameObject.SetPositionY((float)parameters[0]);

            if (!owner.IsDead())
            {
                DelegationWorker.CreateReservedJob(0.01f, () =>
                {
                    if(SceneDirector.Instance.IsHoldingTouch)
                    {
                        // Only Falling or Idle go to Jumpready while a touch is held; other
                        // subclasses such as MoveState or JumpToDown land in Idle even when
                        // holding.
                        if(eStateId.Falling == StateID || eStateId.Idle == StateID)
                            owner.ChangeState(eStateId.Jumpready, 0);
                        else
                            owner.ChangeState(eStateId.Idle, 0);
                        
                    }
                    else
                    {
                        owner.ChangeState(eStateId.Idle, 0);
                    }
                });
            }
        });
    }

    public override void Execute(Player owner)
    {
    }

    public override void Exit(Player owner)
    {
        if(_playerLandingObserverCanceller != null)
        {
            _playerLandingObserverCanceller.Invoke();
            _playerLandingObserverCanceller = null;
        }
    }

    /// <summary>
    /// Schedules a one-off check after the given delay and moves to Jumpready only if a touch is
    /// held then; otherwise nothing happens.
    /// </summary>
    protected void ReadyToJumpIfHoldingTouch(Player owner, float detectTimingSeconds)
    {
        DelegationWorker.CreateReservedJob(detectTimingSeconds, () =>
        {
            if(SceneDirector.Instance.IsHoldingTouch)
            {
                owner.ChangeState(eStateId.Jumpready, 0);
            }
        });
    }
}
