/*
 * Handles a blocking stone that absorbs jump strikes before being knocked away. OnStrike counts
 * hits down through Life and plays a block animation. Once the stone is marked, the next strike
 * disables its collider, launches it upward and asks for pooling one second later. Strike
 * notifications carry whether the stone flew away.
 */
using UnityEngine;
using CalmeRel;

/// <summary>
/// 반려석 스크립트.
/// </summary>
public class Stone : MonoBehaviour
{
    public int Life = 3;
    [SerializeField]
    private Animator _animator;

    private bool _alreadyStriked;
    private BoxCollider2D _box;
    private Rigidbody2D _rigidbody;

    public void OnStrike(bool immediately = false, bool notByJump = false, float flyAwayPower = 40f)
    {
        if (_alreadyStriked || immediately)
        {
            _box.enabled = false;
            _rigidbody.velocity = new Vector2(0, flyAwayPower);
            if (notByJump == false)
            {
                SceneDirector.Notification.Send(Notifications.StoneStrikedByJump, true, gameObject);
            }
            DelegationWorker.CreateReservedJob(1f, () =>
            {
                SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);
            });
        }
        else
        {
            if (notByJump == false)
            {
                SceneDirector.Notification.Send(Notifications.StoneStrikedByJump, false, gameObject);
            }
            _animator.SetTrigger("Block");
            --Life;
            // With Life 3, the first two strikes bring it to 2 and then 1, which marks it, so the
            // third strike knocks it away.
            if (Life <= 1)
            {
                _alreadyStriked = true;
            }
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            if (collision.gameObject.GetComponent<Player>().StateCode == eStateId.Jump)
            {
                // A jumping player pressing into the stone is moved to 1.5 collider heights below
                // the stone's position.
                float newPositionY = gameObject.transform.position.y - _box.size.y * 1.5f;
                collision.gameObject.SetPositionY(newPositionY);
            }
        }
    }

    private void Awake()
    {
        _box = gameObject.GetComponent<BoxCollider2D>();
        _rigidbody = gameObject.GetComponent<Rigidbody2D>();
    }
    private void OnEnable()
    {
        _box.enabled = true;
    }
    private void OnDisable()
    {
        // Only the flag is cleared here; Life keeps its current value.
        _alreadyStriked = false;
    }
}
