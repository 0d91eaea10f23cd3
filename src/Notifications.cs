using UnityEngine;

public static class Notifications
{
    /// <summary>
    /// This is static readonly, not const, so it cannot be a switch case label. Zero lies outside
    /// every ID below.
    /// </summary>
    public static readonly int Unknown = 0;
    
    /// <summary>
    /// Each ID must stay distinct, or receivers could not tell two notifications apart. Blocks are
    /// grouped by thousands per sender area.
    /// </summary>
    public const int ScreenTouchDown = 100;
    public const int ScreenTouchUp = 101;

    // Sender: SystemManager, Receiver: Player
    public const int LeftSwipe = 102;
    public const int RightSwipe = 103;
    public const int DownSwipe = 104;

    // Sender: Player, Reciver: TimerGUIManager
    public const int PlayerJump = 1002;
    public const int PlayerMove = 1003;
    public const int PlayerJumpToDown = 1005;
    public const int PlayerKilledBySideAttacker = 1006;
    public const int PlayerKilledByPoison = 1007;
    public const int PlayerDown = 1100;
    public const int ReleasePlayerDown = 1101;
    /// <summary>
    /// Values inside a block need not be ascending: 1080 and 1090 follow 1100 and 1101 here.
    /// </summary>
    public const int ChangedBestRecord = 1080;
    public const int ChangedFloor = 1090;
    public const int Resurrected = 1091;
    public const int PlayerLandedOnFloor = 1099;

    // Sender: GameManager
    public const int StandByGame = 2000;
    public const int GameStart = 2001;
    public const int TestStart = 2002;
    public const int ReadyToPlayer = 2003;
    public const int SelectCharacter = 2004;
    public const int GameOver = 2005;
    public const int TutorialStart = 2006;
    public const int InputOnTutorial = 2007;
    public const int TutorialFinished = 2008;

    // Sender: GameManager
    public const int NotifyingMessageOnHUD = 2100;
    public const int GuideFinger = 2101;

    // Sender: LevelAssistant, StageEnd
    public const int StageClear = 2200;
    public const int ArrivedStageEnd = 2201;    
    public const int GetOnAirballoon = 2202;

    // Sender: LevelAssistant, LevelObject
    public const int NeedsToObjectPooling = 3001;
    // Sender: LevelObject, Receiver: Stone, Body (AP: ActionByPlayer)
    public const int StoneStrikedByJump = 4001;

    // Sender: SideAttacckerLaser, Reciver: LevelAssistant, LaserGun
    public const int FinishedSideAttackerActivity = 5001;
    public const int SideAttackerShooted = 5010;
    // Sender: SideAttackerLaser
    public const int DamagedBySideAttacker = 5020;

    // Sender: PoisonObject
    public const int PoisonGasActivated = 6001;
    // Sender: PoisonGas, Reciver: Player
    public const int DamagedByPoisonGas = 6002;

    // Sender: ToxicMon
    public const int ToxicMonJumpToDown = 8001;

    // ===================== Skill ====================
    // Sender: CoinMagnetSkillActivator
    public const int AcquiredCoinBySkill = 9000;

    // Sender: TimeSlowSkillActivator, Reciver: MovingFloor
    public const int SlowMovingFloorsBySkill = 9001;

    // Sender: TimeStopSkillActivator, Reciver: LevelObject
    public const int StopLevelObjectsBySkill = 9002;

    // Sender: ResurrectionSkillActivator, Reciver: Player
    public const int RequedtedResurrection = 9003;

    // Sender: CowboySkillActivator
    public const int CowboyShotBySkill = 9004;

    // ===================== Misc ====================
    // Sender: Treasure -> Collectable, Reciver: Collectable's inherited object
    public const int ItemLooted = 10000;

    // Sender: CoinPocket
    public const int CoinPocketJumped = 10001;

    // Sender: CoinPocket
    public const int CoinPocketLanded = 10002;

    // Sender: Player
    public const int AcquiredCoin = 10003;

    // ===================== MessageBox ====================
    public const int SimpleMessagePopup = 11000;
    public const int YesOrNoMessagePopup = 11001;

    // ===================== Camera ====================
    // Sender: NewPlayer, Receiver: MainCamera
    public const int CameraDown = 12000;

    /// <summary>
    /// These three have no sender or receiver listed; each sits alone in its own thousand.
    /// </summary>
    public const int RewardAdsRequested = 13000;
    public const int PurchaseCharacter = 14000;
    public const int ChangeLanguage = 15000;

    // Sender: PlayerKilledByPoison, no receiver
    public const int FadeOut = 16001;
    // No sender, Receiver: SpringCamera
    public const int Restart = 16002;
    public const int Resume = 16003;
    public const int ResumeTimeOver = 16004;
    public const int PauseEnd = 16005;
    public const int CloseLevel = 16006;
    // No sender, Receiver: PoisonRiver
    public const int StoneBlock = 16007;
}
