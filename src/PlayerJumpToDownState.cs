/*
 * Drops the player through the floor below. On entry it casts three downward rays, at the player's
 * x and one collider width to each side, and disables every Floor-layer collider they hit,
 * remembering them. Landing handling comes from the base class; on exit the disabled floors are
 * re-enabled and a landing dust effect is shown 0.25 units below the player.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerJumpToDownState : PlayerLandingStateBase
{
    private List<Collider2D> _disabledColliders = new List<Collider2D>();

    public PlayerJumpToDownState() : base(eStateId.JumpToDown) { }
    
    public override void Enter(Player owner)
    {
        base.Enter(owner);

        owner.LinkedAnimator.SetInteger("StateId", 2);
        
        float rayLength = 0f;

        if(owner.IsEnablePhysics())
        {
            rayLength = owner.BoxCollider.size.y;

            SceneDirector.Notification.Send(Notifications.PlayerJumpToDown);
        }    

        Vector3 startRayPos = owner.transform.position;

        RayCastToDownFloor(startRayPos, rayLength);

        startRayPos.x -= owner.BoxCollider.size.x;
        RayCastToDownFloor(startRayPos, rayLength);

        // Twice the width is added because the position already sits one width left; e.g. width
        // 0.5 at x 2 gives rays at 2, 1.5 and 2.5.
        startRayPos.x += (owner.BoxCollider.size.x * 2);
        RayCastToDownFloor(startRayPos, rayLength);
    }

    public override void Exit(Player owner)
    {
        base.Exit(owner);

        foreach(var disabledCollider in _disabledColliders)
            disabledCollider.enabled = true;
        // Emptied so the next entry starts with no remembered colliders.
        _disabledColliders.Clear();

        // 착륙 먼지 표시.
        var dustShowPos = owner.transform.position;
        dustShowPos.y -= 0.25f;

        SceneDirector.Instance.ShowDustOnLanding(dustShowPos);
    }

    private void RayCastToDownFloor(Vector3 startRayPosition, float rayLength)
    {
        RaycastHit2D hit = Physics2D.Raycast(
            startRayPosition, Vector2.down,
            rayLength, 1 << LayerMask.NameToLayer("Floor"));

        if(hit.collider != null)
        {
            hit.collider.enabled = false;
            _disabledColliders.Add(hit.collider);
        }
    }
}
