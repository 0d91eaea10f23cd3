/// <summary>
/// Crouch before a jump. Enter sets animator StateId 1, broadcasts PlayerDown and caches the scene
/// director as GameSceneDirector. Execute returns to Idle once the touch is released, except during
/// the tutorial, where the state is kept. Exit broadcasts ReleasePlayerDown, sends CameraDown false
/// if the flag is set, and resets both fields.
/// </summary>
public class PlayerReadyToJumpState : FSMState<Player>
{
    private float _elapsedTime = 0f;
    private bool _cameraDown = false;
    private GameSceneDirector _gameScene;

    public PlayerReadyToJumpState() : base(eStateId.Jumpready) { }

    public override void Enter(Player owner)
    {
        owner.LinkedAnimator.SetInteger("StateId", 1);

        SceneDirector.Notification.Send(Notifications.PlayerDown);
    
        _gameScene = SceneDirector.Instance as GameSceneDirector;
    }

    public override void Execute(Player owner)
    {
        if(_gameScene.IsHoldingTouch == false && GameSceneDirector.GameState != GameSceneDirector.eGameState.Tutorial)
            owner.ChangeState(eStateId.Idle, 0);
    }

    public override void Exit(Player owner)
    {
        SceneDirector.Notification.Send(Notifications.ReleasePlayerDown);

        if(_cameraDown)
            SceneDirector.Notification.Send(Notifications.CameraDown, false);

        _elapsedTime = 0f;
        _cameraDown = false;
    }
}
