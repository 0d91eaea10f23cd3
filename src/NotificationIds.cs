// Other names of the notification ids. Every value comes from Notifications,
// so senders and receivers meet whichever name they use.

public static class eNoti
{
    public const int PlayerHoldingTouch = Notifications.ScreenTouchDown;
    public const int PlayerReleaseInput = Notifications.ScreenTouchUp;
    public const int PlayerLeftInput = Notifications.LeftSwipe;
    public const int PlayerRightInput = Notifications.RightSwipe;
    public const int PlayerDownInput = Notifications.DownSwipe;
    public const int PlayerJump = Notifications.PlayerJump;
    public const int PlayerSideJump = Notifications.PlayerMove;
    public const int PlayerJumpToDown = Notifications.PlayerJumpToDown;
    public const int OnResurrected = Notifications.Resurrected;
    public const int PlayerLanding = Notifications.PlayerLandedOnFloor;
    public const int PlayerReadyToJump = Notifications.PlayerDown;
    public const int PlayerEndReadyToJump = Notifications.ReleasePlayerDown;
    public const int PlayerInputMode = Notifications.InputOnTutorial;
    public const int TutorialMessage = Notifications.NotifyingMessageOnHUD;
    public const int PlayerAcquireItem = Notifications.ItemLooted;
    public const int CameraUpDown = Notifications.CameraDown;

    // Nothing receives it (the poison death state sends it).
    public const int FadeOut = 16001;
}

public enum eNotiID
{
    PLAYER_JUMP = Notifications.PlayerJump,
    NEW_RECORD_BEST_FLOOR = Notifications.ChangedBestRecord,
    PLAYER_READY_TO_SHOW = Notifications.ReadyToPlayer,
    GAME_OVER = Notifications.GameOver,
    COIN_ACQUIRE = Notifications.NeedsToObjectPooling,
    TURNON_CAMERA_DOWN = Notifications.CameraDown,

    // Nothing sends these.
    RESTART = 16002,
    RESUME = 16003,
    RESUME_TIMEOVER = 16004,
    PAUSE_END = 16005,
    CLOSE_LEVEL = 16006,
}

public enum NotiType
{
    ChangedBestRecord = Notifications.ChangedBestRecord,
    ChangedFloor = Notifications.ChangedFloor,
    SystemGameReady = Notifications.StandByGame,
    SystemGameStart = Notifications.GameStart,
    SystemGameOver = Notifications.GameOver,
    SystemResetGameDataSuccess = Notifications.TutorialStart,
    BlinkScreenByClearMap = Notifications.StageClear,
    AcquireCoin = Notifications.AcquiredCoinBySkill,
    BlinkScreen = Notifications.StopLevelObjectsBySkill,
    AppoarBonusCoinPopup = Notifications.ItemLooted,
    MessageOnlyConfirm = Notifications.SimpleMessagePopup,
    MessageYesOrNo = Notifications.YesOrNoMessagePopup,
    ShowAdvertisement = Notifications.RewardAdsRequested,
    ChangeLanguage = Notifications.ChangeLanguage,
}

public enum eNotiMessages
{
    OnFloorForHUD = Notifications.ChangedFloor,
    LandedOthersFloor = Notifications.PlayerLandedOnFloor,
    PreparedAtGameStart = Notifications.StandByGame,
    StartPreparedGame = Notifications.GameStart,
    GameOver = Notifications.GameOver,
    StartTutorial = Notifications.TutorialStart,
    OnPlayerActionInTutorial = Notifications.InputOnTutorial,
    EndTutorial = Notifications.TutorialFinished,
    NotifyMessage = Notifications.NotifyingMessageOnHUD,
    StageClear = Notifications.StageClear,
    ArrivedStageEnd = Notifications.ArrivedStageEnd,
    HorizonMoved = Notifications.NeedsToObjectPooling,
    AcquiredCoinBySkill = Notifications.AcquiredCoinBySkill,
    ResurrectionStoneCollision = Notifications.RequedtedResurrection,
    CowboyCollision = Notifications.CowboyShotBySkill,
    Looting = Notifications.ItemLooted,
    RewardAdsRequested = Notifications.RewardAdsRequested,
}

