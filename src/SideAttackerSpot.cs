/*
 * Spawns side attackers from one fixed side on a repeating timer and flashes a warning signal
 * about a second before each shot. Start picks the side once, and Update runs the timer unless
 * Manualed is set. WarnToShoot and Shoot take objects from Pool by path, or instantiate the prefab
 * fields when Pool is null. Game over or a nearby skill-stop clears _bAllowedShot, and nothing
 * shown sets it back to true.
 */
using UnityEngine;
using CalmeRel;

/// <summary>
/// 사이드 어태커 생성 시점 컨트롤러.
/// </summary>
public class SideAttackerSpot : MonoBehaviour
{
    public bool Manualed { get; set; }
    public ObjectPool Pool { get; set; }
    public string SideAttackerPrefabPath { get; set; }
    public string SignalPrefabPath { get; set; }

    [HeaderAttribute("생성할 어태커의 프리팹")]
    public GameObject SideAttackerPrefab;
    public GameObject SignalPrefab;

    [HeaderAttribute("생성 주기(초)")]
    public float PopDelay = 2f;
    private float _elapsedSeconds;

    [HeaderAttribute("생성한 어태커의 이동 속도")]
    public float Velocity = 2f;
    private readonly float _velocityToShowWarning = 8f;

    private Vector3 _signalPosition = Vector3.zero;
    private bool _bAllowedShot = true;
    private bool _bLookToRight;
    private bool _warnedBySignal;


    private NotiCenter.Canceller _onGameOverCanceller;
    private NotiCenter.Canceller _stopBySkillCanceller;

    public void Shoot()
    {
        GameObject newObject = null;
        if (Pool != null)
        {
            newObject = Pool.Get(SideAttackerPrefabPath);
        }
        else
        {
            newObject = Instantiate(SideAttackerPrefab);
        }

        // The attacker sits 1 unit above the spot, is parented to it, and receives this spot's
        // Velocity and side.
        newObject.SetPositionY(this.transform.position.y + 1);
        newObject.transform.parent = this.transform;
        newObject.GetComponent<SideAttacker>().Initialize(Velocity, _bLookToRight);
    }

    public void WarnToShoot()
    {
        GameObject newSignalObject = null;
        if (Pool != null)
        {
            newSignalObject = Pool.Get(SignalPrefabPath);
        }
        else
        {
            newSignalObject = Instantiate(SignalPrefab);
        }
        // The signal appears on the side the attacker enters from, 0.9 above the spot: x -3 when
        // the attacker will move right, +3 when it will move left.
        if (_bLookToRight)
        {
            _signalPosition.x = -3f;
        }
        else
        {
            _signalPosition.x = 3f;
        }
        _signalPosition.y = this.transform.position.y + 0.9f;
        newSignalObject.transform.position = _signalPosition;
        newSignalObject.transform.parent = this.transform;
        
        newSignalObject.GetComponent<Animator>().Play("signal");
        SceneDirector.Notification.Send(Notifications.SideAttackerShooted, newSignalObject.transform.position);

        SpriteRenderer sprite = newSignalObject.GetComponentInChildren<SpriteRenderer>();
        sprite.SetAlpha(1f);
        // The signal shows at full alpha at once, starts a 0.4 s fade at 0.8 s, and at 1.5 s goes
        // back to Pool or is destroyed.
        DelegationWorker.CreateReservedJob(0.8f, () =>
        {
            sprite.FadeOutAlpha(0.4f);
        });

        DelegationWorker.CreateReservedJob(1.5f, () =>
        {
            if (Pool != null)
            {
                Pool.Keep(newSignalObject, forceToKeep: true);
            }
            else
            {
                Destroy(newSignalObject);
            }
        });
    }

    private void Start()
    {
        _bLookToRight = UnityExtension.YesOrNo();
    }

    private void OnEnable()
    {
        _onGameOverCanceller = SceneDirector.Notification.AddObserver(Notifications.GameOver, (notiID, parameters) =>
        {
            _bAllowedShot = false;
        });

        _stopBySkillCanceller = SceneDirector.Notification.AddObserver(Notifications.StopLevelObjectsBySkill, (notiID, parameters) =>
        {
            Player player = parameters[0] as Player;
            if (Mathf.Abs(transform.position.y - player.transform.position.y) < 10f)
            {
                _bAllowedShot = false;
            }
        });
    }

    private void OnDisable()
    {
        if (_onGameOverCanceller != null)
        {
            _onGameOverCanceller();
            _onGameOverCanceller = null;
        }

        if (_stopBySkillCanceller != null)
        {
            _stopBySkillCanceller();
            _stopBySkillCanceller = null;
        }

        // Destroy(this) removes only this component, not the GameObject, so a re-enabled object no
        // longer spawns attackers.
        Destroy(this);
    }

	void Update()
    {
        if (Manualed) return;

        _elapsedSeconds += Time.deltaTime;
        // The shot check comes first, so the warning fires only between PopDelay - 1 and PopDelay.
        // With PopDelay 2 the signal appears just after 1 s and the shot just after 2 s, and then
        // the timer restarts from zero.
        if (_elapsedSeconds > PopDelay && _bAllowedShot)
        {
            _warnedBySignal = false;
            _elapsedSeconds = 0f;
            Shoot();
        }
        else if (_elapsedSeconds > (PopDelay - 1) && _bAllowedShot && _warnedBySignal == false)
        {
            _warnedBySignal = true;
            WarnToShoot();
        }
    }
}
