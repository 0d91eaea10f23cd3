/*
 * Death by enemy: the collider is disabled, and the player spins 80 degrees over 0.25 seconds and
 * is launched away from its facing direction at 15 sideways and 30 up, with gravity switched off.
 */
using UnityEngine;

public class PlayerKilledByEnemy : FSMState<Player>
{
    public PlayerKilledByEnemy() : base(eStateId.KilledByEnemy) { }

    public override void Enter(Player owner)
    {
        owner.LinkedAnimator.SetInteger("StateId", 0);
        owner.BoxCollider.enabled = false;

        var rushVelocity = Vector3.zero;

        if(owner.IsLookingToRight)
        {
            rushVelocity.x = -15;
            LeanTween.rotateZ(owner.gameObject, 80, 0.25f);
        }
        else
        {
            rushVelocity.x = 15;
            LeanTween.rotateZ(owner.gameObject, -80, 0.25f);
        }

        rushVelocity.y = 30;

        owner.RigidBody.gravityScale = 0;
        owner.RigidBody.velocity = rushVelocity;
    }

    public override void Execute(Player owner)
    {
    }

    public override void Exit(Player owner)
    {
    }
}
