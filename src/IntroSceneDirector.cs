/*
 * Runs the intro scene: after a short delay it either starts the game at once or waits for a
 * platform login before doing so. Awake schedules the sound and the delayed decision through
 * DelegationWorker. OnEnable and OnDisable attach the login event handlers only while the
 * component is enabled. The success handler saves the platform user id, so the next launch outside
 * the editor skips the login wait.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

using EasyMobile;
using CalmeRel;


public class IntroSceneDirector : SceneDirector
{
	/// <summary>
	/// Hidden in Awake, and shown blinking only while a platform login result is pending.
	/// </summary>
	public Text	LabelToWaiting;


	// -------------------------------------
	// implementation - SceneDirector
	// -------------------------------------
	protected override void Awake()
	{
		base.Awake();
		Type = eDirectorType.Intro;
		LabelToWaiting.gameObject.SetActive(false);

		// ============================================================
		// 효과음
		// ============================================================
		UserData userData = new UserData();
		if (userData.MutedSfxSound == false)
		{
			// Runs 0.5 s after Awake, and is skipped entirely when the saved setting mutes sound
			// effects.
			DelegationWorker.CreateReservedJob(0.5f, () =>
			{
				SoundManager.Instance.PlayEffectSound("Sounds/SFX/EdgeMob");
			});
		}
		// ------------------------------------------------------------

		// 이 씬의 편리한 사용을 위해여...
		SceneDirector.String.LoadStringTable("UI");

		// 모듈 초기화.
		// UnityAds는 SDK 자체를 초기화 하지 않으면, bannerPosition 설정에 따라 기본값인 TOP으로 나타납니다.
		if (RuntimeManager.IsInitialized() == false)
		{
			RuntimeManager.Init();
		}

		// The decision runs 1.6 s after Awake. In the editor the game starts 1.5 s later still,
		// 3.1 s in all, with no platform login.
		DelegationWorker.CreateReservedJob(1.6f, () => 
		{
			// Editor
			if (Application.platform == RuntimePlatform.WindowsEditor ||
				Application.platform == RuntimePlatform.LinuxEditor ||
				Application.platform == RuntimePlatform.OSXEditor)
			{
				DelegationWorker.CreateReservedJob(1.5f, () => 
				{
					// 로비로 이동.
					StartGame();
				});
				return;
			}


			// 로그인 정보가 있는 경우.
			if (PlayerPrefs.HasKey("PLATFORM_ID"))
			{
				// A platform id saved by an earlier successful login skips GameServices
				// initialization here.
				StartGame();
				return;
			}
			// ----------------------------------------------------------------
			GameServices.Init();

			// 현재는 로그인 정보를 체크하러 갔으니 대기.
			LabelToWaiting.SetAlpha(0f);
			LabelToWaiting.gameObject.SetActive(true);
			LabelToWaiting.Blink(0.5f, float.MaxValue);
		});
	}

	/// <summary>
	/// Does not call the base OnEnable, so SceneDirector's rewarded ad callbacks are not linked in
	/// this scene; only the login events are attached.
	/// </summary>
	protected override void OnEnable()
	{
		GameServices.UserLoginSucceeded += OnLoginSucessToThePlatform;
		GameServices.UserLoginFailed += OnLoginFailedToThePlatform;
	}

	protected override void OnDisable()
	{
		GameServices.UserLoginSucceeded -= OnLoginSucessToThePlatform;
		GameServices.UserLoginFailed -= OnLoginFailedToThePlatform;
	}

	protected override void OnInput(InputBroadcaster.eInputType inputType)
	{
		if (InputBroadcaster.eInputType.Escape == inputType)
		{
			Application.Quit();
		}
	}


	// -------------------------------------
	// event methods.
	// -------------------------------------
	private void OnLoginSucessToThePlatform()
	{
		// Saving the id lets the HasKey check in Awake start the game directly on later launches.
		PlayerPrefs.SetString("PLATFORM_ID" , GameServices.LocalUser.id);
		PlayerPrefs.Save();
		StartGame();
	}

	private void OnLoginFailedToThePlatform()
	{
		string platformString = SceneDirector.String.Get("UI", "LOGIN_FAIL_POPUP_TITLE_GOOGLE");
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			platformString = SceneDirector.String.Get("UI", "LOGIN_FAIL_POPUP_TITLE_APPLE");
		}

		// The title is Apple on iPhone and Google elsewhere. Confirming the popup quits the app,
		// so play cannot go on after a failed login.
		MessagePopup.SimpleMessage(platformString +
								   SceneDirector.String.Get("UI", "LOGIN_FAIL_POPUP_MESSAGE"),
								   () =>
		{
			Application.Quit();
		});
	}
}
