/*
 * Plays the player's escape-from-danger reaction chosen by owner.SkillShow. The player glows
 * white, and each of the three handled skill shows plays an animation or action plus sound
 * effects, then changes back to Idle 0.3 seconds later. Other SkillShow values only glow and
 * schedule no return to Idle. Leaving the state calls owner.UsedSkill.
 */
using UnityEngine;

public class PlayerEscapeDangerState : FSMState<Player>
{
    public PlayerEscapeDangerState() : base(eStateId.EscapeDanger) { }
    
    public override void Enter(Player owner)
    {
        owner.Glow(Colors.WhiteGlow, 0.15f);
        
        switch(owner.SkillShow)
        {
            default: break;
            case eSkillShow.CrouchCharacter:
            owner.LinkedAnimator.SetInteger("StateId", 1);
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/Skill/EscapeDanger");
            DelegationWorker.CreateReservedJob(0.3f, () =>
            {
                owner.ChangeState(eStateId.Idle, 0);
            });
            break;
            
            case eSkillShow.UpperDragonJump:
            owner.ShowRollingDragonJump();
            // The jump sound path comes from the character's info, so it varies per character
            // while the stone sound is fixed.
            SoundManager.Instance.PlayEffectSound(owner.CharacterInfo.GetResourcePath("JumpSound"));
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/LevelObjects/StoneDestroy");
            DelegationWorker.CreateReservedJob(0.3f, () =>
            {
                owner.ChangeState(eStateId.Idle, 0);
            });
            break;
            
            case eSkillShow.SwingTheBat:
            owner.SwingTheBat();
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/Skill/Baseball_Bat");
            DelegationWorker.CreateReservedJob(0.3f, () =>
            {
                owner.ChangeState(eStateId.Idle, 0);
            });
            break;
        }
    }

    public override void Execute(Player owner)
    {
    }

    public override void Exit(Player owner)
    {
        owner.UsedSkill();
    }
}
