/// <summary>
/// Enumerations shared by the game: the tutorial steps, the game modes, the playable characters,
/// the kinds of skill effect, skill show and skill condition, the item kinds, the map themes, the
/// level object kinds and the director scenes. Unless a member has a value written out, its number
/// follows its place in the list, so inserting a member shifts every member after it.
/// </summary>
public enum eTutorialState
{
    Jump,
    Down,
    ReadyToSideMove,
    SideMove,
    DownJump,
    ToGameStart,
}

public enum eGameMode
{
    Origin,                 // climb to the 100th floor
    Infinite,
}

// The characters (their count is the number of characters).
public enum eCharacterType
{
    Edge,
    Black,
    BlackGirl,
    White,
    WhiteGirl,
    Hitter,
    Pierrot,
    Cowboy,
    Dracula,
    Indian,
    Knight,
    Mummy,
    Nacho,
    Ninja,
    Pig,
    Thai,
    Viking,
    Zombie,
}

public enum eSkillEffect
{
    None,
    EscapeFromSideAttacker,
    EscapeFromPoisonGas,
    EscapeFromAllAttack,
    Resurrection,
    GetCoin,
    SlowMovingFloors,
    StopLevelObjects,
    ProjectileToStone,
    RemoveStone,
}

public enum eSkillShow
{
    CrouchCharacter,
    UpperDragonJump,
    SwingTheBat,
}

public enum eSkillCondition
{
    OnFloor,
    OnCoin,
    OnHittedStone,
    OnCollisionToAllType,
    OnDamged,
}

public enum eItemType
{
    Coin,
    CoinPocket,
    RewardCoin,
    AdsCoin,
}

public enum eMapTheme
{
    Underground,
    Pyramid,
    Roof,
    Skeleton,
    Baseball,
    Castle,
    Desert,
    Snow,
}

// The level data stores these values.
public enum eLevelObjectType
{
    /// <summary>
    /// Unknown is 0, the default of an unset field; renumbering the other members would make stored
    /// level data read as different objects.
    /// </summary>
    Unknown = 0,
    Floor = 1,
    Stone = 2,
    SideAttacker = 3,
    PoisonGas = 4,
    ToxicMon = 5,
    SmallFloor = 6,
    MovingFloor_Zigzag = 7,
    MovingFloor_Oneway = 8,
    DoubleSmallFloor = 9,
}

public enum eDirectorType
{
    Intro,
    Game,
    CharacterSelection,
    Gacha,
    Test,
}
