/*
 * Jump state for the player. Enter takes the jump speed from Value1; with physics enabled it sets
 * an upward velocity, disables the box collider and broadcasts PlayerJump. Each Execute casts a
 * ray upward until one stone is struck, then switches to Falling as soon as vertical velocity is
 * zero or below. Exit turns the collider back on.
 */
using UnityEngine;

public class PlayerJumpState : FSMState<Player>
{
    /// <summary>
    /// Reset on every Enter so each jump can strike at most one stone.
    /// </summary>
    private bool _detectedStoneToHead = false;
    /// <summary>
    /// Only y is overwritten in Enter, from Value1; x stays 0, so jumps are purely vertical.
    /// </summary>
    private Vector2 _jumpPower = new Vector2(0, 30f);
    private Player _owner = null;
    
    public PlayerJumpState() : base(eStateId.Jump) { }

    public override void Enter(Player owner)
    {
        _owner = owner;

        _detectedStoneToHead = false;
        owner.LinkedAnimator.SetInteger("StateId", 2);

        _jumpPower.y = Value1;

        if(owner.IsEnablePhysics())
        {
            owner.RigidBody.velocity = _jumpPower;
            // The collider stays off during the ascent; Exit, or a non-stone hit in the ray cast,
            // turns it back on.
            owner.BoxCollider.enabled = false;

            SceneDirector.Notification.Send(Notifications.PlayerJump, Value1);
        }    
    }

    public override void Execute(Player owner)
    {
        if(owner.IsEnablePhysics() == false)
            return;

        if(_detectedStoneToHead == false)
            RayCastToTopStone(owner, owner.BoxCollider.size.y);

        if (owner.RigidBody != null && owner.RigidBody.velocity.y <= 0)
            owner.ChangeState(eStateId.Falling, 0);
    }

    public override void Exit(Player owner)
    {
        if(owner.IsEnablePhysics())
            owner.BoxCollider.enabled = true;
    }

    private void RayCastToTopStone(Player owner, float rayLength)
    {
        // The ray starts at the player's position, runs up one collider height, and only hits
        // objects on the Enemy layer.
        RaycastHit2D hit = Physics2D.Raycast(owner.transform.position, Vector2.up, rayLength, 1 << LayerMask.NameToLayer("Enemy"));

        if (hit.collider != null)
        {
            if(hit.collider.gameObject.tag == "Stone") // 경량화
            {
                var stone = hit.collider.gameObject.GetComponent<Stone>();    
                if(stone != null)
                {
                    if(owner.SkillToActivate == eSkillEffect.RemoveStone)
                        stone.OnStrike(true, false, 40);
                    else
                        stone.OnStrike(false, false, 40);

                    _detectedStoneToHead = true;
                }
            }
            else
            {
                // A non-stone enemy overhead turns the collider back on mid-jump.
                if(owner.IsEnablePhysics())
                    owner.BoxCollider.enabled = true;
            }
        }
    }
}
