/*
 * Controls the player character: Start registers the state machine's states and subscribes to
 * input, death, stone and skill notifications, and FixedUpdate advances the machine and keeps the
 * player inside the horizontal limits. Input notifications become state changes (ready, jump,
 * move, drop) unless LockInput is set or the player is dying, escaping or resurrecting. A skill is
 * charged by one condition chosen from CharacterInfo; after enough hits of that condition it
 * either stays armed in ActivatedSkill until UsedSkill clears it, or fires an effect notification
 * at once. Damage notifications check the armed skill to escape, otherwise turn into kill
 * notifications, which then end the game or request a resurrection. Sound handlers pick clips from
 * notifications and the player's distance to their source.
 */
using CalmeRel;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Player : Character
{
    // A state other objects compare with StateCode; no eStateId has its value
    public enum eState
    {
        Boosting = -1,
    }

    /// <summary>
    /// Upward speed handed to the Jump state; Jump scales it by powerRatio, so a ratio of 0.5 gives
    /// 5.
    /// </summary>
    public float JumpSpeed = 10.0f;
    public Vector2 MoveSpeed = new Vector2(10.0f, 10.0f);

    /// <summary>
    /// FixedUpdate clamps x to the range from -AllowedPositionX to AllowedPositionX, so with 3.35
    /// the player stays within 3.35 units of the centre.
    /// </summary>
    [Header("좌우측 최대 허용 위치")]
    public float AllowedPositionX = 3.35f;

    /// <summary>
    /// Added to a floor's y when a landing is reported, giving the height the player should rest at
    /// above that floor.
    /// </summary>
    [Header("바닥 사이 유지 간격")]
    public float IntervalFromFloor = 0.346f;

    [Space(20)]
    public Rigidbody2D RigidBody;
    public BoxCollider2D BoxCollider;
    public Material MaterialOnPoison;
    public Animator JumpEffectAnimator;
    public Animator MoveEffectAnimator;

    /// <summary>
    /// Each state is registered in Start; StateCode and every IsDead-style check read this
    /// machine's current state id.
    /// </summary>
    private FSMSystem<Player> _fsm = new FSMSystem<Player>();
    /// <summary>
    /// Every subscription made through AddObserver is kept here so OnDestroy can cancel them all.
    /// </summary>
    private List<NotiCenter.Canceller> _notiCancellerList = new List<NotiCenter.Canceller>();
    /// <summary>
    /// Picked once in ReadyToSkill; it decides which notification feeds ActivateSkill.
    /// </summary>
    private eSkillCondition _skillCondition;
    private int _bestFloorOnThisGame;
    /// <summary>
    /// Counts condition hits toward SkillCheckValue; reset when a skill fires and in UsedSkill.
    /// </summary>
    private int _conditionCountToSkillActivate;

    /// <summary>
    /// Starts true so the first landing after the landing sound is subscribed plays nothing.
    /// </summary>
    private bool _muteLandSound = true;
    /// <summary>
    /// Set while the toxic monster sound is playing and cleared after one second, so that sound
    /// can't overlap itself.
    /// </summary>
    private bool _playingToxicMonSound = false;

    /// <summary>
    /// While true, OnInput ignores all input and IsEnableJump returns false; set by the stone
    /// bounce and air balloon sequences.
    /// </summary>
    public bool LockInput { get; private set; } = false;

    /// <summary>
    /// True only within a game scene when the player is less than half a unit above the first
    /// floor's y; with Floor1F at 0, y 0.4 counts and y 0.6 doesn't.
    /// </summary>
    public bool IsOn1F
    {
        get
        {
            var gameDirector = SceneDirector.Instance as GameSceneDirector;
            if (null == gameDirector)
            {
                return false;
            }

            if (transform.position.y < gameDirector.Floor1F_PositionY + 0.5f)
            {
                return true;
            }

            return false;
        }
    }

    public int StateCode { get { return _fsm.CurrentStateID; } }

    public eSkillEffect ActivatedSkill { get; private set; }
    public eSkillEffect SkillToActivate { get; private set; }
    public eSkillShow SkillShow { get; private set; }
    public float SkillValue1 { get; private set; }
    public float SkillValue2 { get; private set; }

    public GameInfoRecord CharacterInfo { get; private set; }

    public eCharacterType CharacterType { get; private set; }
    public string CharacterName { get { return SceneDirector.String.Get("Character", CharacterInfo.GetFieldData<string>("CharacterName")); } }

    /// <summary>
    /// Zombie keeps the current look, while any other type swaps the look first. This must run
    /// before Start, because ReadyToSkill and the sound handlers read CharacterInfo. An unknown
    /// type logs an error but still sets CharacterType.
    /// </summary>
    public void SetCharacter(eCharacterType type)
    {
        if (eCharacterType.Zombie != type)
        {
            ChangeCharacterLook(type);
        }

        CharacterInfo = GameData.CharacterInfo(type);
        if (null == CharacterInfo)
        {
            Debug.LogError("[Player::SetCharacter]Unknown Character Type - " + type);
        }
        CharacterType = type;
    }

    public void ChangeState(int stateCode, float value = 0.0f)
    {
        _fsm.ChangeState(stateCode, value);
    }

    public void ToggleStateLog()
    {
        _fsm.ShowDebugLog = !_fsm.ShowDebugLog;
    }

    /// <summary>
    /// Jumping is allowed only when alive, standing Idle or in Jumpready, and input isn't locked.
    /// </summary>
    public bool IsEnableJump()
    {
        if (IsDead())
        {
            return false;
        }

        if (StateCode == eStateId.Idle ||
            StateCode == eStateId.Jumpready)
        {
            if (!LockInput)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Both killed states and the resurrection state all count as dead for input, skills and
    /// sounds.
    /// </summary>
    public bool IsDead()
    {
        if (StateCode == eStateId.KilledByEnemy ||
            StateCode == eStateId.KilledByPoison ||
            StateCode == eStateId.Resurrection)
        {
            return true;
        }

        return false;
    }

    public bool IsEnablePhysics()
    {
        if (null == RigidBody || null == BoxCollider)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Destroys both physics components and nulls the fields so IsEnablePhysics then returns false.
    /// </summary>
    public void DetachPhysics()
    {
        Destroy(RigidBody);
        RigidBody = null;

        Destroy(BoxCollider);
        BoxCollider = null;
    }

    public void Jump(float powerRatio = 1.0f)
    {
        _fsm.ChangeState(eStateId.Jump, JumpSpeed * powerRatio, 0.0f);
    }

    /// <summary>
    /// Stops the player in place with gravity off and input locked, then sends GetOnAirballoon one
    /// second later; nothing here unlocks input again.
    /// </summary>
    public void GetOnAirballoon()
    {
        ChangeState(eStateId.Idle);
        RigidBody.gravityScale = 0.0f;
        RigidBody.velocity = Vector3.zero;
        LockInput = true;
        DelegationWorker.CreateReservedJob(1.0f, () =>
        {
            SceneDirector.Notification.Send(Notifications.GetOnAirballoon);
        });
    }

    /// <summary>
    /// Cancels every subscription made through AddObserver so no handler runs on a destroyed
    /// player.
    /// </summary>
    void OnDestroy()
    {
        _notiCancellerList.ForEach(canceller => { canceller(); });
    }

    protected override void Start()
    {
        _fsm.AddState(eStateId.Idle, new PlayerIdleState());
        _fsm.AddState(eStateId.Jumpready, new PlayerReadyToJumpState());
        _fsm.AddState(eStateId.Jump, new PlayerJumpState());
        _fsm.AddState(eStateId.MoveState, new PlayerMoveState());
        _fsm.AddState(eStateId.Falling, new PlayerFallingState());
        _fsm.AddState(eStateId.JumpToDown, new PlayerJumpToDownState());
        _fsm.AddState(eStateId.EscapeDanger, new PlayerEscapeDangerState());
        _fsm.AddState(eStateId.KilledByPoison, new PlayerKilledByPoison());
        _fsm.AddState(eStateId.KilledByEnemy, new PlayerKilledByEnemy());
        _fsm.AddState(eStateId.Resurrection, new PlayerResurrectionState());

        // All states have to be added before Initialize enters Idle.
        _fsm.Initialize(this, eStateId.Idle);

        // Touches and swipes all go to OnInput, which tells them apart by notification id.
        AddObserver(Notifications.ScreenTouchDown, OnInput);
        AddObserver(Notifications.LeftSwipe, OnInput);
        AddObserver(Notifications.RightSwipe, OnInput);
        AddObserver(Notifications.ScreenTouchUp, OnInput);
        AddObserver(Notifications.DownSwipe, OnInput);
        // Both kill notifications are also observed by OnDead and OnPlayerSound, so one kill
        // drives the state change, the game-over or resurrection path, and the death sound.
        AddObserver(Notifications.PlayerKilledBySideAttacker, OnGameOver);
        AddObserver(Notifications.PlayerKilledByPoison, OnGameOver);
        AddObserver(Notifications.StoneStrikedByJump, OnStrikedStone);

        ReadyToSkill();
        ReadyToPlaySound();

        // Announces the player object once its states and observers are set up.
        SceneDirector.Notification.Send(Notifications.ReadyToPlayer, gameObject);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // A floor contact sends the resting height (floor y plus IntervalFromFloor) for other
        // objects to use.
        if ("Floor" == LayerMask.LayerToName(collision.gameObject.layer))
        {
            var position_y = collision.gameObject.transform.position.y + IntervalFromFloor;
            SceneDirector.Notification.Send(Notifications.PlayerLandedOnFloor, position_y);

            Vector3 currentPos = transform.position;
            if (eStateId.Falling == StateCode)
            {
                // Landing dust appears only when falling and no Enemy-layer collider lies within
                // one unit above the player.
                var hit = Physics2D.Raycast(currentPos, Vector2.up, 1.0f, 1 << LayerMask.NameToLayer("Enemy"));
                if (null == hit.collider)
                {
                    Vector3 dustPos = currentPos;
                    dustPos.y -= 0.25f;
                    SceneDirector.Instance.ShowDustOnLanding(dustPos);
                }
            }
        }
        else if ("Stone" == collision.gameObject.tag)
        {
            // Touching a stone while above its centre counts as a side-attacker kill; the
            // notification carries no parameters, so OnGameOver doesn't flip the look.
            if (transform.position.y > collision.gameObject.transform.position.y)
            {
                SceneDirector.Notification.Send(Notifications.PlayerKilledBySideAttacker);
            }
        }
    }

    protected override void FixedUpdate()
    {
        _fsm.Update();

        // The x clamp is skipped in KilledByEnemy, letting the death state move the player past
        // the limits.
        if (eStateId.KilledByEnemy != StateCode)
        {
            if (gameObject.transform.position.x > AllowedPositionX)
            {
                gameObject.SetPositionX(AllowedPositionX);
            }
            else if (gameObject.transform.position.x < -AllowedPositionX)
            {
                gameObject.SetPositionX(-AllowedPositionX);
            }
        }

        // An Idle player dropping faster than 6 units per second is switched to Falling, e.g.
        // after walking off a moving floor.
        if (null != RigidBody &&
            RigidBody.velocity.y < -6.0f &&
            eStateId.Idle == StateCode)
        {
            ChangeState(eStateId.Falling);
        }
    }

    private void OnGameOver(int notiID, object[] parameters)
    {
        switch (notiID)
        {
            case Notifications.PlayerKilledBySideAttacker:
                // When the killing enemy is given, the look flips toward it; equal x leaves the
                // facing as it is.
                if (false == parameters.IsNullOrEmpty())
                {
                    var enemy = parameters[0] as GameObject;
                    if (enemy.transform.position.x > transform.position.x)
                    {
                        FlipX(true);
                    }
                    else if (enemy.transform.position.x < transform.position.x)
                    {
                        FlipX(false);
                    }
                }
                ChangeState(eStateId.KilledByEnemy);
                break;

            case Notifications.PlayerKilledByPoison:
                ChangeState(eStateId.KilledByPoison);
                break;
        }
    }

    /// <summary>
    /// A failed stone strike bounces the player down: input locks and velocity stops at once, at
    /// 0.1 s the collider turns off, the player drops 0.75 units and starts Falling, and at 0.2 s
    /// input unlocks and the collider returns. Input unlocks at 0.2 s even if the player died in
    /// between; the other steps are skipped when dead.
    /// </summary>
    private void OnStrikedStone(int notiID, object[] parameters)
    {
        bool isAttackSuccessed = (bool)parameters[0];
        if (false == isAttackSuccessed)
        {
            LockInput = true;
            RigidBody.velocity = Vector2.zero;
            DelegationWorker.CreateReservedJob(0.1f, () =>
            {
                if (IsDead())
                {
                    return;
                }

                if (IsEnablePhysics())
                {
                    BoxCollider.enabled = false;
                }

                var position = transform.position;
                position.y -= 0.75f;
                gameObject.SetPositionY(position.y);
                ChangeState(eStateId.Falling);
            });
            DelegationWorker.CreateReservedJob(0.2f, () =>
            {
                LockInput = false;
                if (IsDead())
                {
                    return;
                }

                if (IsEnablePhysics())
                {
                    BoxCollider.enabled = true;
                }
            });
        }
    }

    private void OnInput(int notiID, object[] parameters)
    {
        if (true == LockInput)
        {
            return;
        }

        // Dying, escaping and resurrecting states ignore every input.
        if (_fsm.CurrentStateID == eStateId.KilledByEnemy ||
            _fsm.CurrentStateID == eStateId.KilledByPoison ||
            _fsm.CurrentStateID == eStateId.EscapeDanger ||
            _fsm.CurrentStateID == eStateId.Resurrection)
        {
            return;
        }

        switch (notiID)
        {
            case Notifications.ScreenTouchDown:
                // Touch down only arms a jump from Idle; the jump itself happens on touch up.
                if (StateCode == eStateId.Idle)
                {
                    _fsm.ChangeState(eStateId.Jumpready);
                }
                break;

            case Notifications.ScreenTouchUp:
                if (IsEnableJump())
                {
                    Jump(1.0f);
                }
                break;

            case Notifications.LeftSwipe:
                if (IsEnableJump())
                {
                    // Left swipe moves with negative x speed and positive y speed, so with
                    // MoveSpeed (10, 10) the state receives -10 and 10.
                    _fsm.ChangeState(eStateId.MoveState, -MoveSpeed.x, MoveSpeed.y);
                }
                break;

            case Notifications.RightSwipe:
                if (IsEnableJump())
                {
                    _fsm.ChangeState(eStateId.MoveState, MoveSpeed.x, MoveSpeed.y);
                }
                break;

            case Notifications.DownSwipe:
                // A down swipe on the first floor just returns to Idle, since there is no floor
                // below; it isn't gated by IsEnableJump.
                if (true == IsOn1F)
                {
                    _fsm.ChangeState(eStateId.Idle);
                }
                else
                {
                    _fsm.ChangeState(eStateId.JumpToDown);
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Wraps NotiCenter.AddObserver so the returned canceller is kept for OnDestroy.
    /// </summary>
    private void AddObserver(int notiID, NotiCenter.NotiHandler handler)
    {
        _notiCancellerList.Add(SceneDirector.Notification.AddObserver(notiID, handler));
    }

    /// <summary>
    /// Keeps LinkedAnimator pointing at the new look's Animator whenever the base call returns a
    /// look object.
    /// </summary>
    public override GameObject ChangeCharacterLook(eCharacterType characterType)
    {
        GameObject lookObject = base.ChangeCharacterLook(characterType);
        if (null != lookObject)
        {
            LinkedAnimator = lookObject.GetComponent<Animator>();
        }

        return lookObject;
    }

    /// <summary>
    /// Spins the look around Y in two equal halves: facing right it turns to 360 then 180,
    /// otherwise to 180 then 360. For 0.25 s, each half takes 0.125 s and the second starts when
    /// the first completes.
    /// </summary>
    public void RotateToY(float seconds)
    {
        float firstLookAngle = 180.0f;
        float secondLookAngle = 360.0f;
        if (IsLookingToRight)
        {
            firstLookAngle = 360.0f;
            secondLookAngle = 180.0f;
        }

        float halfSeconds = seconds * 0.5f;
        LeanTween.rotateY(LookObjectRoot, firstLookAngle, halfSeconds).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
        {
            LeanTween.rotateY(LookObjectRoot, secondLookAngle, halfSeconds).setEase(LeanTweenType.easeInOutQuad);
        });
    }

    /// <summary>
    /// The 0.125-second ping-pong hop and horizontal squash are paired with a 0.25-second Y spin
    /// and a short white glow.
    /// </summary>
    public void ShowRollingDragonJump()
    {
        Glow(Colors.WhiteGlow, 0.2f);

        RotateToY(0.25f);

        // Up, Down
        LeanTween.moveLocal(LookObjectRoot, new Vector3(0.0f, 0.5f, 0.0f), 0.125f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong().setLoopCount(2);

        // Expand, Collaps
        LeanTween.scaleX(LookObjectRoot, 0.25f, 0.125f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong().setLoopCount(2);
    }

    /// <summary>
    /// Shows the hitter's bat and tweens its glow strength from elapsed time times 10; over the
    /// 0.05-second job that reaches about 0.5, and the bat is hidden again 0.05 s after the swing
    /// starts.
    /// </summary>
    public void SwingTheBat()
    {
        GameObject batObject = GetBatObjectOfHitter();
        batObject.SetActive(true);

        RotateToY(0.25f);

        Glow(Colors.WhiteGlow, 0.2f);

        float batGlowElapsedSecs = 0.0f;
        DelegationWorker.CreateJobOnUpdate(0.05f, () =>
        {
            batGlowElapsedSecs += Time.deltaTime;

            float strength = Mathf.Lerp(0.0f, 1.0f, batGlowElapsedSecs * 10.0f);
            batObject.GetComponent<SpriteRenderer>().material.SetFloat("_GlowStrength", strength);
        });

        DelegationWorker.CreateReservedJob(0.05f, () =>
        {
            batObject.SetActive(false);
        });
    }

    /// <summary>
    /// Swaps every sprite to the poison material and drives its dissolve value over two seconds.
    /// </summary>
    public void KilledByPosison()
    {
        ResetGlow();
        foreach (var sprite in _spriteRenderers)
        {
            sprite.sharedMaterial = MaterialOnPoison;
        }

        float maxSeconds = 2.0f;
        float elapsedSeconds = 0.0f;
        DelegationWorker.CreateJobOnUpdate(2.0f, () =>
        {
            elapsedSeconds += Time.deltaTime;

            // seconds simplifies to elapsedSeconds, so amount runs from -0.1 at the start to 1.66
            // at two seconds.
            var seconds = maxSeconds - (maxSeconds - elapsedSeconds);
            float amount = -0.1f + (0.88f * seconds);
            MaterialOnPoison.SetFloat("_DissolveAmount", amount);
        });
    }

    /// <summary>
    /// Only clears a pending Resurrection skill; any other pending skill is left as it is.
    /// </summary>
    public void DisableRessurction()
    {
        if (eSkillEffect.Resurrection == SkillToActivate)
        {
            SkillToActivate = eSkillEffect.None;
        }
    }

    /// <summary>
    /// Reads the skill setup from CharacterInfo and subscribes the one notification that counts
    /// toward the skill. Both stone-hit conditions listen to stone strikes. OnCollisionToAllType
    /// also counts side-attacker hits in OnDamaged. Damage and death observers are added for every
    /// character.
    /// </summary>
    public void ReadyToSkill()
    {
        _skillCondition = CharacterInfo.GetEnumData<eSkillCondition>("SkillCheck");
        SkillToActivate = CharacterInfo.GetEnumData<eSkillEffect>("SkillEffect");
        SkillShow = CharacterInfo.GetEnumData<eSkillShow>("SkillShow");
        SkillValue1 = CharacterInfo.GetFieldData<float>("SkillValue1");
        SkillValue2 = CharacterInfo.GetFieldData<float>("SkillValue2");

        switch (_skillCondition)
        {
            case eSkillCondition.OnFloor:
                AddObserver(Notifications.ChangedFloor, OnFloor);
                break;

            case eSkillCondition.OnCoin:
                AddObserver(Notifications.ItemLooted, OnItemLooted);
                break;

            case eSkillCondition.OnHittedStone:
            case eSkillCondition.OnCollisionToAllType:
                AddObserver(Notifications.StoneStrikedByJump, OnHittedStone);
                break;
        }

        AddObserver(Notifications.DamagedByPoisonGas, OnDamaged);
        AddObserver(Notifications.DamagedBySideAttacker, OnDamaged);
        AddObserver(Notifications.PlayerKilledByPoison, OnDead);
        AddObserver(Notifications.PlayerKilledBySideAttacker, OnDead);
    }

    /// <summary>
    /// Clears the armed skill and the counter so ActivateSkill can charge again.
    /// </summary>
    public void UsedSkill()
    {
        ActivatedSkill = eSkillEffect.None;
        _conditionCountToSkillActivate = 0;
    }

    /// <summary>
    /// Only a new highest floor in this game counts, so revisiting a floor doesn't charge the
    /// skill.
    /// </summary>
    private void OnFloor(int notiID, object[] parameters)
    {
        var floor = (int)parameters[0];
        if (floor > _bestFloorOnThisGame)
        {
            _bestFloorOnThisGame = floor;
            ActivateSkill();
        }
    }

    private void OnItemLooted(int notiID, object[] parameters)
    {
        var type = (eItemType)parameters[0];
        if (eItemType.Coin == type)
        {
            // A looted coin counts toward the skill only after a 0.25-second delay.
            DelegationWorker.CreateReservedJob(0.25f, () =>
            {
                ActivateSkill();
            });
        }
    }

    private void OnHittedStone(int notiID, object[] parameters)
    {
        ActivateSkill();
    }

    /// <summary>
    /// OnDamaged is the only place damage becomes death. EscapeFromAllAttack, or the escape skill
    /// matching the damage type, switches to EscapeDanger, and otherwise the matching kill
    /// notification is sent with the damage's first parameter. An OnDamged skill is charged first,
    /// so a skill that becomes active here can save the player at once.
    /// </summary>
    private void OnDamaged(int notiID, object[] parameters)
    {
        if (IsDead())
        {
            return;
        }

        if (eSkillCondition.OnDamged == _skillCondition)
        {
            ActivateSkill();
        }

        if (ActivatedSkill == eSkillEffect.EscapeFromAllAttack)
        {
            ChangeState(eStateId.EscapeDanger);
        }
        else
        {
            switch (notiID)
            {
                case Notifications.DamagedBySideAttacker:
                    if (ActivatedSkill == eSkillEffect.EscapeFromSideAttacker)
                    {
                        ChangeState(eStateId.EscapeDanger);
                    }
                    else
                    {
                        SceneDirector.Notification.Send(Notifications.PlayerKilledBySideAttacker, parameters[0]);
                        if (eSkillCondition.OnCollisionToAllType == _skillCondition)
                        {
                            ActivateSkill();
                        }
                    }
                    break;

                case Notifications.DamagedByPoisonGas:
                    if (ActivatedSkill == eSkillEffect.EscapeFromPoisonGas)
                    {
                        ChangeState(eStateId.EscapeDanger);
                    }
                    else
                    {
                        SceneDirector.Notification.Send(Notifications.PlayerKilledByPoison, parameters[0]);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The resurrection check reads SkillToActivate, not ActivatedSkill, so a resurrection
    /// character is resurrected on death until DisableRessurction clears it.
    /// </summary>
    private void OnDead(int notiID, object[] parameters)
    {
        if (eSkillEffect.Resurrection == SkillToActivate)
        {
            Resurrect();
        }
        else
        {
            SceneDirector.Notification.Send(Notifications.GameOver);
        }
    }

    /// <summary>
    /// Counts one condition hit and does nothing while dead or while a skill is already armed. With
    /// SkillCheckValue 3, the third hit fires the skill and resets the count.
    /// </summary>
    private void ActivateSkill(GameObject skillTargetObject = null)
    {
        if (IsDead())
        {
            return;
        }

        if (eSkillEffect.None != ActivatedSkill)
        {
            return;
        }

        _conditionCountToSkillActivate ++;

        if (_conditionCountToSkillActivate < CharacterInfo.GetFieldData<float>("SkillCheckValue"))
        {
            return;
        }

        _conditionCountToSkillActivate = 0;

        // Escape and resurrection skills stay armed in ActivatedSkill, which blocks further
        // counting until UsedSkill. The remaining skills fire an effect at once and leave
        // ActivatedSkill at None.
        switch (SkillToActivate)
        {
            case eSkillEffect.EscapeFromSideAttacker:
            case eSkillEffect.EscapeFromPoisonGas:
            case eSkillEffect.EscapeFromAllAttack:
            case eSkillEffect.Resurrection:
                ActivatedSkill = SkillToActivate;
                Glow(Colors.YellowGlow, 0.0f);
                ScaleUpForMoment(0.6f, 0.2f);
                SoundManager.Instance.PlayEffectSound("Sounds/SFX/Skill/SkillActivated");
                break;

            case eSkillEffect.GetCoin:
                ProcessGetCoinSkill();
                break;

            case eSkillEffect.SlowMovingFloors:
                MakesMovingFloorsToSlow();
                break;

            case eSkillEffect.StopLevelObjects:
                MakesLevelObjectsToStop();
                break;

            case eSkillEffect.ProjectileToStone:
                ShootCowboyShot();
                break;
        }
    }

    private void ProcessGetCoinSkill()
    {
        float chance = SkillValue2;
        // SkillValue2 is the chance from 0 to 1 and SkillValue1 the coin count rounded down; with
        // 0.3 and 2.7, roughly three tries in ten grant 2 coins.
        if (UnityEngine.Random.Range(0.0f, 1.0f) <= chance)
        {
            Glow(Colors.YellowGlow, 0.35f);
            SceneDirector.Notification.Send(Notifications.AcquiredCoinBySkill, Mathf.FloorToInt(SkillValue1));
        }
    }

    private void MakesMovingFloorsToSlow()
    {
        Glow(Colors.YellowGlow, 0.35f);
        SceneDirector.Notification.Send(Notifications.SlowMovingFloorsBySkill, this, SkillValue1);
    }

    private void MakesLevelObjectsToStop()
    {
        Glow(Colors.YellowGlow, 0.35f);
        SceneDirector.Notification.Send(Notifications.StopLevelObjectsBySkill, this);
    }

    /// <summary>
    /// Only asks for a resurrection at the current height, leaving the rest to whatever observes
    /// the request.
    /// </summary>
    private void Resurrect()
    {
        float currentPositionY = transform.position.y;
        SceneDirector.Notification.Send(Notifications.RequedtedResurrection, currentPositionY);
    }

    private void ShootCowboyShot()
    {
        Glow(Colors.YellowGlow, 0.35f);
        SceneDirector.Notification.Send(Notifications.CowboyShotBySkill, SkillValue1, SkillValue2);
    }

    /// <summary>
    /// Subscribes every sound handler and preloads the death clips; the landing sound is subscribed
    /// later, in OnGameStartBGM.
    /// </summary>
    private void ReadyToPlaySound()
    {
        AddObserver(Notifications.GameStart, OnGameStartBGM);
        AddObserver(Notifications.TutorialStart, OnGameStartBGM);

        AddObserver(Notifications.PlayerMove, OnPlayerSound);
        AddObserver(Notifications.PlayerJump, OnPlayerSound);
        AddObserver(Notifications.PlayerJumpToDown, OnPlayerSound);
        AddObserver(Notifications.PlayerKilledBySideAttacker, OnPlayerSound);
        AddObserver(Notifications.PlayerKilledByPoison, OnPlayerSound);
        AddObserver(Notifications.SlowMovingFloorsBySkill, OnPlayerSound);
        AddObserver(Notifications.StopLevelObjectsBySkill, OnPlayerSound);

        AddObserver(Notifications.CoinPocketJumped, OnCoinPocketSound);
        AddObserver(Notifications.CoinPocketLanded, OnCoinPocketSound);

        AddObserver(Notifications.ItemLooted, OnItemLootSound);
        AddObserver(Notifications.AcquiredCoinBySkill, OnItemLootSound);

        AddObserver(Notifications.StoneStrikedByJump, OnStoneSound);
        AddObserver(Notifications.PoisonGasActivated, OnPoisonGasSound);
        AddObserver(Notifications.SideAttackerShooted, OnSideAttackerSignalSound);
        AddObserver(Notifications.ToxicMonJumpToDown, OnToxicMonJumpToDownSound);

        AddObserver(Notifications.ArrivedStageEnd, OnEndingBGM);

        SoundManager.Instance.LoadEffectSound("Sounds/SFX/Character/BlackGirl_Dead");
        SoundManager.Instance.LoadEffectSound("Sounds/SFX/Character/character01_killed");
        SoundManager.Instance.LoadEffectSound("Sounds/SFX/Character/Piero_Dead");
        SoundManager.Instance.LoadEffectSound("Sounds/SFX/Character/Pig_Dead");
        SoundManager.Instance.LoadEffectSound("Sounds/SFX/Character/WhiteGirl_Dead");
        SoundManager.Instance.LoadEffectSound("Sounds/SFX/Character/zombie_dead");
    }

    private void OnGameStartBGM(int notiID, object[] parameters)
    {
        SoundManager.Instance.PlayBGMWithFadeIn(CharacterInfo.GetResourcePath("BGM"), true);

        // Landing sounds start only once the game or tutorial has started, and the first landing
        // after that is muted by _muteLandSound.
        AddObserver(Notifications.PlayerLandedOnFloor, OnPlayerSound);
    }

    private void OnEndingBGM(int notiID, object[] parameters)
    {
        SoundManager.Instance.PlayBGMWithFadeIn("Sounds/BGM/Ending", true);
    }

    private void OnPlayerSound(int notiID, object[] parameters)
    {
        string soundResourcePath = string.Empty;

        switch (notiID)
        {
            case Notifications.PlayerMove:
                {
                    soundResourcePath = CharacterInfo.GetResourcePath("MoveSound");
                }
                break;

            case Notifications.PlayerJump:
            case Notifications.PlayerJumpToDown:
                {
                    soundResourcePath = CharacterInfo.GetResourcePath("JumpSound");
                }
                break;

            case Notifications.PlayerLandedOnFloor:
                {
                    // The first landing only clears the mute flag; later landings play the land
                    // clip.
                    if (true == _muteLandSound)
                    {
                        _muteLandSound = false;
                    }
                    else
                    {
                        soundResourcePath = "Sounds/SFX/Character/character01_land";
                    }
                }
                break;

            case Notifications.PlayerKilledBySideAttacker:
            case Notifications.PlayerKilledByPoison:
                {
                    soundResourcePath = CharacterInfo.GetResourcePath("DeadSound");
                }
                break;

            case Notifications.StoneStrikedByJump:
                break;

            case Notifications.SlowMovingFloorsBySkill:
            case Notifications.StopLevelObjectsBySkill:
                {
                    soundResourcePath = "Sounds/SFX/Skill/SkillActivated";
                }
                break;
        }

        // Notifications that leave the path empty, such as stone strikes, play nothing here.
        if (false == soundResourcePath.IsNullOrEmpty())
        {
            SoundManager.Instance.PlayEffectSound(soundResourcePath);
        }
    }

    private void OnCoinPocketSound(int notiID, object[] parameters)
    {
        if (IsDead())
        {
            return;
        }

        string soundResourcePath = string.Empty;

        switch (notiID)
        {
            case Notifications.CoinPocketJumped:
                {
                    soundResourcePath = "Sounds/SFX/LevelObjects/CoinPocket_Jump";
                }
                break;

            case Notifications.CoinPocketLanded:
                {
                    soundResourcePath = "Sounds/SFX/Character/character01_land";
                }
                break;
        }

        if (false == soundResourcePath.IsNullOrEmpty())
        {
            var pocketObject = parameters[0] as GameObject;
            // Coin pocket sounds play only when the pocket is within 10 units vertically of the
            // player.
            if (10.0f > Mathf.Abs(transform.position.y - pocketObject.transform.position.y))
            {
                SoundManager.Instance.PlayEffectSound(soundResourcePath);
            }
        }
    }

    private void OnItemLootSound(int notiID, object[] parameters)
    {
        var lootItemType = (eItemType)parameters[0];
        switch (lootItemType)
        {
            // Plain coins play nothing here.
            case eItemType.Coin:
                break;

            case eItemType.RewardCoin:
                SoundManager.Instance.PlayEffectSound("Sounds/SFX/multi_coin_get1");
                break;

            case eItemType.AdsCoin:
                SoundManager.Instance.PlayEffectSound("Sounds/SFX/coin_pocketed");
                break;
        }
    }

    private void OnStoneSound(int notiID, object[] parameters)
    {
        bool isAttackSuccessed = (bool)parameters[0];
        if (isAttackSuccessed)
        {
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/LevelObjects/StoneDestroy");
        }
        else
        {
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/LevelObjects/StoneHit");
        }
    }

    private void OnPoisonGasSound(int notiID, object[] parameters)
    {
        if (IsDead())
        {
            return;
        }

        var postion = (Vector3)parameters[0];
        // Poison gas is heard within 4 units vertically, side-attacker beeps within 6.
        if (4.0f >= Mathf.Abs(postion.y - transform.position.y))
        {
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/LevelObjects/Poison_Shoot");
        }
    }

    private void OnSideAttackerSignalSound(int notiID, object[] parameters)
    {
        if (IsDead())
        {
            return;
        }

        var postion = (Vector3)parameters[0];
        if (6.0f >= Mathf.Abs(postion.y - transform.position.y))
        {
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/LevelObjects/MissileBeep");
        }
    }

    private void OnToxicMonJumpToDownSound(int notiID, object[] parameters)
    {
        if (_playingToxicMonSound)
        {
            return;
        }

        if (IsDead())
        {
            return;
        }

        var postion = (Vector3)parameters[0];
        // The toxic monster is heard only when it is above the player by less than 8 units, and
        // never in the ReadyToGame state.
        if ((8.0f > (postion.y - transform.position.y)) &&
            (transform.position.y < postion.y))
        {
            if (GameSceneDirector.eGameState.ReadyToGame == GameSceneDirector.GameState)
            {
                return;
            }

            _playingToxicMonSound = true;
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/LevelObjects/dirty_mob");
            DelegationWorker.CreateReservedJob(1.0f, () =>
            {
                _playingToxicMonSound = false;
            });
        }
    }
}
