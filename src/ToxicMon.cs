/*
 * Moves a falling hazard down two units at a time and kills the player on contact. Update waits
 * DelaySecondsToNextDown while jittering sideways and then calls MoveToDown. FixedUpdate casts a
 * ray down the collider's height and drops at once when no floor lies below; a moving floor hit by
 * the ray registers this object. ProcessingToDown, set by MoveToDown and cleared by its delayed
 * job, pauses both loops during a drop.
 */
using UnityEngine;
using CalmeRel;

/// <summary>
/// 떨어지는 장애물.
/// </summary>
public class ToxicMon : MonoBehaviour
{
    public float DelaySecondsToNextDown { get; set; } = 2f;
    public float SecondsToDownFloor = .8f;

    public bool ProcessingToDown { get; private set; }

    private Vector3 _nextPosition = Vector3.zero;
    private float _elasedSeconds;
    private float _width;
    private float _height;

    private MovingFloor _movingFloorGetOn;
    private bool _sendedDamageToPlayer;

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Sends at most one kill per enable, and ignores boosting, resurrecting or escaping
        // players.
        if(_sendedDamageToPlayer == false && collider.gameObject.tag == "Player")
        {
            Player player = collider.gameObject.GetComponent<Player>();
            if (player.StateCode != (int)Player.eState.Boosting
                && player.StateCode != eStateId.Resurrection
                && player.StateCode != eStateId.EscapeDanger)
            {
                SceneDirector.Notification.Send(Notifications.PlayerKilledByPoison);
                _sendedDamageToPlayer = true;
            }
        }
    }

    private void Awake()
    {
        _width = gameObject.GetComponent<BoxCollider2D>().size.x;
        _height = gameObject.GetComponent<BoxCollider2D>().size.y;
    }
    private void OnEnable()
    {
        _elasedSeconds = 0f;
        ProcessingToDown = false;
        _sendedDamageToPlayer = false;
    }
    private void OnDisable()
    {
        GetOffFromMovingFloor();
    }

    private void Update()
    {
        if (SceneDirector.Instance.Type == eDirectorType.Game)
        {
            if (GameSceneDirector.GameState != GameSceneDirector.eGameState.PlayingGame)
            {
                return;
            }
        }

        if (ProcessingToDown == false)
        {
            _elasedSeconds += Time.deltaTime;
            // With the defaults of a 2 s wait and a 0.8 s drop, a mon on solid floor drops about
            // every 2.8 s, because the timer resets only when the drop finishes.
            if (_elasedSeconds > DelaySecondsToNextDown)
            {
                MoveToDown();
            }
            else
            {
                Idle();
            }

        }

        // x is clamped to ±3.35 after any movement, including the idle jitter.
        if(gameObject.transform.position.x > 3.35f)
        {
            gameObject.SetPositionX(3.35f);
        }
        else if (gameObject.transform.position.x < -3.35f)
        {
            gameObject.SetPositionX(-3.35f);
        }
    }

    void FixedUpdate()
    {
        if (SceneDirector.Instance.Type == eDirectorType.Game)
        {
            if (GameSceneDirector.GameState != GameSceneDirector.eGameState.PlayingGame)
            {
                return;
            }
        }

        if (ProcessingToDown)
        {
            return;
        }

        // Both rays accept any collider on the Floor layer. The second registers only when that
        // collider is tagged MovingFloor and carries a MovingFloor component.
        if (null == _movingFloorGetOn)
        {
            RayCastToDownFloor(transform.position, _height);
        }

        if (_movingFloorGetOn != null)
        {
            return;
        }

        RayCastToDownMovingFloor(transform.position, _height);
    }

    private void RayCastToDownMovingFloor(Vector3 startRayPosition, float rayLength)
    {
        var hit = Physics2D.Raycast(startRayPosition, Vector2.down, rayLength, (1 << LayerMask.NameToLayer("Floor")));
        if(hit.collider != null && hit.collider.tag == "MovingFloor")
        {
            var mf = hit.collider.gameObject.GetComponent<MovingFloor>();
            if (mf != null)
            {
                mf.RegisterToxicMon(this);
                _movingFloorGetOn = mf;
            }
        }
    }

    private void RayCastToDownFloor(Vector3 startRayPosition, float rayLength)
    {
        var hit = Physics2D.Raycast(startRayPosition, Vector2.down, rayLength, (1 << LayerMask.NameToLayer("Floor")));
        if (null == hit.collider)
        {
            MoveToDown();
        }
    }

    private void MoveToDown()
    {
        // The guard keeps the floor ray and the timer from starting overlapping drops. The moving
        // floor is left before the tween begins.
        if (ProcessingToDown) return;

        ProcessingToDown = true;
        GetOffFromMovingFloor();

        SceneDirector.Notification.Send(Notifications.ToxicMonJumpToDown, transform.position);

        _nextPosition = transform.position;
        _nextPosition.y -= 2f;

        LeanTween.move(gameObject, _nextPosition, SecondsToDownFloor)
            .setEase(LeanTweenType.linear);

        // The flag clears after the same duration as the tween, so the next wait starts once the
        // drop ends.
        DelegationWorker.CreateReservedJob(SecondsToDownFloor, () =>
        {
            ProcessingToDown = false;
            _elasedSeconds = 0f;
        });
    }

    private void Idle()
    {
        _nextPosition = transform.position;
        // Each idle frame shifts x by at most ±0.015 units.
        _nextPosition.x = _nextPosition.x + UnityEngine.Random.Range(-.5f, .5f) * .03f;
        transform.position = _nextPosition;
    }
    
    private void GetOffFromMovingFloor()
    {
        if(_movingFloorGetOn != null)
        {
            _movingFloorGetOn.UnregisterToxicMon(this);
            _movingFloorGetOn = null;
        }
    }
}
