/*
 * Side move: sets up the base landing observer, takes velocity from Value1 (x) and Value2 (y),
 * flips the player by direction, shows dust 0.4 units behind, and broadcasts PlayerMove.
 */
using UnityEngine;

public class PlayerMoveState : PlayerLandingStateBase
{
    private Vector2 _movePower = new Vector2(10f, 10f);

    public PlayerMoveState() : base(eStateId.MoveState) { }

    public override void Enter(Player owner)
    {
        base.Enter(owner);
        
        owner.LinkedAnimator.SetInteger("StateId", 2);

        // Set Move Power.
        _movePower.x = Value1;
        _movePower.y = Value2;

        // Zero or negative x counts as not flipped; e.g. Value1 = -10 puts the dust 0.4 to the
        // right.
        bool flipX = _movePower.x > 0;

        // Flip.
        owner.FlipX(flipX);

        // Show Dust.
        var dustShowPos = owner.transform.position;

        if(flipX)
        dustShowPos.x -= 0.4f;
        else
        dustShowPos.x += 0.4f;

        SceneDirector.Instance.ShowDustOnMove(dustShowPos, flipX);
        
        // Move.
        owner.RigidBody.velocity = _movePower;

        SceneDirector.Notification.Send(Notifications.PlayerMove);
    }
}
