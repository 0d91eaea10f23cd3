// Player state ids: the FSM state of each Player state class, and Player.StateCode.

public static class eStateId
{
    /// <summary>
    /// Commands maps a state code back to its name by these constants, so every value must be
    /// unique. With a duplicate, the first name found is printed.
    /// </summary>
    public const int Idle = 0;
    public const int Jumpready = 1;
    public const int Jump = 2;
    public const int MoveState = 3;
    public const int Falling = 4;
    public const int JumpToDown = 5;
    public const int EscapeDanger = 6;
    public const int KilledByPoison = 7;
    public const int KilledByEnemy = 8;
    public const int Resurrection = 9;
}
