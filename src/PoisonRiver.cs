/*
 * Moves a rising hazard upward while a game is in progress and speeds it up when the player gets
 * far away vertically. Awake subscribes to the scene notification center. The player reference
 * comes from ReadyToPlayer or Resurrected, and start, tutorial-finish, game-over, poison-kill,
 * resurrection and stone-strike notifications switch the _playingGame flag that gates Update. The
 * trigger kills the player on contact and sends any other collider to pooling.
 */
using UnityEngine;
using CalmeRel;

/// <summary>
/// 뒤쫓는 보스 오브젝트.
/// </summary>
public class PoisonRiver : MonoBehaviour
{
    [HeaderAttribute("기본 상승 속도")]
    public float Velocity = 1f;
    [HeaderAttribute("최대 상승 속도")]
    public float MaxVelocity = 2f;
    [HeaderAttribute("이동 속도 상승 구간")]
    public int SpeedUpOnPlayerHeightInterval = 10;
    [HeaderAttribute("게임이 시작되면 위로 나아간다")]
    public bool MoveUpOnStart = true;

    [HeaderAttribute("개발용 로그 출력 여부")]
    public bool DevLog = true;

    /// <summary>
    /// Height above which the river stops climbing; it stays at float.MaxValue except in Origin
    /// game mode.
    /// </summary>
    private float _limitToUpsending = float.MaxValue;

    private bool _playingGame;

    private float _upVelocity;
    private Player _player;

    void Awake()
    {
        _upVelocity = Velocity;

        SceneDirector.Notification.AddObserver(Notifications.ReadyToPlayer, (notiID, param) =>
        {
            GameObject objPlayer = param[0] as GameObject;
            _player = objPlayer.GetComponent<Player>();
        });

        SceneDirector.Notification.AddObserver(Notifications.GameStart, OnGameStateChanged);
        SceneDirector.Notification.AddObserver(Notifications.TutorialFinished, OnGameStateChanged);
        SceneDirector.Notification.AddObserver(Notifications.GameOver, OnGameStateChanged);
        SceneDirector.Notification.AddObserver(Notifications.PlayerKilledByPoison, OnGameStateChanged);
        SceneDirector.Notification.AddObserver(Notifications.Resurrected, OnGameStateChanged);
        SceneDirector.Notification.AddObserver(Notifications.StoneStrikedByJump, OnGameStateChanged);

        if (SceneDirector.Instance.Type == eDirectorType.Game)
        {
            var gameSd = SceneDirector.Instance as GameSceneDirector;
            if (gameSd.GameMode == eGameMode.Origin)
            {
                // In Origin mode the ceiling is the value GetFloorHeight gives for index
                // FloorsToClear - 1, minus FloorInterval, so the river halts one interval short of
                // it.
                _limitToUpsending = gameSd.GetFloorHeight(GameData.Level.FloorsToClear - 1);
                _limitToUpsending -= gameSd.FloorInterval;
            }
        }

    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (LayerMask.NameToLayer("Player") == collider.gameObject.layer)
        {
            // Resurrection is disabled before the kill notification goes out, and the river stops
            // rising at the same moment.
            collider.gameObject.GetComponent<Player>().DisableRessurction();
            SceneDirector.Notification.Send(Notifications.PlayerKilledByPoison);
            _playingGame = false;
        }
        else
        {
            SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, collider.gameObject);
        }
    }

    private void OnGameStateChanged(int notiID, object[] parameters)
    {
        switch (notiID)
        {
            case Notifications.GameStart:
            case Notifications.TutorialFinished:
                {
                    _playingGame = true;
                }
                break;
            case Notifications.Resurrected:
                {
                    // Resuming waits 2 s and then re-reads the player from the notification's
                    // first parameter, which must be a GameObject with a Player component.
                    DelegationWorker.CreateReservedJob(2f, () =>
                    {
                        GameObject objPlayer = parameters[0] as GameObject;
                        _player = objPlayer.GetComponent<Player>();
                        _playingGame = true;
                    });
                }
                break;
            case Notifications.GameOver:
            case Notifications.PlayerKilledByPoison:
            case Notifications.StoneStrikedByJump:
            case Notifications.StoneBlock:
                {
                    _playingGame = false;
                }
                break;
        }
    }

    private void OnChangedPlayerHeight(int notiID, object[] parameters)
    {
        float playerPositionY = (float)parameters[0];
        //플레이어 높이 변화 감지시 Velocity 조정
        ChangeVelocityByPlayerHeight(playerPositionY);
    }

    void Update()
    {
        if (MoveUpOnStart == false) return;
        if (_playingGame == false) return;

        if (transform.position.y > _limitToUpsending)
        {
            return;
        }

        //플레이어와의 거리가 간격 보다 멀어지면 속도 증가
        if (_player != null)
        {
            ChangeVelocityByPlayerHeight(_player.transform.position.y);
        }

        //상승
        float newPositionY = transform.position.y + Time.deltaTime * _upVelocity;
        gameObject.SetPositionY(newPositionY);
    }

    private void ChangeVelocityByPlayerHeight(float playerHeight)
    {
        // The gap is an absolute vertical distance. Example: river at y 0, player at y 12 and
        // interval 10 give a gap of 12 > 10, so the speed becomes MaxVelocity 2; at a gap of 10 or
        // less it drops back to Velocity 1.
        if (Mathf.Abs(transform.position.y - playerHeight) > SpeedUpOnPlayerHeightInterval)
        {
            // The equality checks make each log fire only when the speed switches between the two
            // values.
            if (DevLog && _upVelocity == Velocity) Debug.Log("[PoisonRiver]FAST");
            _upVelocity = MaxVelocity;
        }
        else
        {
            if (DevLog && _upVelocity == MaxVelocity) Debug.Log("[PoisonRiver]SLOW");
            _upVelocity = Velocity;
        }
    }
}
