/*
 * Slides a floor sideways each frame within x -3.6 to 3.6, bouncing at the edges or wrapping to
 * the far side, and shifts each registered ToxicMon by the same step so it rides along. Start
 * picks the first direction, saves the scale and applies ScaleX; until Start has fetched the
 * collider, HalfWidth is zero. From OnEnable the floor listens for the slow notification. The
 * first OnDisable unsubscribes, restores the scale, drops the mons and destroys this component, so
 * after that the component does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using CalmeRel;

/// <summary>
/// Moves a (pooled) small floor sideways and carries the toxic mons on it.
/// Added when the floor is handed out, removed when it goes back to the pool.
/// </summary>
public class MovingFloor : MonoBehaviour
{
    public enum eDirection
    {
        Zigzag,     // turns back at the edges
        Oneway      // wraps to the other side
    }

    // The play area in x.
    private const float MinPositionX = -3.6f;
    private const float MaxPositionX = 3.6f;

    // Slowed by the skill only near the player.
    private const float SlowDistanceY = 10f;

    /// <summary>
    /// World units per second; each slow notification multiplies it, so two notifications with
    /// factor 0.5 turn 4 into 1.
    /// </summary>
    public float Velocity;
    public float ScaleX = 1f;
    public eDirection Direction;

    private List<ToxicMon> _toxicMons = new List<ToxicMon>();
    private BoxCollider2D _collider;
    private Vector3 _originScale;
    private float _moveSign = 1f;
    private bool _scaled;
    /// <summary>
    /// Set by the first OnDisable; OnEnable, OnDisable and Update then return at once, since
    /// Destroy removes the component only at the end of the frame.
    /// </summary>
    private bool _released;

    private NotiCenter.Canceller _slowBySkillCanceller;

    public void RegisterToxicMon(ToxicMon toxicMon)
    {
        if (!_toxicMons.Contains(toxicMon))
        {
            _toxicMons.Add(toxicMon);
        }
    }

    public void UnregisterToxicMon(ToxicMon toxicMon)
    {
        _toxicMons.Remove(toxicMon);
    }

    private void OnEnable()
    {
        if (_released)
        {
            return;
        }

        _slowBySkillCanceller = SceneDirector.Notification.AddObserver(Notifications.SlowMovingFloorsBySkill, OnSlowBySkill);
    }

    private void Start()
    {
        _collider = GetComponent<BoxCollider2D>();
        _moveSign = UnityExtension.YesOrNo() ? 1f : -1f;

        _originScale = transform.localScale;
        _scaled = true;
        if (ScaleX > 0f)
        {
            Vector3 scale = _originScale;
            scale.x = ScaleX;
            transform.localScale = scale;
        }
    }

    private void OnDisable()
    {
        if (_released)
        {
            return;
        }

        if (_slowBySkillCanceller != null)
        {
            _slowBySkillCanceller();
            _slowBySkillCanceller = null;
        }

        if (_scaled)
        {
            transform.localScale = _originScale;
            _scaled = false;
        }

        _toxicMons.Clear();

        // The pooled floor gets a new one when it is reused.
        _released = true;
        Destroy(this);
    }

    private void Update()
    {
        if (_released)
        {
            return;
        }

        float halfWidth = HalfWidth();
        Vector3 position = transform.position;
        position.x += _moveSign * Velocity * Time.deltaTime;

        if (Direction == eDirection.Zigzag)
        {
            // Zigzag: with half width 0.75, x 3.0 gives 3.75 > 3.6, so the centre is put at 2.85
            // and the floor turns left.
            if (position.x + halfWidth > MaxPositionX)
            {
                position.x = MaxPositionX - halfWidth;
                _moveSign = -1f;
            }
            else if (position.x - halfWidth < MinPositionX)
            {
                position.x = MinPositionX + halfWidth;
                _moveSign = 1f;
            }
        }
        else
        {
            // Oneway wraps only once the floor is wholly past an edge, then places it just beyond
            // the other edge, keeping its direction.
            if (_moveSign > 0f && position.x - halfWidth > MaxPositionX)
            {
                position.x = MinPositionX - halfWidth;
            }
            else if (_moveSign < 0f && position.x + halfWidth < MinPositionX)
            {
                position.x = MaxPositionX + halfWidth;
            }
        }

        // Taken after clamping or wrapping, so on a wrap the mons jump the same distance as the
        // floor.
        float dx = position.x - transform.position.x;
        transform.position = position;

        // The toxic mons have no physics: move them with the floor.
        foreach (ToxicMon toxicMon in _toxicMons)
        {
            toxicMon.transform.position += new Vector3(dx, 0f, 0f);
        }
    }

    private float HalfWidth()
    {
        if (_collider == null)
        {
            return 0f;
        }
        return _collider.size.x * Mathf.Abs(transform.lossyScale.x) * 0.5f;
    }

    private void OnSlowBySkill(int notiID, object[] parameters)
    {
        var player = parameters[0] as Player;
        float factor = (float)parameters[1];
        if (player != null && Mathf.Abs(transform.position.y - player.transform.position.y) < SlowDistanceY)
        {
            Velocity *= factor;
        }
    }
}
