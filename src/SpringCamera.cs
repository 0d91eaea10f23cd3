/*
 * Keeps a target at a chosen viewport height while the camera moves only in y and z, with x held
 * at 0. The viewport height is a base value plus a jump offset that decays over time and a crouch
 * offset that grows while a CameraDown flag is set, capped at CameraLimitY. The component stays
 * disabled until ReadyToPlayer supplies the target, and game notifications turn it off and on.
 */
using UnityEngine;
using CalmeRel;

public class SpringCamera : MonoBehaviour
{
    [Header("카메라 기본 높이 값")]
    public float DefalutCameraY = 0.25f;
    
    [Header("카메라가 플레이어를 따라가는 속도")]
    public float CameraMoveDownSpeed = 0.1f;

    [Header("플레이어 점프시 플레이어를 위로 올려 보내는 증가값")]
    public float PlayerJumpOffsetY = 0.2f;

    [Header("플레이어를 화면에서 올릴 수 있는 최대값")]
    public float CameraLimitY = 0.55f;
    
    [Header("가만히 있는 플레이어를 쫒아가는 속도")]
    public float Damp = 0.1f;

    [Header("플레이어가 앉아 있을 때 카메라가 하강하는 강도")]
    public float HeightOnCrouch = 1.0f;

    [Header("카메라가 하강할 수 있는 최대 너비")]
    public float MaxHeightOnCameraDown = 2f;


    Camera                  _camera;
    float                   _cameraY;
    float                   _cameraYOffsetY;
    bool                    _needsToCameraDown;
    float                   _cameraYOnCrouch;
    Transform               _target;
    Vector3                 destination;
    Vector3                 _velocity = Vector3.zero;
    Vector3                 _positionWithoutX = Vector3.zero;
    float                   _cameraYOffsetYLimit;
    void Awake()
    {
        // Offset room above the base height, 0.55 - 0.25 = 0.3 with the defaults.
        _cameraYOffsetYLimit = this.CameraLimitY - this.DefalutCameraY;

        _cameraY = this.DefalutCameraY;
        _camera = GetComponent<Camera>();
        // Update reads _target, so the component stays off until OnReadyToPlayer sets one.
        enabled = false;

        SceneDirector.Notification.AddObserver(Notifications.GameOver,          OnNotification); 
        SceneDirector.Notification.AddObserver(Notifications.Restart,           OnNotification); 
        SceneDirector.Notification.AddObserver(Notifications.Resume,            OnNotification);
        SceneDirector.Notification.AddObserver(Notifications.PauseEnd,          OnNotification);
        SceneDirector.Notification.AddObserver(Notifications.ChangedBestRecord, OnNotification);
        SceneDirector.Notification.AddObserver(Notifications.CloseLevel,        OnNotification);

        SceneDirector.Notification.AddObserver(Notifications.ReadyToPlayer,    OnReadyToPlayer);
        SceneDirector.Notification.AddObserver(Notifications.PlayerJump,    OnPlayerJump);
        SceneDirector.Notification.AddObserver(Notifications.CameraDown,    OnCameraDown);
    }

    void OnNotification(int notiID, params object[] parameters)
    {
        switch (notiID)
        {
            case Notifications.Restart:
            case Notifications.ChangedBestRecord:
            case Notifications.CloseLevel:
            case Notifications.GameOver:
                this.enabled = false;
                break;

            case Notifications.Resume:
            case Notifications.ResumeTimeOver:
            case Notifications.PauseEnd:
                this.enabled = true;
                break;
        }
    }
    //플레이어가 점프시 높게 보는 화면
    void OnPlayerJump(int notiID, params object[] parameters)
    {
        var playerYPos = (float)parameters[0];
        if(playerYPos < 0)
        {
            return;
        }
        _cameraYOnCrouch = 0;
        // Adds PlayerJumpOffsetY * fixedDeltaTime (0.2 * 0.02 = 0.004 with a 0.02 fixed step)
        // through a DelegationWorker job, and that job schedules a second one that takes the same
        // amount back.
        DelegationWorker.CreateJobOnUpdate(0.125f, () => 
        {
            this._cameraYOffsetY += this.PlayerJumpOffsetY * Time.fixedDeltaTime;
            DelegationWorker.CreateJobOnUpdate(0.125f, () => 
            {
                this._cameraYOffsetY -= this.PlayerJumpOffsetY * Time.fixedDeltaTime;
            });
        });
    }

    void OnCameraDown(int notiID, params object[] parameters)
    {
       this._needsToCameraDown = (bool)parameters[0];
    }

    void OnReadyToPlayer(int notiID, params object[] parameters)
    {
        if(parameters.IsNullOrEmpty() == true)
        {
            return;
        }
        GameObject target = parameters[0] as GameObject;
        _target = target.transform;
        this.enabled = true;
    }

    void UpdateOnCameraDown()
    {
        if(_needsToCameraDown)
        {
            // The crouch offset moves HeightOnCrouch per second between 0 and
            // MaxHeightOnCameraDown; with the defaults it takes 2 seconds to reach 2.
            this._cameraYOnCrouch += HeightOnCrouch * Time.deltaTime;
            if(_cameraYOnCrouch > MaxHeightOnCameraDown)
            {
                this._cameraYOnCrouch = MaxHeightOnCameraDown;
            }
        } 
        else
        {
            this._cameraYOnCrouch -= HeightOnCrouch * Time.deltaTime;
            if(_cameraYOnCrouch < 0)
            {
                this._cameraYOnCrouch = 0;
            }
        }
    }
    protected void Update()
    {        
        UpdateOnCameraDown();

        _cameraY = DefalutCameraY + _cameraYOffsetY + _cameraYOnCrouch; 
        // Example: base 0.25, jump offset 0.25 and crouch 0.2 give 0.7, which is clamped to 0.55,
        // and the jump offset is reset to 0.3 - 0.2 = 0.1 so the sum stays at the limit.
        if(_cameraY >= this.CameraLimitY)
        {
            _cameraY = this.CameraLimitY;
            _cameraYOffsetY = _cameraYOffsetYLimit - _cameraYOnCrouch;
        }         
        // Gap between the target and the viewport point (0, _cameraY) two units ahead; adding it
        // to the camera position places the target at that height.
        Vector3 diff = _target.position - _camera.ViewportToWorldPoint(new Vector3(0, _cameraY, 2.0f));
        Vector3 dest = this.transform.position + diff;
        // _positionWithoutX never has x set, so SmoothDamp starts from x = 0 and the destination x
        // is forced to 0 as well.
        _positionWithoutX.y = this.transform.position.y;
        _positionWithoutX.z = this.transform.position.z;
        dest.x = 0;
        transform.position = Vector3.SmoothDamp( _positionWithoutX, dest, ref _velocity, Damp);      
        // The jump offset decays at CameraMoveDownSpeed per second and is floored at 0.
        _cameraYOffsetY -= Time.deltaTime * CameraMoveDownSpeed;  
        if(_cameraYOffsetY < 0)
        {
            _cameraYOffsetY = 0;
        }
    }
    
}
