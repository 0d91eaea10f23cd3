/*
 * Poison death: sets animator StateId to 0, detaches physics, calls the owner's poison death
 * routine and broadcasts FadeOut.
 */
using UnityEngine;

public class PlayerKilledByPoison : FSMState<Player>
{
    public PlayerKilledByPoison() : base(eStateId.KilledByPoison) { }

    public override void Enter(Player owner)
    {
        owner.LinkedAnimator.SetInteger("StateId", 0);
        
        owner.DetachPhysics();
        owner.KilledByPosison();

        SceneDirector.Notification.Send(Notifications.FadeOut);
    }

    public override void Execute(Player owner)
    {
    }

    public override void Exit(Player owner)
    {
    }
}
