/*
 * Drives a gas vent hazard that alternates on a fixed period between a strong, wide emission and a
 * weak, shrunken one, reporting at most one player hit per enable. SetScale stretches the collider
 * and particle speed, then starts the vent in the weak state. Update flips between Activate and
 * Deactivate, and the trigger callbacks send the damage notification. OnDisable restores the
 * collider values captured in Awake, so a reused instance starts from its prefab shape.
 */
using System;
using UnityEngine;
using CalmeRel;

public class PoisonGas : MonoBehaviour
{
    [HeaderAttribute("독가스가 뿜어져 나가는 거리 조정")]
    public float Scale = 1f;
    [SerializeField]
    private ParticleSystem _particle;

    public float ActivatePeriodSeconds { get; set; } = 2f;

    private BoxCollider2D _collider;
    private Vector2 _colliderSize;
    private Vector2 _colliderOffset;
    private Vector2 _originColliderSize;
    private Vector2 _originColliderOffset;

    private bool _damagedToPlayer;
    private NotiCenter.Canceller _stopBySkillCanceller;

    void Awake()
    {
        _collider = gameObject.GetComponent<BoxCollider2D>();
        _originColliderSize = _collider.size;
        _originColliderOffset = _collider.offset;
        if (SceneDirector.Instance.Type == eDirectorType.Test)
        {
            SetScale(1f);
        }
    }
    private void OnEnable()
    {
        _particle.Play();
        _collider.enabled = true;
        _damagedToPlayer = false;

        // When the player is within 10 vertical units, the period becomes float.MaxValue, so
        // Update's timer never reaches it and the vent keeps its current state.
        _stopBySkillCanceller = SceneDirector.Notification.AddObserver(Notifications.StopLevelObjectsBySkill, (notiID, parameters) =>
        {
            Player player = parameters[0] as Player;
            if (Mathf.Abs(transform.position.y - player.transform.position.y) < 10f)
            {
                _particle.Pause();
                this.ActivatePeriodSeconds = float.MaxValue;
            }
        });
    }
    private void OnDisable()
    {
        _particle.Stop();
        if (_stopBySkillCanceller != null)
        {
            _stopBySkillCanceller();
            _stopBySkillCanceller = null;
        }
        _collider.size = _originColliderSize;
        _collider.offset = _originColliderOffset;
        _colliderSize = _originColliderSize;
        _colliderOffset = _originColliderOffset;
    }

    /// <summary>
    /// 독가스가 뿜는 길이를 조정한다.
    /// </summary>
    /// <param name="scaleFactor"></param>
    public void SetScale(float scaleFactor)
    {
        Scale = scaleFactor;

        // Scales from the collider's size at call time, not from the Awake originals. Example:
        // size.x 2, offset.x 1 and Scale 1.5 give size.x 3 and offset.x 1.25, so the offset moves
        // by half the growth ratio.
        _colliderSize = _collider.size;
        _colliderOffset = _collider.offset;
        _colliderSize.x = _collider.size.x * Scale;
        _colliderOffset.x = _collider.offset.x + (Scale - 1f) * .5f * _collider.offset.x;
        _collider.size = _colliderSize;
        _collider.offset = _colliderOffset;

        var vel = this._particle.velocityOverLifetime;
        vel.xMultiplier = 4f * Scale;
        bool flipFlag = false;
        if (SceneDirector.Instance.Type == eDirectorType.Game)
        {
            flipFlag = 1 == UnityEngine.Random.Range(0, 2);
        }
        // In Game scenes the side is a coin flip; elsewhere the vent stays on the negative-x side
        // with no rotation.
        FlipToRight(flipFlag);
        Deactivate();
    }

    public void FlipToRight(bool flag)
    {
        if (flag)
        {
            gameObject.SetPositionX(Mathf.Abs(this.transform.position.x));
            this.transform.localRotation = Quaternion.Euler(0, 180f, 0);
        }
        else
        {
            gameObject.SetPositionX(-Mathf.Abs(this.transform.position.x));
            this.transform.localRotation = Quaternion.identity;
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        DetectPlayer(collider);
    }
    private void OnTriggerStay2D(Collider2D collider)
    {
        DetectPlayer(collider);
    }

    private void DetectPlayer(Collider2D collider)
    {
        // Boosting players pass through unharmed. A hit disables the collider, so the Stay
        // callback cannot send again before the next OnEnable.
        if (collider.tag == "Player" && _damagedToPlayer == false)
        {
            if (collider.gameObject.GetComponent<Player>().StateCode == (int)Player.eState.Boosting)
            {
                return;
            }
            _damagedToPlayer = true;
            _collider.enabled = false;
            SceneDirector.Notification.Send(Notifications.DamagedByPoisonGas, this);
        }
    }

    private void Update()
    {
        //주기
        _elapsedSeconds += Time.deltaTime;
        // Each period toggles the state, so with the default of 2 s the vent spends 2 s active and
        // then 2 s inactive.
        if (_elapsedSeconds >= ActivatePeriodSeconds)
        {
            _elapsedSeconds = 0f;
            if (_activated)
            {
                Deactivate();
            }
            else
            {
                Activate();
            }
        }
    }

    private void Activate()
    {
        var vel = this._particle.velocityOverLifetime;
        vel.xMultiplier = 4f * Scale;
        _activated = true;

        // The hitbox grows 0.3 s after the particles speed up. It uses the _colliderSize cached by
        // SetScale or OnDisable, which is zero until one of them has run.
        DelegationWorker.CreateReservedJob(0.3f, () =>
        {
            _collider.size = _colliderSize;
            _collider.offset = _colliderOffset;
        });

        SceneDirector.Notification.Send(Notifications.PoisonGasActivated, this.transform.position);
    }

    private void Deactivate()
    {
        var vel = this._particle.velocityOverLifetime;
        // Inactive emission speed is Scale, a quarter of the active 4 × Scale.
        vel.xMultiplier = Scale;
        _activated = false;
        _collider.size = Vectors.PoisonGas.SizeOnDeactivate;
        _collider.offset = Vectors.PoisonGas.OffsetOnDeactivate;
    }

    private float _elapsedSeconds;
    private bool _activated;
}
