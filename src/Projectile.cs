/*
 * Base for objects that fly in a straight line once shot: Shoot stores the fly-away power, makes
 * the child sprite opaque, pops the scale, and sets a velocity toward the target scaled by the
 * given speed. Update then moves by velocity times frame time until Stop clears it. Trigger
 * contacts go to the virtual OnHittedTarget, and Release fades the sprite, stops, and hands the
 * object back for pooling.
 */
using CalmeRel;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    private Vector3 _shootVelocity = Vector3.zero;
    private float _flyAwayPower = 40;
    private SpriteRenderer _sprite;

    public float FlyAwayPower { get { return _flyAwayPower; } }

    public void Shoot(GameObject targetObject, float velocity, float flyAwayPower)
    {
        _flyAwayPower = flyAwayPower;

        _sprite = gameObject.GetComponentInChildren<SpriteRenderer>();
        if (null == _sprite)
        {
            Debug.LogError("[Projectile]sprite not found");
            // With no sprite the velocity stays at its previous value and Release has no sprite to
            // fade.
            return;
        }

        _sprite.SetAlpha(1.0f);

        gameObject.ScaleToOneWithEaseBackTween(0.1f);

        _shootVelocity = gameObject.RotateToTargetInHorizontal2D(targetObject);
        // The vector returned from the turn toward the target is scaled by velocity; a direction
        // of (1, 0) with velocity 8 moves 8 units per second.
        _shootVelocity *= velocity;
    }

    public virtual void OnHittedTarget(GameObject hittedTarget)
    {
        Debug.LogWarning("[Projectile]Hitted target. Must be overrided this method - " + hittedTarget.name);
    }

    [ContextMenu("STOP")]
    public void Stop()
    {
        _shootVelocity = Vector3.zero;
    }

    public void Release()
    {
        _sprite.FadeOutAlpha(0.1f);
        Stop();
        SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        OnHittedTarget(collider.gameObject);
    }

    void Update()
    {
        // A zero velocity means stopped or never shot, so the object isn't moved.
        if (0 == _shootVelocity.magnitude)
        {
            return;
        }

        transform.position += Time.deltaTime * _shootVelocity;
    }
}
