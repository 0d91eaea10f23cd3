/*
 * Projectile that reacts only to objects tagged Stone: it plays the break sound, strikes the stone
 * with its FlyAwayPower, then releases itself.
 */
using UnityEngine;

public class CowboyShot : Projectile
{
    public override void OnHittedTarget(GameObject hittedTarget)
    {
        if ("Stone" != hittedTarget.tag)
        {
            return;
        }

        SoundManager.Instance.PlayEffectSound("Sounds/SFX/LevelObjects/StoneDestroy");
        hittedTarget.GetComponent<Stone>().OnStrike(true, true, FlyAwayPower);
        Release();
    }
}
