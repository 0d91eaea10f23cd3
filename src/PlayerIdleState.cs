/*
 * Idle player state: entering only sets animator StateId to 0; Execute and Exit do nothing.
 */
using UnityEngine;

public class PlayerIdleState : FSMState<Player>
{
    public PlayerIdleState() : base(eStateId.Idle) { }

    public override void Enter(Player owner)
    {
        owner.LinkedAnimator.SetInteger("StateId", 0);
    }

    public override void Execute(Player owner)
    {
    }

    public override void Exit(Player owner)
    {
    }
}
