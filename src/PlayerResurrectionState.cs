/*
 * Resurrection pause: two seconds after entry the player returns to Idle, and leaving the state
 * broadcasts Resurrected with the player's game object.
 */
using UnityEngine;

public class PlayerResurrectionState : FSMState<Player>
{
    public PlayerResurrectionState() : base(eStateId.Resurrection) { }

    public override void Enter(Player owner)
    {
        DelegationWorker.CreateReservedJob(2f, () =>
        {
            owner.ChangeState(eStateId.Idle, 0);
        });
    }

    public override void Execute(Player owner)
    {
    }

    public override void Exit(Player owner)
    {
        SceneDirector.Notification.Send(Notifications.Resurrected, owner.gameObject);
    }
}
