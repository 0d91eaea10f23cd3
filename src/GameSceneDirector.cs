/*
 * Runs one play session of a floor-climbing game scene. Awake loads the user data, the chosen
 * character, the level data and a themed background, and wires UI and coin-effect hooks. Start
 * switches to ReadyToGame and registers notification observers. OnInput then acts on the current
 * eGameState: it starts play or the tutorial FSM after a short delay, forwards touches while
 * playing, or shows the stage clear reward. Landings update the highest floor reached, spawn
 * floors, recycle background tiles and end the stage. Resurrection, game over, coins, ads and
 * timed gift coins arrive as notifications that update the shared UserData and HUD.
 */
using System;
using System.Collections.Generic;
using EasyMobile;
using CalmeRel;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class GameSceneDirector : SceneDirector
{
    /// <summary>
    /// Start sets ReadyToGame. Input then leads to Tutorial or PlayingGame. An Origin-mode landing
    /// on the target floor gives ArrivedStageEnd, and the StageClear notification gives
    /// StageCleared. GameOver is set by a notification observer or after the reward popup closes.
    /// </summary>
    public enum eGameState
    {
        Loaded = 0,
        ReadyToGame,        // 게임 시작 버튼 터치 대기 상태로 사용자가 터치하면 게임이나 튜토리얼 실행
        Tutorial,           // 게임 플레이 방법을 익히는 튜토리얼 진행상태로 일정 조작을 유도하고, 조작에 맞는 결과치가 나오면 다음 튜토리얼로 넘어감
        PlayingGame,        // 실질적 게임 플레이 진행상태로 게임오버되면 GameOver 상태로 변경됨
        ArrivedStageEnd,    // 마지막 층에 도달하면 진입하는 상태(AD0313-110)
        StageCleared,       // 스테이지 종료(AD0313-110)
        GameOver            // 사용자가 게임오버에 이르렀을때 그 처리를 수행한 상태
    }

    /// <summary>
    /// While true, OnInput still handles Escape but drops every other input.
    /// </summary>
    public bool Paused { get; set; }


    [Header("레벨 요소를 그룹핑하기 위한 최상위 오브젝트")]
    public GameObject LevelRootObject;

    [Header("배경 오브젝트")]
    public GameObject BgObject;

    [Header("UI")]
    public InGameUI GameUI;

    [Header("플레이어의 게임 시작 위치(Y축)")]
    public float PlayerStartPositionY = -3.68f;

    [Header("1층 바닥의 위치(Y축)")]
    public float Floor1F_PositionY = -4f;

    [Header("층 사이의 간격(Y축)")]
    public float FloorInterval = 2f;

    public eGameMode GameMode
    {
        get { return _gameMode; }
    }

    /// <summary>
    /// Both static accessors cast the SceneDirector singleton, so they only work while the active
    /// director is a GameSceneDirector; otherwise the cast yields null and the member access
    /// throws.
    /// </summary>
    public static bool IsGameOver
    {
        get { return (SceneDirector.Instance as GameSceneDirector)._player.IsDead(); }
    }

    public static eGameState GameState
    {
        get { return (SceneDirector.Instance as GameSceneDirector)._gameState; }
    }

    public float IntervalBetweenPlayerAndFloor
    {
        // With the default values this is |-4 - (-3.68)| = 0.32.
        get { return Mathf.Abs(Floor1F_PositionY - PlayerStartPositionY); }
    }

    public int PlayerFloor
    {
        // Rounds the player's current Y to the nearest floor number, so a player in mid-air counts
        // as being on whichever floor is closer.
        get { return GetFloorByPlayerPositionY(_player.transform.position.y); }
    }

    private eGameState _gameState = eGameState.Loaded;
    private eGameMode _gameMode = eGameMode.Origin;
    /// <summary>
    /// Highest floor landed on during this run. OnPlayerLanding only raises it, Start resets it to
    /// 1, and it caps the record written in OnGameOver.
    /// </summary>
    private SecretInt _maxFloorOnThisGame = new SecretInt(1);
    private Player _player;
    private LevelController _level;
    /// <summary>
    /// The background tiles, kept sorted from highest Y to lowest so that index 0 is the top tile,
    /// index 1 the middle and index 2 the bottom.
    /// </summary>
    private List<SpriteRenderer> _bgChildRenderers = new List<SpriteRenderer>();
    /// <summary>
    /// Set to 40% of one tile's height, this is how far the player must pass the middle tile before
    /// a tile is moved.
    /// </summary>
    private float _thresholdHeightToAdjustBg = 0f;
    private float _bgTripleHeight = 0f;
    /// <summary>
    /// Counts resurrections this run; OnRequestedResurrection compares it with the player's
    /// SkillValue1 as the allowed maximum.
    /// </summary>
    private int _resurrectionCount = 0;
    /// <summary>
    /// Set by the first accepted start tap so repeated taps during the 0.25 delay do not schedule a
    /// second start job.
    /// </summary>
    private bool _reservedGameStart = false;
    private eCharacterType _selectedCharacter = eCharacterType.Edge;
    private int _recentStageClearReward = 0;
    private FSMSystem<GameSceneDirector> _tutorialFSM = new FSMSystem<GameSceneDirector>();
    /// <summary>
    /// Stops the per-frame tutorial FSM update job; ProgressNextTutorialStep invokes it once and
    /// clears it.
    /// </summary>
    private System.Action _tutorialFsmUpdateCanceller = null;
    /// <summary>
    /// Keeps OnGameOver from recording the same run twice; a resurrection clears it so the next
    /// death is recorded.
    /// </summary>
    private bool _toggledGameOver = false;

    public float GetFloorHeight(int floor)
    {
        // Y of a floor's surface: floor 1 gives -4, and floor 3 gives -4 + 2 * 2 = 0 with the
        // defaults.
        return Floor1F_PositionY + (FloorInterval * (floor - 1));
    }

    public void SetPlayerPositionToFloor(int floor)
    {
        // Uses the floor surface height, not the player standing height that
        // GetPlayerPositionYByFloor returns.
        _player.gameObject.SetPositionY(GetFloorHeight(floor));
    }
    
    protected override void Awake()
    {
        // Resets the time scale to 1 so the scene does not start with a scale left by earlier
        // code.
        base.Awake();

        Time.timeScale = 1f;

        Type = eDirectorType.Game;

        // AD0426-130
        ReadyToHandleUserData();

        // When the next character comes from the random-character mode, the ready label is
        // rewritten after a delay of 1.
        if (User.CharacterTypeToNextPlay(out _selectedCharacter))
        {
            DelegationWorker.CreateReservedJob(1, () =>
            {
                GameUI.ReadyUI.StartToTouchLabel.text = string.Format("{0}\n{1}",
                    String.Get("UI", "RANDOM_CHARACTER_MODE"), String.Get("UI", "START_AFTER_TOUCH"));
            });
        }

        // Creates _player before the LevelController, which takes the player in its constructor.
        LoadCharacter(_selectedCharacter, PlayerStartPositionY);

        // A character whose stage is already cleared plays the Infinite mode. This has to be
        // decided before _gameMode is passed to the LevelController.
        if (User.IsCleared(_selectedCharacter))                 // AD0313-110
            _gameMode = eGameMode.Infinite;

        // The level is first loaded as a LevelData asset. If that fails, a text asset at the same
        // path is DES-decrypted and parsed as JSON.
        LevelData loadedStage = Resources.Load<LevelData>("LevelData");

        if (null == loadedStage)
        {
            TextAsset loadedText = Resources.Load<TextAsset>("LevelData");

            if (null == loadedText)
            {
                Debug.LogError("[GameSceneDirector]not found level data");
                // With no level data, Awake stops here, so _level, the background and the UI hooks
                // are never set up.
                return;
            }
            else
            {
                string json = EncryptHelper.DesDecrypt(loadedText.text, Constance.LEVEL_KEY);
                loadedStage = ScriptableObject.CreateInstance<LevelData>();
                loadedStage.FromJson(json);
            }
        }

        _level = new LevelController(_player, LevelRootObject, loadedStage, _gameMode);        // AD0313-502

        // Underground stays the theme when the character has no registered info.
        var mapTheme = eMapTheme.Underground;
        var gameInfo = GameData.CharacterInfo(_selectedCharacter);

        if (null != gameInfo)
        {
            mapTheme = gameInfo.GetEnumData<eMapTheme>("Map");
        }
        else
        {
            Debug.LogError("[GameSceneDirector]Unregistered Character - " + _selectedCharacter);
        }

        // The tutorial floors are only included for a user who has not yet finished the tutorial.
        _level.IncludeTutorial = !User.PlayedTutorial;
        _level.SetMapTheme(mapTheme, LinkedMainCamera);
        _level.CreateLevel(Floor1F_PositionY, FloorInterval, User.LevelIndexOnStart);

        SetBackground(mapTheme);

        // [AD0224-780]등록한 배경음 재생.
        AudioListener listener = LinkedMainCamera.gameObject.GetComponent<AudioListener>();
        SoundManager.Instance.SetAudioListener(listener);
        SoundManager.Instance.PlayBGM("Sounds/BGM/Title");

        // The named canvas path must exist in the scene, or reading .transform on the null result
        // throws.
        AcquiredCoinPopup.RootTransform = GameObject.Find("InGameUI_CANVAS/PopupEffects").transform;
        AcquiredCoinPopup.TargetCamera = LinkedMainCamera;

        CoinTrail.WorldCamera = LinkedMainCamera;
        CoinTrail.TargetUITransform = GameUI.InGameHUD.CoinSprite.rectTransform;
        CoinTrail.CanvasTransform = GameUI.gameObject.GetComponent<RectTransform>();
        CoinTrail.RootTransform = LevelRootObject.transform;

        GameUI.OnLeaderBoardCallback = ShowLeaderBoard;
        GameUI.OnAchivementCallback = ShowAchivements;

        // AD0511-100
        InitializeEffectObjects();
    }

    protected override void Start()
    {
        base.Start();

        // From here OnInput accepts the touch that starts the game or the tutorial.
        _gameState = eGameState.ReadyToGame;

        User.GiveBonusToFirstPlayer();      // 처음 실행일 경우 보너스

        // 게임 시작 직전에 게임재료수치를 HUD에 전송한다
        Notification.Send(Notifications.StandByGame, User.BestRecord, User.Coin, User.AveragedFloor);

        // Landing drives floor creation, background recycling and the stage-end check in
        // OnPlayerLanding.
        Notification.AddObserver(Notifications.PlayerLandedOnFloor, OnPlayerLanding);
        Notification.AddObserver(Notifications.NeedsToObjectPooling, OnNeedsToObjectPooling);     // 플레이어의 수평 영역 이탈시 object풀링 처리
        Notification.AddObserver(Notifications.RequedtedResurrection, OnRequestedResurrection);       // 부활 요청을 옵저버로 대체
        Notification.AddObserver(Notifications.CowboyShotBySkill, OnCowboyShot);
        // This runs in addition to OnGameOver, which ReadyToHandleUserData registered for the same
        // notification during Awake.
        Notification.AddObserver(Notifications.GameOver, (int notiID, object[] parameters) => { _gameState = eGameState.GameOver; });

        Notification.AddObserver(Notifications.NotifyingMessageOnHUD, OnNotifyingMessage);                                // AD0313
        Notification.AddObserver(Notifications.StageClear, OnStageClear);         // AD0313-100

        _maxFloorOnThisGame.Value = 1;

        if (User.IsActivatedEasterEgg())
        {
            DelegationWorker.CreateReservedJob(1, () =>
            {
                GameUI.ReadyUI.ActivateEasterEgg();
            });
        }
    }

    protected override void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // The pause UI only opens when the app is backgrounded during actual play, not during
            // the tutorial or on the ready screen.
            if (_gameState == eGameState.PlayingGame)
            {
                GameUI.OnPause();
            }
        }
        else
        {
            // AD0313-100
            if (_gameState == eGameState.PlayingGame && !GameUI.InGameHUD.PauseButton.activeSelf)
            {
                GameUI.InGameHUD.PauseButton.SetActive(true);
            }
        }
    }

    protected override void OnInput(InputBroadcaster.eInputType inputType)
    {
        // Escape is handled before the Paused check, so it works even while paused. On the ready
        // screen it asks to quit; in any other state it stops the music and calls StartGame.
        if (InputBroadcaster.eInputType.Escape == inputType)
        {
            if (_gameState == eGameState.ReadyToGame)
            {
                MessagePopup.YesOrNo(String.Get("UI", "QUIT_BY_ANDROID_BACK"), () =>
                {
                    User.DisableRandomCharacterSelectionMode();
                    Application.Quit();
                });
            }
            else
            {
                SoundManager.Instance.StopBGM();
                StartGame();
            }
            return;
        }

        if (Paused)
            return;

        // Each state routes the tap differently. States not listed, such as GameOver, ignore it.
        switch (_gameState)
        {
            case eGameState.StageCleared:       // AD0313-100
                ShowStageClearReward();
                break;
            case eGameState.PlayingGame:
            // At the stage end, input is still forwarded so the player can keep moving.
            case eGameState.ArrivedStageEnd:        // AD0313-110
                BroadcastInputNotification(inputType);
                break;
            case eGameState.Tutorial:
                // The tutorial FSM states read InputOnTutorial to judge whether the requested move
                // was performed.
                ToggleHoldingTouchByInput(inputType);

                // noti: 플레이어의 좌우 이동, 점프, 내리찍기가 성공하였다, 틀렸다를 나타내기 위한 동작입력상태
                Notification.Send(Notifications.InputOnTutorial, inputType);
                break;
            case eGameState.ReadyToGame:
                // 이펙트 스킨 선택 화면
                if (GameUI.SettingPopup.RootObject.activeSelf || GameUI.EasterEggPageObject.activeSelf || Popup.RootObject.activeSelf)
                {
                    return;
                }

                // 평가 팝업 조건이 일치하게 되면 보여줌
                if (User.IsReviewPopupCondition()  || GameUI.ReviewPopupObject.activeSelf)
                {
                    GameUI.ReviewPopupObject.SetActive(true);
                    return;
                }

                if (!_reservedGameStart)
                {
                    _reservedGameStart = true;

                    // The start happens 0.25 after the tap. The flag above stops any further tap
                    // from scheduling another start.
                    DelegationWorker.CreateReservedJob(0.25f, () =>
                    {
                        if (User.PlayedTutorial)
                        {
                            _gameState = eGameState.PlayingGame;
                            Notification.Send(Notifications.GameStart);

                            GameUI.InGameHUD.ToggleNotifyingLabel(true);

                            // The start label matches the mode and is hidden again after 3.
                            if (eGameMode.Origin == _gameMode)
                            {
                                GameUI.InGameHUD.NotifyingLabel.text = String.Get("UI", "START_100F_MODE");
                            }
                            else if (eGameMode.Infinite == _gameMode)
                            {
                                GameUI.InGameHUD.NotifyingLabel.text = String.Get("UI", "START_INFINITE_MODE");
                            }

                            // AD0313-110
                            DelegationWorker.CreateReservedJob(3, () =>
                            {
                                GameUI.InGameHUD.ToggleNotifyingLabel(false);
                            });
                        }
                        else
                        {                    
                            // The FSM is built and started before the state switches to Tutorial,
                            // so tutorial input never reaches an uninitialized FSM.
                            PlayTutorial();
                            _gameState = eGameState.Tutorial;

                            // 각 튜토리얼이 종료될때마다 내리찍기 4회 이상 되면 강제 종료되는 이슈가 있어
                            // 지금처럼 옵저버 패턴으로 송수신하지 않고 FSM에서 처리되도록 수정함
                            // 자세한 것은 Notification.AddObserver((int)eNotiMessages.DownActionRepeatCountInTutorial, OnNeedsToToggleSkipTutorialView); 와 관련있으므로 이 이벤트 제거하지 말것
                            Notification.Send(Notifications.TutorialStart);
                        }
                    });
                }
                break;
        }        
    }

    private void OnNeedsToObjectPooling(int notiID, object[] parameters)
    {
        // parameters[0] is the object that left the player's horizontal area; it goes back to the
        // level's pool after 4.
        KeepToPoolWithDelay(parameters[0] as GameObject, 4f);
    }

    private void OnFlyAwayStone(int notiID, object[] parameters)
    {
        // parameters[0] says whether to pool, and parameters[1] is the object, pooled after the
        // default delay of 1.
        bool needToObjectPooling = (bool)parameters[0];

        if (needToObjectPooling)
        {
            KeepToPoolWithDelay(parameters[1] as GameObject);
        }
    }

    private void KeepToPoolWithDelay(GameObject targetObject, float delay = 1f)
    {
        // The object is handed to the level's pool when the delayed job runs, not immediately.
        DelegationWorker.CreateReservedJob(delay, () =>
        {
            _level.KeepObjectToPool(targetObject);
        });
    }

    private void OnPlayerLanding(int notiID, object[] parameters)
    {
        // parameters[0] is the landing Y. Assuming IntervalFromFloor is 0.32, a landing at 0.32
        // gives (0.32 + 3.68 + 2 - 0.32) / 2 = 2.84, which floors to 2, so the floor is 3. A
        // landing at -3.68 gives 0.84, so the floor is 1.
        int currentFloor = Mathf.FloorToInt(
            ((float)parameters[0] - PlayerStartPositionY + FloorInterval - _player.IntervalFromFloor) / FloorInterval) + 1;

        // One new floor is generated per new record floor. Landing again on a floor already
        // reached generates nothing.
        if (currentFloor > _maxFloorOnThisGame)
        {
            _maxFloorOnThisGame.Value = currentFloor;
            _level.CreateNextFloor();
        }

        // Called on every landing, because the player only changes floors by landing.
        AdjustBgObjectPosition();

        // 최대층수는 변했으나 새로운 바닥 생성으로 이어지지 않는 상황이더라도 플레이어가 위치한 층 변동사항은 HUD에 전달해줌
        Notification.Send(Notifications.ChangedFloor, PlayerFloor);

        // 스테이지종료 상태 아닌 상태에서 스테이지모드일때 현재층이 목표층 이상이면 스테이지종료 상태로 전환
        // AD0313-110 현재층이 현재 게임모드에서 목표로 하는 층수를 넘을 경우
        if ((eGameState.ArrivedStageEnd != _gameState) && (eGameMode.Origin == _gameMode) && (currentFloor >= GameData.Level.FloorsToClear))
        {
            _gameState = eGameState.ArrivedStageEnd;
            Notification.Send(Notifications.ArrivedStageEnd);             // 마지막 층에 도달했다는 상태 변경에 대한 노티
        }
        else
        {
            if (eGameMode.Infinite == _gameMode)
            {
                User.UnlockInfiniteChallengeAchivement(currentFloor);            // 무한의 도전 모드시 업적 달성 확인
            }
        }
    }

    private void OnRequestedResurrection(int notiID, object[] parameters)
    {
        // AD0426-220
        if (_resurrectionCount >= _player.SkillValue1)
        {
            Notification.Send(Notifications.GameOver);
            return;
        }

        _resurrectionCount++;
        float dyingLandingHeight = (float)parameters[0];
        int floorOnDeath = GetFloorByPlayerPositionY(dyingLandingHeight);
        // The player resurrects one floor below the death floor, with a minimum of floor 1.
        // Example: death at Y 0.32 gives floor 3, so resurrection is on floor 2 at Y -3.68 + 2 =
        // -1.68.
        int floorOnResurrect = Mathf.Max(1, floorOnDeath - 1); //AD0426-140

        float positionYOnResurrect = GetPlayerPositionYByFloor(floorOnResurrect);

        // After 1, the character is rebuilt, which destroys the dead player object and rebinds the
        // level to the new player. The resurrection state is entered 0.01 later, once the new
        // player has been set up.
        DelegationWorker.CreateReservedJob(1f, () =>
        {
            _toggledGameOver = false;
            LoadCharacter(_selectedCharacter, positionYOnResurrect);
            _level.SetPlayer(_player);

            _player.ShowResurrectionEffect();
            DelegationWorker.CreateReservedJob(0.01f, () =>
            {
                _player.ChangeState(eStateId.Resurrection);
            });
        });
    }

    private void OnCowboyShot(int notiID, object[] parameters)
    {
        Stone gunTarget = null;
        // The target is the nearest stone that is at most 1 below the player and within 10
        // vertically. Example: with the player at Y 5, a stone at 4.5 (gap 0.5) beats one at 12
        // (gap 7), and a stone at 3 is excluded.
        Stone[] stones = LevelRootObject.GetComponentsInChildren<Stone>();

        if (!stones.IsNullOrEmpty())
        {
            float gap = float.MaxValue;

            foreach (var stone in stones)
            {
                // 플레이어 높이 이상에 위치한 돌 중에서
                // 플레이어와의 거리가 10 이하이며 가장 가까운 돌을 총알의 대상 돌로 선점한다
                if (_player.transform.position.y <= stone.transform.position.y + 1f)   // AD0226-091
                {
                    var tempGap = Mathf.Abs(_player.transform.position.y - stone.transform.position.y);

                    if (tempGap <= 10f && tempGap < gap)
                    {
                        gap = tempGap;
                        gunTarget = stone;
                    }
                }
            }
        }

        // With no qualifying stone, nothing is fired and no sound plays. parameters[0] and [1] are
        // passed on to ShootCowboyShot as floats.
        if (null != gunTarget)
        {
            // 특수기능 총알 발사 - 살인마 특성
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/Skill/CowboyShot");
            _level.ShootCowboyShot(gunTarget.gameObject, (float)parameters[0], (float)parameters[1]);
        }
    }

    private void OnNotifyingMessage(int notiID, object[] parameters)
    {
        // parameters[1] is only read when parameters[0] turns the label on.
        bool activateLabel = (bool)parameters[0];
        GameUI.InGameHUD.ToggleNotifyingLabel(activateLabel);

        if (activateLabel)
        {
            string message = parameters[1] as string;
            GameUI.InGameHUD.NotifyingLabel.text = message;
        }
    }
    private void OnStageClear(int notiID, object[] parameters)
    {
        // 각 캐릭터 별 첫 클리어 보상시 (캐릭터명) 을 포함한 추가 문구 사용한다
        // (캐릭터명) 은 별도 데이터테이블 정의 보다 현재 실행중인 캐릭터 정보에서 캐릭터 명을 읽어오는 방식으로 처리함

        System.Text.StringBuilder strBuilderClearMessage = new System.Text.StringBuilder(128);

        // The message is built from four localized parts, with the current player's CharacterName
        // inserted after the first and second parts.
        strBuilderClearMessage.Append(String.Get("UI", "END_100F_MODE1"));
        strBuilderClearMessage.Append("\n");
        strBuilderClearMessage.Append(_player.CharacterName);
        strBuilderClearMessage.Append(String.Get("UI", "END_100F_MODE2"));
        strBuilderClearMessage.Append("\n");
        strBuilderClearMessage.Append(_player.CharacterName);
        strBuilderClearMessage.Append(String.Get("UI", "END_100F_MODE3"));
        strBuilderClearMessage.Append("\n");
        strBuilderClearMessage.Append(String.Get("UI", "END_100F_MODE4"));          // 스테이지 클리어 보상을 표시하겠다는 문구

        GameUI.InGameHUD.ToggleNotifyingLabel(true);
        GameUI.InGameHUD.NotifyingLabel.text = strBuilderClearMessage.ToString();      // AD0313-110

        // AD0426-240
        _recentStageClearReward = GameData.BM.GetCoinForStageClear();
        GameUI.InGameHUD.OnCoin(_recentStageClearReward);
        User.AddCoin(_recentStageClearReward);
        User.Clear(_selectedCharacter);
        User.UnlockEscapeAchivementIfCouldBe();
        User.EnableStageClearPost();
        User.Save();

        // The next tap, routed by OnInput, calls ShowStageClearReward.
        _gameState = eGameState.StageCleared;
    }

    private void ShowStageClearReward()
    {
        GameUI.InGameHUD.ToggleNotifyingLabel(false);

        // Only after the reward popup is closed does the run end as GameOver, which triggers
        // OnGameOver to record it.
        GameUI.BonusCoinPopup.Show(String.Get("UI", "COIN_MESSAGE_FOR_STAGE_CLEAR"), _recentStageClearReward, () =>
        {
            _gameState = eGameState.GameOver;
            Notification.Send(Notifications.GameOver);
        });
    }

    private void LoadCharacter(eCharacterType type, float positionY)
    {
        // 캐릭터 교체 시 기존 물리자원 및 캐릭터 오브젝트 제거
        if (null != _player)
        {
            Destroy(_player.gameObject);
            _player = null;
        }

        // 선택 캐릭터 프리팹화 된 오브젝트 생성
        GameObject characterObject = Instantiate(Resources.Load<GameObject>("Prefabs/Player"));

        _player = characterObject.GetComponent<Player>();

        // Every character shares the one Player prefab, and SetCharacter applies the chosen type
        // to it.
        _player.SetCharacter(type);

        characterObject.SetPositionY(positionY);
    }

    private void SetBackground(eMapTheme mapTheme)
    {
        System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(64);
        strBuilder.Append("Prefabs/Backgrounds/");

        // The listed themes share two background prefabs: plain ones use Background_default and
        // the others Background_stone.
        switch (mapTheme)
        {
            case eMapTheme.Underground:      // AD0313-401
            case eMapTheme.Pyramid:          // AD0313-401
            case eMapTheme.Roof:
            case eMapTheme.Skeleton:
            case eMapTheme.Baseball:
                strBuilder.Append("Background_default");
                break;
            case eMapTheme.Castle:          // AD0313-401
            case eMapTheme.Desert:          // AD0313-401
            case eMapTheme.Snow:            // AD0313-401
                strBuilder.Append("Background_stone");
                break;
        }

        GameObject linkedPrefab = Resources.Load<GameObject>(strBuilder.ToString());
        BgObject = Instantiate(linkedPrefab);

        _bgChildRenderers.AddRange(BgObject.transform.GetComponentsInChildren<SpriteRenderer>());
        // Sorted from highest to lowest Y so the tile indexes mean top, middle and bottom.
        _bgChildRenderers.Sort(BgObjectComparer);

        if (!_bgChildRenderers.IsNullOrEmpty())
        {
            // Example: tiles 10 high give a threshold of 4 and a wrap distance of 30.
            _thresholdHeightToAdjustBg = _bgChildRenderers[0].size.y * 0.4f;
            _bgTripleHeight = _bgChildRenderers[0].size.y * 3;
        }
        else
        {
            Debug.LogError("[GameSceneDirector]not found bg objects");
        }
    }

    private void AdjustBgObjectPosition()
    {
        float playerPositionY = _player.transform.position.y;
        // Tiles 10 high at Y 10, 0 and -10 give a middle at 0. A player at 5 (above 0 + 4) moves
        // the bottom tile to -10 + 30 = 20. After re-sorting the tiles are 20, 10 and 0, and the
        // middle is now 10.
        float baseBgPositionY = _bgChildRenderers[1].transform.position.y;   // Index 1 is proper because comparing backgrounds move position
        float newPositionY;

        if (playerPositionY > baseBgPositionY + _thresholdHeightToAdjustBg)
        {
            newPositionY = _bgChildRenderers[2].transform.position.y + _bgTripleHeight;
            _bgChildRenderers[2].gameObject.SetPositionY(newPositionY);
            _bgChildRenderers.Sort(BgObjectComparer);
        }
        else if (playerPositionY < baseBgPositionY - _thresholdHeightToAdjustBg)
        {
            newPositionY = _bgChildRenderers[0].transform.position.y - _bgTripleHeight;
            _bgChildRenderers[0].gameObject.SetPositionY(newPositionY);
            _bgChildRenderers.Sort(BgObjectComparer);
        }
    }

    private int BgObjectComparer(SpriteRenderer sprite1, SpriteRenderer sprite2)
    {
        // Orders by descending Y; this sets the top, middle and bottom meaning of the list
        // indexes.
        if (sprite1.transform.position.y > sprite2.transform.position.y)
            return -1;
        else if (sprite1.transform.position.y < sprite2.transform.position.y)
            return 1;
        else
            return 0;
    }

    private int GetFloorByPlayerPositionY(float positionY)
    {
        // Example: Y -1.68 gives (-1.68 + 3.68) / 2 = 1, rounded to 1, plus 1, so floor 2.
        return Mathf.RoundToInt((positionY - PlayerStartPositionY) / FloorInterval) + 1;
    }

    private float GetPlayerPositionYByFloor(int floor)
    {
        // The inverse of GetFloorByPlayerPositionY for whole floors: the player's standing Y,
        // which lies 0.32 above GetFloorHeight with the defaults.
        return PlayerStartPositionY + ((floor - 1) * FloorInterval);
    }

    private void ShowLeaderBoard()
    {
        // When game services are ready, the best record is reported, if the account is linked, and
        // the leaderboard opens. Otherwise a login runs behind a loading screen first, and on
        // failure the screen is simply closed.
        if (EasyMobile.GameServices.IsInitialized())
        {
            if (User.IsLinkedToValidGpgsAccount())
            {
                GameServices.ReportScore(User.BestRecord, "BEST_RECORDS");
            }

            GameServices.ShowLeaderboardUI();
        }
        else
        {
            GameUI.ToggleLoadingScreen(true, "Loading");
            LoginToPlatform(() =>
            {
                GameUI.ToggleLoadingScreen(false, "");

                if (User.IsLinkedToValidGpgsAccount())
                {
                    GameServices.ReportScore(User.BestRecord, "BEST_RECORDS");
                }

                GameServices.ShowLeaderboardUI();
            },
                () =>
                {
                    // 로딩 떠 있을 시 로그인실패 보여줄 타이밍이 안되므로 로딩 종료만 처리
                    GameUI.ToggleLoadingScreen(false, "");
                });
        }
    }

    private void ShowAchivements()
    {
        // The same flow as the leaderboard: achievements are unlocked from user data before the
        // achievements UI is shown, either directly or after a successful login.
        if (EasyMobile.GameServices.IsInitialized())
        {
            User.UnlockAchievementsOnGpgsLogin();
            GameServices.ShowAchievementsUI();
        }
        else
        {
            // [AD0228-560] GPGS 계정 연동을 해제한 경우 혹시나 있을 초기화가 된 이후 업적창으로 진입하면서 에러가 나오는 상황 방지
            GameUI.ToggleLoadingScreen(true, "Loading");
            LoginToPlatform(() =>
            {
                GameUI.ToggleLoadingScreen(false, "");
                User.UnlockAchievementsOnGpgsLogin();
                GameServices.ShowAchievementsUI();
            },
                () =>
                {
                    // 로딩 떠 있을 시 로그인실패 보여줄 타이밍이 안되므로 로딩 종료만 처리
                    GameUI.ToggleLoadingScreen(false, "");
                });
        }
    }

    public void PlayTutorial()
    {
        // AD0316-2600
        _tutorialFSM.AddState((int)eTutorialState.Jump, new JumpTutorial());

        DownTutorial downState = new DownTutorial();
        downState.LinkedPlayer = _player;
        _tutorialFSM.AddState((int)eTutorialState.Down, downState);

        _tutorialFSM.AddState((int)eTutorialState.ReadyToSideMove, new ReadyToSideMoveTutorial());

        SideMoveTutorial sideTutorial = new SideMoveTutorial();
        sideTutorial.LinkedPlayer = _player;
        _tutorialFSM.AddState((int)eTutorialState.SideMove, sideTutorial);

        DownJumpTutorial downJump = new DownJumpTutorial();
        downJump.LinkedPlayer = _player;
        _tutorialFSM.AddState((int)eTutorialState.DownJump, downJump);

        _tutorialFSM.AddState((int)eTutorialState.ToGameStart, new ReadyToTutorialEnd());

        _tutorialFSM.Initialize(this, (int)eTutorialState.Jump);
        _tutorialFsmUpdateCanceller = DelegationWorker.CreateJobOnUpdate(float.MaxValue, () => _tutorialFSM.Update());
    }

    public SideAttackerSpot CreateSideAttackerSpotForTutorial()
    {
        // The spot is placed 0.9 of a floor interval above the player (1.8 with the defaults) and
        // moves at velocity 12.
        SideAttackerSpot spot = _level.CreateManualedSideAttackSpot();
        spot.Velocity = 12;
        spot.gameObject.SetPositionY(_player.transform.position.y + (FloorInterval * 0.9f));

        return spot;
    }

    public void ProgressNextTutorialStep()
    {
        // The steps run in a fixed chain: Jump, Down, ReadyToSideMove, SideMove, DownJump,
        // ToGameStart. Any other state ID changes nothing.
        switch (_tutorialFSM.CurrentStateID)
        {
            case (int)eTutorialState.Jump:
                _tutorialFSM.ChangeState((int)eTutorialState.Down);

                break;
            case (int)eTutorialState.Down:
                _tutorialFSM.ChangeState((int)eTutorialState.ReadyToSideMove);

                break;
            case (int)eTutorialState.ReadyToSideMove:
                _tutorialFSM.ChangeState((int)eTutorialState.SideMove);

                break;
            case (int)eTutorialState.SideMove:
                _tutorialFSM.ChangeState((int)eTutorialState.DownJump);

                break;
            case (int)eTutorialState.DownJump:
                _tutorialFSM.ChangeState((int)eTutorialState.ToGameStart);

                break;
            case (int)eTutorialState.ToGameStart:
                // The last step stops the FSM update, marks the tutorial as played and saves, then
                // starts real play in the 100-floor mode label, hidden after 3.
                if (null != _tutorialFsmUpdateCanceller)
                {
                    _tutorialFsmUpdateCanceller.Invoke();
                    _tutorialFsmUpdateCanceller = null;
                }

                User.PlayedTutorial = true;
                User.Save();

                _gameState = eGameState.PlayingGame;
                Notification.Send(Notifications.TutorialFinished);

                GameUI.InGameHUD.ToggleNotifyingLabel(true);
                GameUI.InGameHUD.NotifyingLabel.text = String.Get("UI", "START_100F_MODE");

                // AD0313-110
                DelegationWorker.CreateReservedJob(3, () =>
                {
                    GameUI.InGameHUD.ToggleNotifyingLabel(false);
                });
                break;
        }
    }

    public static bool IsEnableGacha
    {
        // True when the user's coins reach the cost of a new character.
        get { return (SceneDirector.Instance as GameSceneDirector).User.Coin >= GameData.BM.CoinForNewCharacter; }
    }

    // AD0411-030
    public UserData User
    {
        get;
        private set;
    }
    protected override void OnAdsCompleted(RewardedAdNetwork network, AdPlacement location)
    {
        // The reward amount is read before the base handling runs. The coins are then credited and
        // saved, and the ads button is hidden.
        int rewardCoin = GameData.BM.GetCoinByAds();
        base.OnAdsCompleted(network, location);

        User.AddCoin(rewardCoin);
        User.Save();

        // 비용은 메인상점에 있다. 메인화면으로 복귀시 다시 버튼이 보여지게 한다.
        GameUI.GameOverUI.AdsButtonObject.SetActive(false);

        GameUI.BonusCoinPopup.Show(String.Get("UI", "ADS_REWARD_MESSAGE"), rewardCoin);
        // OnItemLooted ignores the AdsCoin type, so this notification does not add the coins a
        // second time.
        Notification.Send(Notifications.ItemLooted, eItemType.AdsCoin, rewardCoin);
    }
    private void ReadyToHandleUserData()
    {
        // User is only created and loaded once, even if this method is called again.
        if (User == null)
        {
            User = new UserData();
            User.Load();
        }

        GameUI.OnRewardCoinCallback = ProcessRewardCoin;

        if (User.MutedBgmSound)
            SoundManager.Instance.MuteBGM(true);
        if (User.MutedSfxSound)
            SoundManager.Instance.MuteEffectSound(true);

        // These observers are registered during Awake, before those added in Start.
        Notification.AddObserver(Notifications.ItemLooted, OnItemLooted);
        Notification.AddObserver(Notifications.AcquiredCoinBySkill, OnAcquiredCoinBySkill);
        Notification.AddObserver(Notifications.GameOver, OnGameOver);
        Notification.AddObserver(Notifications.RewardAdsRequested, OnRewardAdsRequested);
    }

    /////////////////////////
    // events from personal observers
    private void OnItemLooted(int notiID, object[] parameters)
    {
        // 아이템 획득 종류에 따른 처리
        eItemType itemType = (eItemType)parameters[0];
        // Coin popups appear 0.2 above the player. A Coin adds 1, and a CoinPocket adds
        // parameters[1]. Other types, such as AdsCoin and RewardCoin, fall to default and change
        // nothing here.
        Vector3 vPos = _player.transform.position;
        vPos.y += 0.2f;
        switch (itemType)
        {
            case eItemType.Coin:
                int acquired = 1;
                User.AddCoin(acquired);
                _level.ShowAcquiredCoinPopup(vPos, acquired);
                break;
            case eItemType.CoinPocket:
                acquired = (int)parameters[1];
                User.AddCoin(acquired);
                _level.ShowAcquiredCoinPopup(vPos, acquired);
                break;
            default:
                break;
        }
    }

    private void OnAcquiredCoinBySkill(int notiID, object[] parameters)
    {
        // parameters[0] is the amount, credited at once and shown above the player.
        int acquired = (int)parameters[0];
        Vector3 vPos = _player.transform.position;
        vPos.y += 0.2f;

        User.AddCoin(acquired);
        _level.ShowAcquiredCoinPopup(vPos, acquired);
    }

    private void OnGameOver(int notiID, object[] parameters)
    {
        if (_toggledGameOver)
            return;
        // The record is the lower of the current floor and the highest floor reached. Example: a
        // player who reached floor 12 and died on floor 9 records 9.
        int currentRecord = Mathf.Min(PlayerFloor, _maxFloorOnThisGame.Value);

        _toggledGameOver = true;

        User.AddPlayRecord(currentRecord);
        GameUI.GameOverUI.SetRecord(currentRecord,User);

        if (User.IsCompletedCollectingCharacters)
            GameUI.GameOverUI.NewCharacterButtonObject.SetActive(false);

        // A non-empty timeString means the gift coin is not ready yet, so the button is disabled
        // and a countdown starts. The failure callback does nothing.
        User.CheckTimeToRewardCoin(
            (fileTime, timeString) =>
            {
                if (!string.IsNullOrEmpty(timeString))
                {
                    GameUI.GameOverUI.DisableRewardCoinButton(timeString);

                    DateTime time = DateTime.FromFileTimeUtc(fileTime);
                    ElapseTimeToNextReward(time);
                }
            }
            , () =>
            {
            });
    }

    private void OnRewardAdsRequested(int notiID, object[] parameters)
    {
        eAdsState adsState = RequestAds();

        string message = "";

        // Only the not-ready and already-rewarded results show a message; any other result stays
        // silent.
        switch (adsState)
        {
            case eAdsState.NotReady:
                message = String.Get("UI", "ADS_NOT_READY");
                break;
            case eAdsState.AlreadyRewarded:
                message = String.Get("UI", "ADS_ONLY_ONCE");
                break;
        }

        if (message.Length > 0)
            MessagePopup.SimpleMessage(message);
    }

    private void ProcessRewardCoin()
    {
        GameUI.ToggleLoadingScreen(true, "Loading");

        User.CheckTimeToRewardCoin(
            (fileTime, timeString) =>
            {
                GameUI.ToggleLoadingScreen(false, "");

                // An empty timeString means the gift is available. It is taken, shown if positive,
                // and the countdown is restarted from the new remaining time.
                if (string.IsNullOrEmpty(timeString))
                {
                    int rewardCoin = User.TakeGiftCoin(fileTime);

                    if (rewardCoin > 0)
                    {
                        GameUI.BonusCoinPopup.Show(String.Get("UI", "GIFT_COIN_MESSAGE"), rewardCoin);
                    }

                    // recalculate time to elapse next
                    {
                        DateTime time = DateTime.FromFileTimeUtc(User.RemainTimeToRewardCoin(fileTime));
                        ElapseTimeToNextReward(time);
                    }

                    Notification.Send(Notifications.ItemLooted, eItemType.RewardCoin, rewardCoin);
                }
                else
                {
                    // When the gift is not ready, the user is offered an ad, and accepting raises
                    // RewardAdsRequested.
                    GameUI.GameOverUI.DisableRewardCoinButton(timeString);

                    MessagePopup.YesOrNo(String.Get("UI", "MORE_TIME_TO_NEXT_GIFT"),
                        () => { Notification.Send(Notifications.RewardAdsRequested); });
                }
            }
            , () =>
            {
                GameUI.ToggleLoadingScreen(false, "");
                MessagePopup.SimpleMessage(String.Get("UI", "NEWORK_STATE_BAD"), null);
            });
    }

    private void ElapseTimeToNextReward(DateTime remainTime)
    {
        DateTime timeToElapse = remainTime;
        // The time of day of the DateTime is read as the remaining duration: 01:02:03 gives 3 + 2
        // * 60 + 1 * 3600 = 3723 seconds.
        float remainSeconds = remainTime.Second + (remainTime.Minute * 60) + (remainTime.Hour * 3600);

        GameUI.GameOverUI.DisableRewardCoinButton(timeToElapse.ToString("HH : mm : ss"));

        // Every 1, for remainSeconds, the shown time is lowered by one second and written to the
        // disabled button.
        DelegationWorker.CreateJobOnPeriod(1, remainSeconds, () =>
        {
            timeToElapse = timeToElapse.AddSeconds(-1);
            GameUI.GameOverUI.DisableRewardCoinButton(timeToElapse.ToString("HH : mm : ss"));
        });
    }
}
