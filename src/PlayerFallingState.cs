/// <summary>
/// Landing state for a fall: reuses the base landing observer and sets animator StateId to 0.
/// </summary>
public class PlayerFallingState : PlayerLandingStateBase
{
    public PlayerFallingState() : base(eStateId.Falling) { }

    public override void Enter(Player owner)
    {
        base.Enter(owner);

        owner.LinkedAnimator.SetInteger("StateId", 0);
    }
}
