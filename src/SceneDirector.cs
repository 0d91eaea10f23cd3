/*
 * Base component for each scene's director. The most recently awakened instance becomes the static
 * Instance, through which other code reaches the notification center, the string table and the
 * game tables. It turns InputBroadcaster input into notifications, shows message popups requested
 * by notification, requests rewarded ads, plays pooled dust effects and runs a platform login with
 * one-shot callbacks. Subclasses extend the virtual Unity callbacks and OnInput. Notification and
 * String go through Instance, so they need some director's Awake to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using cakeslice;

using EasyMobile;


[RequireComponent(typeof(InputBroadcaster))]
public class SceneDirector : MonoBehaviour
{
	/// <summary>
	/// Start gives both cameras the same orthographic size, so the two views match in world units.
	/// </summary>
	public Camera LinkedMainCamera;
	public Camera LinkedUICamera;
	public MessagePopup Popup;

	InputBroadcaster _input;


	/// <summary>
	/// The width in world units shown across the screen; the height factor is derived from it and
	/// the screen's aspect ratio.
	/// </summary>
	private float _screenWidthFactor = 7.2f;
	private float _screenHeightFactor = 7.2f;

	// 옵저버 패턴
	private NotiCenter _notiCenter = new NotiCenter();

	// 게임 데이터를 관리한다. table의 리소스를 캐싱하여 관리한다.
	private static SceneDirector s_sceneDirector;

    // 게임 테이블 캐쉬
    private CalmeRel.GameInfoTableFactory _tableCaches = new CalmeRel.GameInfoTableFactory();

	// 보상을 받았는지
	private bool _rewardedByAds;

	// 이펙트 오브젝트 풀.
	CalmeRel.ObjectPool _effectPool;
	private readonly string _pathOfDustOnMove = "Prefabs/Effects/DustOnMove";
	private readonly string _pathOfDustOnJump = "Prefabs/Effects/DustOnJump";

	/// <summary>
	/// LoginToPlatform sets both, and whichever login handler runs clears both, so each request
	/// fires at most one of them.
	/// </summary>
	private Action _onPlatformLoginFinished;
	private Action _onPlatformLoginFailed;


	// -------------------------------------
	// properties.
	// -------------------------------------
	public static NotiCenter Notification
	{
		get { return Instance._notiCenter; }
	}

	public static SceneDirector Instance
	{
		get { return s_sceneDirector; }
	}
	

	public eDirectorType Type { get; protected set; }

	public CalmeRel.GameInfoTable GetTable(string tableName)
	{
		return _tableCaches.CreateGameInfoTable(tableName, true);
	}
	

	private StringTable _stringTable = new StringTable();
	public static StringTable String
	{
		get { return Instance._stringTable; }
	}

	/// <summary>
	/// True from BeginTouch until the next EndTouch or swipe, as set by ToggleHoldingTouchByInput.
	/// </summary>
	public bool IsHoldingTouch { get; private set; }


	// -------------------------------------
	// methods.
	// -------------------------------------
	public void StartGame()
	{
		SceneManager.LoadScene("Game");
	}

	public void BackToIntro()
	{
		SceneManager.LoadScene("Intro");
	}

    /// <summary>
    /// Lets code that is not a MonoBehaviour run a coroutine on this director.
    /// </summary>
    public void DriveCoroutine(IEnumerator coroutine)
    {
        StartCoroutine(coroutine);
    }

	public void BroadcastInputNotification(InputBroadcaster.eInputType inputType)
	{
		// Only touch and swipe inputs become notifications. Other types, such as Escape, send
		// nothing but still reach the toggle below.
		switch (inputType)
		{
			case InputBroadcaster.eInputType.BeginTouch:
				Notification.Send(Notifications.ScreenTouchDown);
				break;
			case InputBroadcaster.eInputType.EndTouch:
				Notification.Send(Notifications.ScreenTouchUp);
				break;
			case InputBroadcaster.eInputType.LeftSwipe:
				Notification.Send(Notifications.LeftSwipe);
				break;
			case InputBroadcaster.eInputType.RightSwipe:
				Notification.Send(Notifications.RightSwipe);
				break;
			case InputBroadcaster.eInputType.DownSwipe:
				Notification.Send(Notifications.DownSwipe);
				break;
		}

		ToggleHoldingTouchByInput(inputType);
	}

	protected void ToggleHoldingTouchByInput(InputBroadcaster.eInputType inputType)
	{
		switch (inputType)
		{
			case InputBroadcaster.eInputType.BeginTouch:	IsHoldingTouch = true; break;
			case InputBroadcaster.eInputType.EndTouch:
			case InputBroadcaster.eInputType.LeftSwipe:
			case InputBroadcaster.eInputType.RightSwipe:
			case InputBroadcaster.eInputType.DownSwipe:		IsHoldingTouch = false; break;
		}
	}


	// -------------------------------------
	// implementation - MonoBehaviour
	// -------------------------------------
	protected virtual void Awake()
	{
		/// 디렉터는 싱글턴으로 사용한다.
		s_sceneDirector = this;

		// The RequireComponent attribute ensures GetComponent finds an InputBroadcaster, and the
		// virtual OnInput receives every input.
		_input = GetComponent<InputBroadcaster>();
		_input.AddObserver(OnInput);

		// UI and Character strings load in every scene; subclasses can load more after base.Awake.
		_stringTable.SetDefaultLanguage();
		_stringTable.LoadStringTable("UI");
		_stringTable.LoadStringTable("Character");

		// Both popup kinds go to one handler, which switches on the notification ID.
		Notification.AddObserver(Notifications.SimpleMessagePopup, OnMessagePopup);
		Notification.AddObserver(Notifications.YesOrNoMessagePopup, OnMessagePopup);
	}

	protected virtual void Start()
	{
		// Keeps the screen awake and caps the frame rate at 30 before fitting both cameras to a
		// view 7.2 units wide.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = 30;
		InitializeScreenRatio(7.2f);
	}

	protected virtual void OnApplicationPause(bool pause) { }

	protected virtual void OnEnable()
	{
		LinkAdsCallbacks();
	}

	protected virtual void OnDisable()
	{
		UnlinkAdsCallbacks();
	}

	protected virtual void OnDestroy()
	{
	}

	protected virtual void OnInput(InputBroadcaster.eInputType inputType)
	{
	}

	private void InitializeScreenRatio(float widthScalingFactor)
	{
		_screenWidthFactor = widthScalingFactor;
		// Example: at 1080x1920 the ratio is about 1.78, the height factor is 12.8 units, and both
		// orthographic sizes are 6.4, half the visible height.
		float heightFactor = (float)Screen.height / (float)Screen.width;

		_screenHeightFactor = _screenWidthFactor * heightFactor;
		LinkedMainCamera.orthographicSize = _screenHeightFactor * 0.5f;
		LinkedUICamera.orthographicSize = _screenHeightFactor * 0.5f;
	}


	// -------------------------------------
	// event methods.
	// -------------------------------------
	public void OnConfirmByMessagePopup()
	{
		Popup.OnConfirm();
	}

	public void OnYesByMessagePopup()
	{
		Popup.OnYes();
	}

	public void OnNoByMessagePopup()
	{
		Popup.OnNo();
	}

	private void OnMessagePopup(int notiID, object[] parameters)
	{
		switch (notiID)
		{
			case Notifications.SimpleMessagePopup:
				{
					// parameters[0] must be the message. A confirm callback is taken only when
					// exactly two parameters are sent, and a second value that is not an Action
					// becomes null through the as cast.
					string	message	 = parameters[0] as string;
					Action	onYesOfPopup = null;
					if (parameters.Length == 2) {
						onYesOfPopup = parameters[1] as Action;
					}

					Popup.Show(message, onYesOfPopup);
				}
				break;

			case Notifications.YesOrNoMessagePopup:
				{
					string	message	 = parameters[0] as string;
					Action	onYesOfPopup = null;
					Action	onNoOfPopup = null;
					// The Yes and No callbacks are optional and are read from the second and third
					// parameters when present.
					if (parameters.Length > 1) {
						onYesOfPopup = parameters[1] as Action;
					}
					if (parameters.Length > 2) {
						onNoOfPopup = parameters[2] as Action;
					}
					Popup.ShowYesOrNo(message, onYesOfPopup, onNoOfPopup);
				}
				break;
		}
	}

	// 보상을 완료했을 때.
	protected virtual void OnAdsCompleted(RewardedAdNetwork network, AdPlacement location)
	{
		// Stays true for as long as this director exists, so RequestAds returns AlreadyRewarded
		// from then on.
		_rewardedByAds = true;
	}

	protected virtual void OnAdsSkipped(RewardedAdNetwork network, AdPlacement location)
	{
	}

	public enum eAdsState
	{
		Unknown,

		NotReady,
		AlreadyRewarded,
		Requested
	}

	public eAdsState RequestAds()
	{
		// 이미 보상을 받았음.
		if (_rewardedByAds) { return eAdsState.AlreadyRewarded; }

		// AdMob is tried first, and Unity Ads only when AdMob has no ad ready; both use the
		// GameOver placement.
		if (Advertising.IsRewardedAdReady(RewardedAdNetwork.AdMob, AdPlacement.GameOver))
		{
			Advertising.ShowRewardedAd(RewardedAdNetwork.AdMob, AdPlacement.GameOver);
			return eAdsState.Requested;
		}
		else if (Advertising.IsRewardedAdReady(RewardedAdNetwork.UnityAds, AdPlacement.GameOver))
		{
			Advertising.ShowRewardedAd(RewardedAdNetwork.UnityAds, AdPlacement.GameOver);
			return eAdsState.Requested;
		}

		return eAdsState.NotReady;
	}

	private void LinkAdsCallbacks()
	{
		// With no initialized runtime nothing is attached, and the unlink below is skipped in the
		// same way.
		if (RuntimeManager.IsInitialized() == false) { return; }
		Advertising.RewardedAdCompleted		+= OnAdsCompleted;
		Advertising.RewardedAdSkipped		+= OnAdsSkipped;
	}

	private void UnlinkAdsCallbacks()
	{
		if (RuntimeManager.IsInitialized() == false) { return; }
		Advertising.RewardedAdCompleted		-= OnAdsCompleted;
		Advertising.RewardedAdSkipped		-= OnAdsSkipped;
	}

	public void ShowDustOnLanding(Vector3 position)
	{
		// Needs the pool from InitializeEffectObjects. Each effect goes back to the pool 0.25 s
		// after its trigger is set.
		GameObject effectObject = _effectPool.Get(_pathOfDustOnJump);
		effectObject.transform.position = position;

		effectObject.GetComponentInChildren<Animator>().SetTrigger("dust");

		DelegationWorker.CreateReservedJob(0.25f, () => {
			_effectPool.Keep(effectObject, true);
		});
	}

	// 혹시 모르니 x 방향 정보를 입력받음.
	private Vector3 _flipScale = new Vector3(-1f, 1f, 1f);
	public void ShowDustOnMove(Vector3 position, bool lookToRight)
	{
		GameObject effectObject = _effectPool.Get(_pathOfDustOnMove);
		effectObject.transform.position = position;

		// Facing right mirrors the effect with an x scale of -1. Both branches set the scale, so a
		// reused object never keeps the other one.
		if (lookToRight) { effectObject.transform.localScale = _flipScale; }
		else
		{ effectObject.transform.localScale = Vector3.one; }

		effectObject.GetComponentInChildren<Animator>().SetTrigger("dustm");

		DelegationWorker.CreateReservedJob(0.25f, () =>
		{
			_effectPool.Keep(effectObject, true);
		});
	}

	protected void InitializeEffectObjects()
	{
		// Must run before either dust method; it creates three of each effect ahead of use.
		_effectPool = new CalmeRel.ObjectPool("EffectPool");
		_effectPool.CreateObject(_pathOfDustOnMove	, 3);
		_effectPool.CreateObject(_pathOfDustOnJump	, 3);
	}

	public void LoginToPlatform(Action onSucess = null, Action onFailed = null)
	{
		// The handlers are attached before the check, so the immediate success path below detaches
		// them just like a normal result.
		GameServices.UserLoginSucceeded += OnLoginSucessToThePlatform;
		GameServices.UserLoginFailed += OnLoginFailedToThePlatform;

		_onPlatformLoginFinished = onSucess;
		_onPlatformLoginFailed	 = onFailed;

		// An already initialized GameServices counts as a successful login, and the callback runs
		// before this method returns.
		if (EasyMobile.GameServices.IsInitialized()) {
			OnLoginSucessToThePlatform();
			return;
		}
		GameServices.Init();
	}

	private void OnLoginSucessToThePlatform()
	{
		if (_onPlatformLoginFinished != null) {
			_onPlatformLoginFinished();
			_onPlatformLoginFinished = null;
		}
		_onPlatformLoginFailed = null;


		GameServices.UserLoginSucceeded -= OnLoginSucessToThePlatform;
		GameServices.UserLoginFailed -= OnLoginFailedToThePlatform;
	}

	private void OnLoginFailedToThePlatform()
	{
		// The popup has no callback, and the caller's failure callback runs right after the popup
		// is shown.
		string platformString = String.Get("UI", "LOGIN_FAIL_POPUP_TITLE_GOOGLE");
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			platformString = String.Get("UI", "LOGIN_FAIL_POPUP_TITLE_APPLE");
		}
		MessagePopup.SimpleMessage(platformString +
									String.Get("UI", "PLATFORM_FAIL"), null);

		_onPlatformLoginFinished = null;
		if (_onPlatformLoginFailed != null) {
			_onPlatformLoginFailed();
			_onPlatformLoginFailed = null;
		}

		GameServices.UserLoginSucceeded -= OnLoginSucessToThePlatform;
		GameServices.UserLoginFailed -= OnLoginFailedToThePlatform;
	}
}