public static class NotificationList
{
    public const int StartedRessurction = Notifications.Resurrected;
    public const int GameOver = Notifications.PlayerKilledByPoison;
    public const int GameStarted = Notifications.GameStart;
    public const int PlayerCreated = Notifications.ReadyToPlayer;
    public const int ExitedGame = Notifications.GameOver;
    public const int EndFakeGame = Notifications.TutorialFinished;
    public const int ObstacleExpired = Notifications.NeedsToObjectPooling;
    public const int PlayerJumped = Notifications.StoneStrikedByJump;
    public const int WarnToObstacle = Notifications.SideAttackerShooted;
    public const int HitSideAttacker = Notifications.DamagedBySideAttacker;
    public const int ObstacleCreated = Notifications.PoisonGasActivated;
    public const int CheckGameOver = Notifications.DamagedByPoisonGas;
    public const int ObstacleMovedDown = Notifications.ToxicMonJumpToDown;
    public const int PauseObstacle = Notifications.StopLevelObjectsBySkill;
}

public static class NotificationCode
{
    public static class Player
    {
        public const int StateJumpStarted = Notifications.PlayerJump;
        public const int StateMoveStarted = Notifications.PlayerMove;
        public const int StateJumpToDown = Notifications.PlayerJumpToDown;
        public const int KilledByEnemy = Notifications.PlayerKilledBySideAttacker;
        public const int KilledByPoison = Notifications.PlayerKilledByPoison;
        public const int LandedOnFloor = Notifications.PlayerLandedOnFloor;
        public const int StrikedStone = Notifications.StoneStrikedByJump;
    }

    public static class GameScene
    {
        public const int Started = Notifications.GameStart;
    }

    public static class GameController
    {
        public const int GameOver = Notifications.GameOver;
        public const int ShowEnding = Notifications.ArrivedStageEnd;
        public const int RemoveFloorBehind = Notifications.GetOnAirballoon;
        public const int StrikedStone = Notifications.StoneStrikedByJump;
    }

    public static class SkillChracter
    {
        public const int Tutorial = Notifications.TutorialStart;
    }

    public static class LevelObject
    {
        public const int NewFloorCreated = Notifications.ReadyToPlayer;
    }

    public static class Projectile
    {
        public const int Released = Notifications.NeedsToObjectPooling;
    }

    public static class SideAttacker
    {
        public const int ShootMissile = Notifications.DamagedBySideAttacker;
    }

    public static class PoisonGas
    {
        public const int SpreadPoison = Notifications.DamagedByPoisonGas;
    }

    public static class ToxicMon
    {
        public const int StateJumpToDown = Notifications.ToxicMonJumpToDown;
    }

    public static class Skill
    {
        public const int GetCoin = Notifications.AcquiredCoinBySkill;
        public const int SlowMovingFloors = Notifications.SlowMovingFloorsBySkill;
        public const int StopLevelObjects = Notifications.StopLevelObjectsBySkill;
        public const int ResurrectOnObjectPosition = Notifications.RequedtedResurrection;
        public const int ShotCowBoyBullet = Notifications.CowboyShotBySkill;
    }

    public static class ItemLooting
    {
        public const int LootItem = Notifications.ItemLooted;
    }

    public static class CoinPocket
    {
        public const int StateJumpStarted = Notifications.CoinPocketJumped;
        public const int LandedOnFloor = Notifications.CoinPocketLanded;
    }

    public static class SelectCharacter
    {
        public const int Selected = Notifications.PurchaseCharacter;
    }
}

public static class InputCode
{
    public const int TouchBegan = Notifications.ScreenTouchDown;
    public const int SwipeUp = Notifications.ScreenTouchUp;
    public const int SwipeLeft = Notifications.LeftSwipe;
    public const int SwipeRight = Notifications.RightSwipe;
    public const int SwipeDown = Notifications.DownSwipe;
}

public static class Notification
{
    public enum Event
    {
        BestRecordUpdated = Notifications.ChangedBestRecord,
    }
}

public static class eNotificationShortRange
{
    public enum Stone
    {
        // Only a case label: nothing sends it.
        Block = 16007,
    }
}
