// Player state ids. PlayerStateCode and ePlayerState are other names of the same values.

public static class eStateId
{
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

public static class PlayerStateCode
{
    public const int Idle = eStateId.Idle;
    public const int ReadyToJump = eStateId.Jumpready;
    public const int Jump = eStateId.Jump;
    public const int Move = eStateId.MoveState;
    public const int Falling = eStateId.Falling;
    public const int JumpToDown = eStateId.JumpToDown;
    public const int EscapeDanger = eStateId.EscapeDanger;
    public const int KilledByPosion = eStateId.KilledByPoison;
    public const int KilledByEnemy = eStateId.KilledByEnemy;
    public const int WaitingForResurrection = eStateId.Resurrection;
}

public static class ePlayerState
{
    public const int AfterFlashed = eStateId.Resurrection;
}
