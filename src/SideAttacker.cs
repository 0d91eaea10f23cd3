/*
 * Moves one horizontal attacker across the screen and reports at most one hit on the player.
 * Initialize resets the hit flag, sets the facing and places the object at the far edge. Update
 * slides it until it passes the opposite edge, then hands it to pooling. The trigger callbacks
 * either send damage or, during a certain player skill, knock it upward and pool it a second
 * later.
 */
using UnityEngine;
using CalmeRel;

/// <summary>
/// 어느 한 쪽에서 날아오는 사이드 어태커.
/// 계속 생성될 사이드 어태커의 속도는 SideAttackerSpot에 의해 조정된다.
/// </summary>
public class SideAttacker : MonoBehaviour
{
    [HeaderAttribute("맵 테마에 맞춘 이미지 오브젝트들이 이 하위에 붙는다.")]
    public GameObject LookObjectRoot;

    /// <summary>
    /// Speed in units per second along x. _maxPositionX is both the spawn distance and the exit
    /// bound, so one run spans 10 units.
    /// </summary>
    private float _velocity = 2f;
    private readonly float _maxPositionX = 5f;

    private bool _bLookToRight;
    private bool _sendedDamageToPlayer;

    private NotiCenter.Canceller _onPlayerDeadCanceller;
    private NotiCenter.Canceller _stopBySkillCanceller;

    private void OnEnable()
    {
        _stopBySkillCanceller = SceneDirector.Notification.AddObserver(Notifications.StopLevelObjectsBySkill, (notiID, parameters) =>
        {
            Player player = parameters[0] as Player;
            // When the player is within 10 vertical units, the attacker freezes, because Update
            // then adds zero each frame.
            if (Mathf.Abs(transform.position.y - player.transform.position.y) < 10f)
            {
                _velocity = 0;
            }
        });
    }
    private void OnDisable()
    {
        if (_onPlayerDeadCanceller != null)
        {
            _onPlayerDeadCanceller();
            _onPlayerDeadCanceller = null;
        }
        if (_stopBySkillCanceller != null)
        {
            _stopBySkillCanceller();
            _stopBySkillCanceller = null;
        }
    }


    public void Initialize(float velocity, bool lookToRight)
    {
        _velocity = velocity;
        _bLookToRight = lookToRight;
        _sendedDamageToPlayer = false;
        SetDirection(_bLookToRight);

        // Right-moving attackers start at x -5 and travel toward +5; left-moving ones start at +5.
        if (_bLookToRight)
        {
            gameObject.SetPositionX(-_maxPositionX);
        }
        else
        {
            gameObject.SetPositionX(_maxPositionX);
        }
    }

    void SetDirection(bool isRight)
    {
        _bLookToRight = isRight;
        var boxCollider = gameObject.GetComponent<BoxCollider2D>();
        if (isRight)
        {
            // Facing right passes the positive magnitude of the collider's x offset and turns the
            // look root 180° around Y. Facing left uses the negative magnitude and no rotation.
            boxCollider.SetPositionX(Mathf.Abs(boxCollider.offset.x));
            LookObjectRoot.transform.rotation = Quaternion.Euler(0, 180f, 0);
        }
        else
        {
            boxCollider.SetPositionX(-Mathf.Abs(boxCollider.offset.x));
            LookObjectRoot.transform.rotation = Quaternion.identity;
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        SendDamageToPlayer(collider);
    }
    private void OnTriggerStay2D(Collider2D collider)
    {
        SendDamageToPlayer(collider);
    }
    private void SendDamageToPlayer(Collider2D collider)
    {
        if (_sendedDamageToPlayer == false && collider.gameObject.tag == "Player")
        {
            Player player = collider.gameObject.GetComponent<Player>();
            // Boosting, resurrecting or escaping players take no damage. The flag then stays
            // false, so a later Stay callback can still hit them.
            if (player.StateCode != (int)Player.eState.Boosting
                && player.StateCode != eStateId.Resurrection
                && player.StateCode != eStateId.EscapeDanger)
            {
                SceneDirector.Notification.Send(Notifications.DamagedBySideAttacker, gameObject);
                _sendedDamageToPlayer = true;
            }

            //플레이어가 스킬 사용시 사이드어태커를 위로 날린다.
            if (player.ActivatedSkill == eSkillEffect.EscapeFromSideAttacker)
            {
                // This block runs in the same call even right after damage was sent above, because
                // only the outer check guards it. Only these two skill shows launch the attacker.
                if (player.SkillShow == eSkillShow.UpperDragonJump || player.SkillShow == eSkillShow.SwingTheBat)
                {
                    if (player.StateCode != (int)Player.eState.Boosting)
                    {
                        _velocity = 0;
                        _sendedDamageToPlayer = true;
                        Rigidbody2D rigidbody = gameObject.GetComponent<Rigidbody2D>();
                        if (rigidbody != null)
                        {
                            // The attacker flies away from the player. A player to its right sends
                            // it left at (-15, 20), a player to its left sends it right, and an
                            // exact x tie launches it straight up at 40.
                            if (player.transform.position.x > transform.position.x)
                            {
                                player.FlipX(false);
                                rigidbody.velocity = new Vector2(-15, 20f);
                            }
                            else if (player.transform.position.x < transform.position.x)
                            {
                                player.FlipX(true);
                                rigidbody.velocity = new Vector2(15, 20f);
                            }
                            else
                            {
                                rigidbody.velocity = new Vector2(0, 40f);
                            }
                        }

                        // Pooling waits 1 s so the launch can play out.
                        DelegationWorker.CreateReservedJob(1f, () =>
                        {
                            SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);
                        });
                    }
                }
            }
        }
    }

    private void Update()
    {
        float newPositionX = transform.position.x;
        if (_bLookToRight)
        {
            newPositionX += Time.deltaTime * _velocity;
            // Past the exit bound the object is handed to pooling and deactivated, and the
            // position below is still written for this frame.
            if (newPositionX > _maxPositionX)
            {
                SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);
                gameObject.SetActive(false);
            }
        }
        else
        {
            newPositionX -= Time.deltaTime * _velocity;
            if (newPositionX < -_maxPositionX)
            {
                SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);
                gameObject.SetActive(false);
            }
        }
        gameObject.SetPositionX(newPositionX);
    }
}
