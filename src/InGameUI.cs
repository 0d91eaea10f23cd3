/*
 * Drives the in-game UI: Awake subscribes handlers to SceneDirector.Notification, and those
 * handlers pass notification parameters on to the HUD, ready and game-over panels, while the
 * public On* methods are button handlers for pause and resume, settings, sound, push consent,
 * cloud save and load, language and extras. Pausing saves Time.timeScale and sets it to zero;
 * resuming restores it only when PauseResumer calls back, and GameSceneDirector.Paused is the flag
 * both sides share. Popups are requested through MessagePopup's static helpers, which send
 * notifications. LoadingScreen animates trailing dots with a periodic job that Close cancels,
 * SettingPopup switches between its function, language and staff-roll sections, and
 * UILabelLocalizer fills labels from its own StringTable and refills them on ChangeLanguage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using EasyMobile;

// InGameUI manages all UI and related features.
public class InGameUI : MonoBehaviour {
  #region GameData inspector field
  /// <summary>
  /// Awake reads members of InGameHUD and GameOverUI directly, so these panel references are
  /// expected to be set in the inspector.
  /// </summary>
  [Header("InGame UI")] public HUD InGameHUD;
  public GameReadyUI ReadyUI;
  public GameOverUI GameOverUI;
  [Header("Setting UI")] public SettingPopup SettingPopup;
  [Header("Loading UI")] public LoadingScreen LoadingScreen;
  [Header("Social UI")]
  [Header("Other PopupUI")] public BonusCoinPopup BonusCoinPopup;
  public GameObject ReviewPopupObject;
  public GameObject EasterEggPageObject;
  #endregion

  /// <summary>
  /// This is a separate UserData instance from GameSceneDirector.User, which the cloud save and
  /// load handlers use; this one is read for the mute flags in OnSetting and flipped by the OnMute
  /// handlers.
  /// </summary>
  private UserData _user = new UserData();
  /// <summary>
  /// OnPause stores the current time scale here and the OnResume callback writes it back, so a
  /// scale of 1.0 becomes 0 while paused and returns to 1.0 afterwards.
  /// </summary>
  private float _originTimeScale = 0.0f;

  /// <summary>
  /// Other code assigns these hooks; the button handlers invoke a hook only when it is non-null.
  /// </summary>
  public Action OnLeaderBoardCallback = null;
  public Action OnAchivementCallback = null;
  public Action OnRewardCoinCallback = null;

  /// <summary>
  /// Observers are registered once here, and each handler reads a parameters array whose positions
  /// and boxed types are set by whoever sends that notification.
  /// </summary>
  private void Awake() {
    #region UI initialize
    // Initialize HUD
    if (this.InGameHUD.RootObject != null) {
      // The dim is shown and the pause button hidden only when the HUD root exists; OnGameReady
      // and OnGameStart take the HUD on from there.
      this.InGameHUD.Dim.gameObject.SetActive(true);
      this.InGameHUD.PauseButton.SetActive(false);
    }
    // Initialize GameOverUI
    if (this.GameOverUI._rootObject != null) {
      this.GameOverUI.Initialize();
    }
    #endregion

    // Add notification observers
    SceneDirector.Notification.AddObserver(Notifications.StandByGame, new NotiCenter.NotiHandler(OnGameReady));
    // TutorialStart reuses OnGameStart, so a tutorial run gets the same ready-panel and HUD
    // transition as a normal start.
    SceneDirector.Notification.AddObserver(Notifications.GameStart, new NotiCenter.NotiHandler(OnGameStart));
    SceneDirector.Notification.AddObserver(Notifications.TutorialStart, new NotiCenter.NotiHandler(OnGameStart));
    SceneDirector.Notification.AddObserver(Notifications.ChangedFloor, new NotiCenter.NotiHandler(OnChangedFloor));
    SceneDirector.Notification.AddObserver(Notifications.ChangedBestRecord, new NotiCenter.NotiHandler(OnChangedBestRecord));
    SceneDirector.Notification.AddObserver(Notifications.ItemLooted, new NotiCenter.NotiHandler(OnItemLooted));
    SceneDirector.Notification.AddObserver(Notifications.AcquiredCoinBySkill, new NotiCenter.NotiHandler(OnAcquiredCoinBySkill));
    // Skill-stopped objects and a stage clear both route to the same white blink handler.
    SceneDirector.Notification.AddObserver(Notifications.StopLevelObjectsBySkill, new NotiCenter.NotiHandler(OnBlinkScreenBySkill));
    SceneDirector.Notification.AddObserver(Notifications.StageClear, new NotiCenter.NotiHandler(OnBlinkScreenBySkill));
    SceneDirector.Notification.AddObserver(Notifications.GameOver, new NotiCenter.NotiHandler(OnGameOver));
  }

  // 화면 깜빡임 효과 설정
  public void BlinkScreen(Color blinkColor, float blinkInterval, float seconds) {
    // Forwards to the HUD, which runs the blink for the given color, interval and duration.
    this.InGameHUD.BlinkScreen(blinkColor, blinkInterval, seconds);
  }

  // 코인 표시 설정
  public void SetCoin(int coin) {
    this.InGameHUD.SetCoin(coin);
  }

  // 최고 기록 설정
  public void SetBestRecord(int floor) {
    this.InGameHUD.SetBestRecord(floor);
  }

  // 평균 기록 설정
  public void SetAverageRecord(uint floor) {
    this.InGameHUD.SetAverageRecord(floor);
  }

  // 로딩화면 표시 설정
  public void ToggleLoadingScreen(bool flag, string loadingText = "") {
    // Passing an empty text keeps whatever text LoadingScreen showed last (see
    // LoadingScreen.Show).
    if (flag) {
      this.LoadingScreen.Show(loadingText);
    } else {
      this.LoadingScreen.Close();
    }
  }

  // 인게임 준비 완료시 호출되는 노티피케이션
  void OnGameReady(int notiID, object[] parameters) {
    // Expects parameters[0] as a boxed int best record, [1] as an int coin count and [2] as a uint
    // average; an unboxing cast needs the exact type, so a boxed int at index 2 would throw
    // InvalidCastException.
    this.ReadyUI.OnGameReady();
    this.InGameHUD.OnGameReady();

    // Set initial values of current coin, best record
    this.SetBestRecord((int)parameters[0]);
    this.SetCoin((int)parameters[1]);
    this.SetAverageRecord((uint)parameters[2]);
  }

  // 게임 시작시 호출되는 노티피케이션
  void OnGameStart(int notiID, object[] parameters) {
    this.ReadyUI.OnGameStart();
    this.InGameHUD.OnGameStart();
  }

  // 현재 최고 층 달성시 호출되는 노티피케이션
  void OnChangedFloor(int notiID, object[] parameters) {
    // "{0:00}" pads to at least two digits: floor 7 shows as "07" and 123 stays "123".
    this.InGameHUD.FloorLabel.text = string.Format("{0:00}", parameters[0]);
  }

  // 아이템 획득시 호출되는 노티피케이션
  void OnItemLooted(int notiID, object[] parameters) {
    // 아이템 종류
    eItemType type = (eItemType) parameters[0];
    // Coin always adds exactly 1 and reads no amount; the other handled types read the amount from
    // parameters[1], and RewardCoin and AdsCoin also update the game-over panel because they can
    // arrive after play ends. Any other item type changes nothing here.
    switch (type) {
      case eItemType.Coin:  // 코인 획득
        this.InGameHUD.OnCoin(1);
        break;
      case eItemType.CoinPocket:  // 코인 꾸러미 획득
        {
          int amount = (int)parameters[1];
          this.InGameHUD.OnCoinPocket(amount);
          break;
        }
      case eItemType.RewardCoin:  // 보상 코인 획득
        {
          int amount = (int)parameters[1];
          this.InGameHUD.OnCoin(amount);
          this.GameOverUI.OnCoin(amount);
          break;
        }
      case eItemType.AdsCoin:  // 광고 코인 획득
        {
          int amount = (int)parameters[1];
          this.InGameHUD.OnCoin(amount);
          this.GameOverUI.OnCoin(amount);
          break;
        }
    }
  }

  // 스킬로 인한 코인 획득시 호출되는 노티피케이션
  void OnAcquiredCoinBySkill(int notiID, object[] parameters) {
    // The coin amount arrives at index 0 here, unlike OnItemLooted where it is at index 1.
    int amount = (int)parameters[0];
    this.InGameHUD.OnCoin(amount);
  }

  // 최고 기록 갱신시 호출되는 노티피케이션
  void OnChangedBestRecord(int notiID, object[] parameters) {
    this.SetBestRecord((int)parameters[0]);
  }

  // 스킬로 인한 화면 깜빡임 효과 설정시 호출되는 노티피케이션
  void OnBlinkScreenBySkill(int notiID, object[] parameters) {
    // White at alpha 0.6, with the interval and total duration taken from GameData.Property.
    this.BlinkScreen(
      new Color(1.0f, 1.0f, 1.0f, 0.6f),
      GameData.Property.BlinkIntervalBySkill,
      GameData.Property.BlinkSecondsBySkill);
  }

  // 게임 오버시 호출되는 노티피케이션
  void OnGameOver(int notiID, object[] parameters) {
    // 게임 배경음악 종료
    SoundManager.Instance.StopBGM();

    // 게임 종료 사운드 재생을 위한 1.5초 지연
    DelegationWorker.CreateReservedJob(1.5f, ()=> {
      // 게임 종료 UI 표시
      this.InGameHUD.OnGameOver();
      // These UI updates and the BGM switch run only when the reserved job fires, so the game-over
      // screen appears 1.5 seconds after the GameOver notification.
      this.GameOverUI.OnGameOver(0.0f, GameSceneDirector.IsEnableGacha);

      // 게임 종료 배경음악 재생
      SoundManager.Instance.PlayBGM("Sounds/BGM/GameOver");
    });
  }
  #region UI Event
  #region Game
  /// <summary>
  /// Assumes the active director is a GameSceneDirector; with any other director the as-cast yields
  /// null and reading Paused throws.
  /// </summary>
  public void OnPause() {
    // Using double pause protection
    GameSceneDirector gameScene = SceneDirector.Instance as GameSceneDirector;
    // The Paused flag stops a second pause from overwriting _originTimeScale with 0, which would
    // leave the game frozen after resuming.
    if(gameScene.Paused) {
      return;
    }

    // Pause game and background sound
    this._originTimeScale = Time.timeScale;
    // A time scale of 0 stops scaled-time updates; only the OnResume callback restores it.
    Time.timeScale = 0.0f;

    // Process UI
    this.InGameHUD.OnPause();

    // Pause background sound
    SoundManager.Instance.PauseBGM();

    // Play sound
    SoundManager.Instance.PlayEffectSound("Sounds/UI/CloseButtonClick");

    // 일시정지 중 있음을 표시
    gameScene.Paused = true;
  }

  /// <summary>
  /// The resume button is hidden and the notifying label shown at once, but Paused stays true and
  /// the time scale stays 0 until PauseResumer calls back, so OnPause keeps refusing to pause again
  /// in between.
  /// </summary>
  public void OnResume() {
    // Pause resume
    this.InGameHUD.ResumeButton.SetActive(false);
    this.InGameHUD.ToggleNotifyingLabel(true, false);
    PauseResumer.Activate(this.InGameHUD.NotifyingLabel, () => {
      // 일시정지 중 없음을 표시
      GameSceneDirector gameScene = SceneDirector.Instance as GameSceneDirector;
      gameScene.Paused = false;

      // Resume game
      this.InGameHUD.ToggleNotifyingLabel(false, false);
      // Restores the value captured by OnPause.
      Time.timeScale = this._originTimeScale;

      // Process UI
      this.InGameHUD.OnResume();

      // Resume background sound
      SoundManager.Instance.ResumeBGM();
    });
  }

  public void OnRestartGame() {
    // Play sound
    SoundManager.Instance.PlayEffectSound("Sounds/UI/StartButtonClick");
    // Restarts through the director, the same entry point the cloud load uses after a successful
    // load.
    SceneDirector.Instance.StartGame();
  }

  public void OnSelectCharacter() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    // Loads the scene by name, so a scene called "CharacterSelect" must be included in the build.
    SceneManager.LoadScene("CharacterSelect");
  }

  /// <summary>
  /// The click sound plays even when the action is then blocked because play is in progress.
  /// </summary>
  public void OnLeaderBoard() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    // 게임 시작 전에만 사용가능
    if (this.IsGameStarted())
      return;

    // Does nothing while no leaderboard hook is assigned.
    if (this.OnLeaderBoardCallback != null)
      this.OnLeaderBoardCallback.Invoke();
  }

  public void OnAchivement() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    // 게임 시작 전에만 사용가능
    if (this.IsGameStarted())
      return;

    // Same guard pattern as OnLeaderBoard, using the achievement hook.
    if (this.OnAchivementCallback != null)
      this.OnAchivementCallback.Invoke();
  }

  /// <summary>
  /// This only switches the mute icons on; turning them off is done by OnMuteBGMSetting and
  /// OnMuteSoundSetting.
  /// </summary>
  public void OnSetting() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    // 게임 시작 전에만 사용가능
    if (this.IsGameStarted())
      return;

    // 설정 팝업 갱신
    if (this._user.MutedSfxSound) {
      this.SettingPopup.SfxSoundDisabledIcon.SetActive(true);
    }
    if (this._user.MutedBgmSound) {
      this.SettingPopup.BgmSoundDisabledIcon.SetActive(true);
    }
    // Only a Revoked consent shows the disabled icon; every other status hides it.
    if (EasyMobile.Notifications.DataPrivacyConsent == ConsentStatus.Revoked) {
      // Push off
      this.SettingPopup.AlarmDisabledIcon.SetActive(true);
    } else {
      // Push on
      this.SettingPopup.AlarmDisabledIcon.SetActive(false);
    }

    this.SettingPopup.RootObject.SetActive(true);
  }

  public void OnLanguageButton() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    this.SettingPopup.MoveToLanguageSection();
  }

  /// <summary>
  /// A true result from ToggleBgmSound is treated as muted: the BGM is muted, the icon is shown and
  /// the close sound plays. A false result reverses all three.
  /// </summary>
  public void OnMuteBGMSetting() {
    if (this._user.ToggleBgmSound()) {
      SoundManager.Instance.MuteBGM();
      this.SettingPopup.BgmSoundDisabledIcon.SetActive(true);
      SoundManager.Instance.PlayEffectSound("Sounds/UI/CloseButtonClick");
    } else {
      SoundManager.Instance.MuteBGM(false);
      this.SettingPopup.BgmSoundDisabledIcon.SetActive(false);
      SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    }
  }

  /// <summary>
  /// Same pattern as the BGM toggle, applied to effect sounds with ToggleSfxSound.
  /// </summary>
  public void OnMuteSoundSetting() {
    if (this._user.ToggleSfxSound()) {
      SoundManager.Instance.MuteEffectSound();
      this.SettingPopup.SfxSoundDisabledIcon.SetActive(true);
      SoundManager.Instance.PlayEffectSound("Sounds/UI/CloseButtonClick");
    } else {
      SoundManager.Instance.MuteEffectSound(false);
      this.SettingPopup.SfxSoundDisabledIcon.SetActive(false);
      SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    }
  }

  /// <summary>
  /// The loading screen stays up until the consent-updated event fires, and that event's callback
  /// is what closes it.
  /// </summary>
  public void OnAlarmButton() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    
    // Send loading
    this.ToggleLoadingScreen(true, "Loading");

    // Receive callback
    Action<ConsentStatus> privacyUpdated = null;
    // The delegate is declared as null first so the lambda can refer to itself and unsubscribe,
    // which makes this a one-shot listener.
    privacyUpdated = (consentStatusInCallback) => {
      // Loading screen OFF
      this.ToggleLoadingScreen(false);

      // The icon follows the status carried by the event rather than the state before the toggle.
      if (consentStatusInCallback == ConsentStatus.Revoked) {
        // Push off
        this.SettingPopup.AlarmDisabledIcon.SetActive(true);
      } else {
        // Push on
        this.SettingPopup.AlarmDisabledIcon.SetActive(false);
      }

      // Remove this callback
      EasyMobile.Notifications.DataPrivacyConsentUpdated -= privacyUpdated;
    };
    // Subscribing before the grant or revoke call means an event raised inside that call is still
    // caught.
    EasyMobile.Notifications.DataPrivacyConsentUpdated += privacyUpdated;

    // Invoke consent update
    if (EasyMobile.Notifications.DataPrivacyConsent == ConsentStatus.Revoked) {
      // Flips consent: a Revoked status is granted, and any other status is revoked.
      EasyMobile.Notifications.GrantDataPrivacyConsent();
    } else {
      EasyMobile.Notifications.RevokeDataPrivacyConsent();
    }
  }

  /// <summary>
  /// Confirming runs these steps in order: cancel pending local notifications, stop BGM, delete the
  /// stored platform id, sign out when game services are initialized, then return to the intro
  /// scene.
  /// </summary>
  public void OnLogoutButton() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    MessagePopup.YesOrNo(SceneDirector.String.Get("UI", "SETTING_LOGOUT_MESSAGE"), ()=> {
      // Cancel set alarms
      EasyMobile.Notifications.CancelAllPendingLocalNotifications();

      // 배경 음악 중지
      SoundManager.Instance.StopBGM();

      // Remove platform id
      PlayerPrefs.DeleteKey("PLATFORM_ID");
      // Writes PlayerPrefs to disk at once so the deleted key stays deleted even if the app stops
      // before the next automatic save.
      PlayerPrefs.Save();

      // Logout platform
      if (GameServices.IsInitialized()) {
        // 게임 서비스 로그아웃
        GameServices.SignOut();
      }

      // 인트로 씬으로 복귀
      SceneDirector.Instance.BackToIntro();
    });
  }

  public void OnStaffRollSetting() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    this.SettingPopup.MoveToStaffRoll();
  }

  /// <summary>
  /// Control passes through confirmation, the loading screen, LoginToPlatform's success callback,
  /// SaveToCloud and finally a result message; the loading screen closes only inside the
  /// SaveToCloud callback.
  /// </summary>
  public void OnCloudSaveButton() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    MessagePopup.YesOrNo(SceneDirector.String.Get("UI", "SETTING_CLOUD_SAVE_MESSAGE"), ()=>{
      // The director is captured before login so the nested callbacks use the same instance.
      GameSceneDirector gameScene = SceneDirector.Instance as GameSceneDirector;

      // Display waiting
      this.ToggleLoadingScreen(true, "Saving");

      // Platform login
      SceneDirector.Instance.LoginToPlatform(() => {
        // Do save to cloud
        gameScene.User.SaveToCloud((bool sucess)=>{
          // Close waiting
          this.ToggleLoadingScreen(false);

          // The save result picks between the finished and failed string keys.
          if (sucess) {
            MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "SETTING_WORK_FINISHED"));
          } else {
            MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "SETTING_WORK_FAILED"));
          }
        });
      }, null);
    });
  }

  /// <summary>
  /// Same chain as cloud save, but a successful load shows the finished message and then calls
  /// StartGame when it is confirmed, so the restarted game uses the loaded data.
  /// </summary>
  public void OnCloudLoadButton() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    
    MessagePopup.YesOrNo(SceneDirector.String.Get("UI", "SETTING_CLOUD_LOAD_MESSAGE"), ()=>{
      GameSceneDirector gameScene = SceneDirector.Instance as GameSceneDirector;

      // Display waiting
      this.ToggleLoadingScreen(true, "Loading");

      // Platform login
      SceneDirector.Instance.LoginToPlatform(() => {
        // Do load to cloud
        gameScene.User.LoadFromCloud((bool sucess)=>{
          // Close waiting
          this.ToggleLoadingScreen(false);

          if (sucess) {
            MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "SETTING_WORK_FINISHED"), ()=>{
              // 로딩된 데이터로 시작
              SceneDirector.Instance.StartGame();
            });
          } else {
            MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "SETTING_WORK_FAILED"));
          }
        });
      }, null);
    });
  }

  /// <summary>
  /// The restore runs only on the iPhone player; on any other platform confirming closes the popup
  /// and nothing more happens.
  /// </summary>
  public void OnPurchaseRestoreButton() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    
    MessagePopup.YesOrNo(SceneDirector.String.Get("UI", "SETTING_PURCHASE_RESTORE_MESSAGE"), ()=>{
      if (Application.platform == RuntimePlatform.IPhonePlayer) {
        // iOS : Do restore
        if ((SceneDirector.Instance as GameSceneDirector).User.RestorePurchases()) {
          MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "SETTING_PURCHASE_RESTORE_OK"));
        } else {
          MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "SETTING_PURCHASE_RESTORE_FAIL"));
        }
      }
    });
  }

  /// <summary>
  /// The first close from the language or staff-roll section returns to the function buttons; a
  /// close from the function buttons hides the whole popup.
  /// </summary>
  public void OnCloseSetting() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/CloseButtonClick");

    // 스태프롤 또는 언어 설정 메뉴에서 빠져나간다
    if (this.SettingPopup.IsActiveLanguageSetting || this.SettingPopup.IsActiveStaffRoll) {
      this.SettingPopup.MoveToSettingSection();
      return;
    }

    this.SettingPopup.RootObject.SetActive(false);
  }

  /// <summary>
  /// Changes the shared string table, moves the selection icon, then broadcasts ChangeLanguage with
  /// the language at parameters[0], which UILabelLocalizer reads.
  /// </summary>
  public void OnKorean() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    // Change language
    SceneDirector.String.ChangeLanguage(StringTable.eLanguage.Korean);

    // Update UI
    this.SettingPopup.SelectKorean();

    // Send notification
    SceneDirector.Notification.Send(Notifications.ChangeLanguage, StringTable.eLanguage.Korean);
  }

  /// <summary>
  /// Same three steps as OnKorean, for English.
  /// </summary>
  public void OnEnglish() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    // Change language
    SceneDirector.String.ChangeLanguage(StringTable.eLanguage.English);

    // Update UI
    this.SettingPopup.SelectEnglish();

    // Send notification
    SceneDirector.Notification.Send(Notifications.ChangeLanguage, StringTable.eLanguage.English);
  }

  public void OnAdvertisement() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    // Sent without parameters; whichever observer handles RewardAdsRequested runs the ad.
    SceneDirector.Notification.Send(Notifications.RewardAdsRequested);
  }

  public void OnShare() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    MessagePopup.SimpleMessage("준비중 입니다");
  }

  /// <summary>
  /// Unlike the leaderboard and achievement buttons, this one has no game-state check.
  /// </summary>
  public void OnGiftBox() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
    if (this.OnRewardCoinCallback != null)
      this.OnRewardCoinCallback.Invoke();
  }

  public void OnNewCharacter() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    if (GameSceneDirector.IsEnableGacha) {
      // The cost from GameData.BM.CoinForNewCharacter is placed between two localized strings;
      // confirming fades BGM over 0.5 seconds and loads the Gacha scene.
      MessagePopup.YesOrNo(SceneDirector.String.Get("UI", "MESSAGE_NEW_CHARACTER1") + " " + GameData.BM.CoinForNewCharacter + SceneDirector.String.Get("UI", "MESSAGE_NEW_CHARACTER2"), () => {
        SoundManager.Instance.StopBGMWithFadeOut(0.5f);
        SceneManager.LoadScene("Gacha");
      });      
    } else {
      // When gacha is not enabled, confirming offers a rewarded ad instead.
      MessagePopup.YesOrNo(SceneDirector.String.Get("UI", "MESSAGE_SHORT_MONEY_TO_GET_CHARACTER"), () => {
        SceneDirector.Notification.Send(Notifications.RewardAdsRequested);
      });
    }
  }

  /// <summary>
  /// Forwards the confirm click to the serialized bonus-coin popup.
  /// </summary>
  public void OnConfirmBonusCoinPopup() {
    this.BonusCoinPopup.OnConfirm();
  }

  public void OnReviewRejected() {
    this.ReviewPopupObject.SetActive(false);
  }

  /// <summary>
  /// Opens the store page, hides the popup and records REVIEW_CONFIRMED = 1 in PlayerPrefs, saving
  /// it to disk at once.
  /// </summary>
  public void OnReviewConfirmed() {
    Application.OpenURL("https://play.google.com/store/apps/details?id=com.Privovio.HighHigh2&hl=ko");
    this.ReviewPopupObject.SetActive(false);
    PlayerPrefs.SetInt("REVIEW_CONFIRMED", 1);
    PlayerPrefs.Save();
  }

  public void OnEasterEgg() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    // The page is activated before the tween so its slide to local Y -42 over 0.5 seconds is
    // visible.
    this.EasterEggPageObject.SetActive(true);
    LeanTween.moveLocalY(this.EasterEggPageObject, -42f, 0.50f).setEase(LeanTweenType.easeInOutElastic);
  }

  public void OnCloseEasterEgg() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    // Hide UI with anmation
    LeanTween.moveLocalY(this.EasterEggPageObject, 900f, 1f).setEase(LeanTweenType.easeInQuad).
              onComplete = ()=> {
      // Complete
      this.EasterEggPageObject.SetActive(false);
    };
  }
  #endregion
  #endregion

  // 게임 시작 여부를 반환합니다.
  private bool IsGameStarted() {
    // Only the PlayingGame state counts as started; every other state allows the pre-game buttons.
    if (GameSceneDirector.GameState == GameSceneDirector.eGameState.PlayingGame) {
      return true;
    }

    return false;
  }
}

#region class GameObject Extensions
// LoadingScreen
[System.Serializable]
public class LoadingScreen {
  const string DEFAULT_LOADING_TEXT = "Loading";
  /// <summary>
  /// This persists between calls, so after Show("Saving") a later Show() with no text displays
  /// "Saving" again.
  /// </summary>
  private string _loadingText = DEFAULT_LOADING_TEXT;

  public GameObject RootObject;
  public Text LoadingText;

  /// <summary>
  /// Holds the canceller returned by CreateJobOnPeriod; Close calls it to stop the dot animation.
  /// </summary>
  private Action _textAnimationCanceller = null;

  // 활성화 (로딩 표시)
  public void Show(string loadingText = "") {
    // loadingText must not be null, because Length is read before any check.
    if (loadingText.Length > 0) {
      this._loadingText = loadingText;
    }

    this.RootObject.SetActive(true);
    this.LoadingText.text = this._loadingText;

    // Each Show call gets its own counter in the closure, ticking every 0.5 seconds as 1, 2, 3, 0,
    // 1 and so on, so "Saving" cycles through "Saving.", "Saving..", "Saving..." and back to
    // "Saving"; the float.MaxValue duration keeps it running until cancelled.
    int processingCount = 0;
    this._textAnimationCanceller = DelegationWorker.CreateJobOnPeriod(0.5f, float.MaxValue, ()=>{
      processingCount += 1;
      if (processingCount > 3) {
        processingCount = 0;
      }

      switch(processingCount) {
        case 0:
          this.LoadingText.text = string.Format("{0}", this._loadingText);
          break;
        case 1:
          this.LoadingText.text = string.Format("{0}.", this._loadingText);
          break;
        case 2:
          this.LoadingText.text = string.Format("{0}..", this._loadingText);
          break;
        case 3:
          this.LoadingText.text = string.Format("{0}...", this._loadingText);
          break;
      }
    });
  }

  // 닫기
  public void Close() {
    // The canceller is cleared after use, so a second Close only hides the root.
    if (this._textAnimationCanceller != null) {
      this._textAnimationCanceller();
      this._textAnimationCanceller = null;
    }

    if (this.RootObject != null) {
      this.RootObject.SetActive(false);
    }
  }
}

// MessagePopup
[System.Serializable]
public class MessagePopup {
  /// <summary>
  /// Instance side of the popup; Show and ShowYesOrNo store the callbacks that the button handlers
  /// below later run.
  /// </summary>
  public GameObject RootObject;
  public GameObject ConfirmButtonObject;
  public GameObject YesOrNoGroupObject;
  public Text MessageLabel;

  // 알림창을 띄운다 (1개 버튼)
  public static void SimpleMessage(string message, Action onConfirm = null) {
    // The static helpers use no instance: they broadcast the message and callbacks as notification
    // parameters, and the observer that handles them displays the popup.
    SceneDirector.Notification.Send(Notifications.SimpleMessagePopup, message, onConfirm);
  }

  // 알림창을 띄운다 (2개 버튼)
  public static void YesOrNo(string message, Action onYes = null, Action onNo = null) {
    SceneDirector.Notification.Send(Notifications.YesOrNoMessagePopup, message, onYes, onNo);
  }

  /// <summary>
  /// Each stored callback is cleared after it runs, so a button fires its action once for each time
  /// the popup is shown.
  /// </summary>
  private Action _onConfirm;
  private Action _onYes, _onNo;

  public void Show(string message, Action onConfirm = null) {
    // With no root object the call returns before the callback is stored.
    if (this.RootObject == null) {
      return;
    }

    this.RootObject.SetActive(true);
    // Exactly one of the two button groups is visible at a time.
    this.YesOrNoGroupObject.SetActive(false);
    this.ConfirmButtonObject.SetActive(true);
    this.MessageLabel.text = message;
    this._onConfirm = onConfirm;
  }

  /// <summary>
  /// Same checks as Show, with the Yes/No group shown and the Confirm button hidden.
  /// </summary>
  public void ShowYesOrNo(string message, Action onYes, Action onNo = null) {
    if (this.RootObject == null) {
      return;
    }

    this.RootObject.SetActive(true);
    this.YesOrNoGroupObject.SetActive(true);
    this.ConfirmButtonObject.SetActive(false);
    this.MessageLabel.text = message;
    this._onYes = onYes;
    this._onNo = onNo;
  }

  /// <summary>
  /// The click sound plays even when the root is missing; the popup is hidden before the callback
  /// runs.
  /// </summary>
  public void OnConfirm() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    if (this.RootObject == null) {
      return;
    }

    this.RootObject.SetActive(false);

    if (this._onConfirm != null) {
      this._onConfirm();
      this._onConfirm = null;
    }
  }

  /// <summary>
  /// Same order as OnConfirm, applied to the Yes callback.
  /// </summary>
  public void OnYes() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

    if (this.RootObject == null) {
      return;
    }

    this.RootObject.SetActive(false);

    if (this._onYes != null) {
      this._onYes();
      this._onYes = null;
    }
  }

  /// <summary>
  /// Uses the close sound and the No callback, otherwise the same as OnYes.
  /// </summary>
  public void OnNo() {
    SoundManager.Instance.PlayEffectSound("Sounds/UI/CloseButtonClick");

    if (this.RootObject == null) {
      return;
    }

    this.RootObject.SetActive(false);

    if (this._onNo != null) {
      this._onNo();
      this._onNo = null;
    }
  }
}

// SettingPopup
[System.Serializable]
public class SettingPopup {
  public GameObject RootObject;

  /// <summary>
  /// Three sections share the popup: function buttons, language buttons and the staff-roll label.
  /// </summary>
  public GameObject RootFunctionButtons;
  public GameObject RootLanguageButtons;

  public GameObject SfxSoundDisabledIcon;
  public GameObject BgmSoundDisabledIcon;
  public GameObject AlarmDisabledIcon;

  public GameObject EnglishButtonObject;
  public GameObject KoreanButtonObject;
  public GameObject SelectedLanguageIconObject;

  public Text StaffRollLabel;

  // 언어 설정이 활성화인지 확인합니다
  public bool IsActiveLanguageSetting {
    get {
      // activeSelf reads the object's own flag and ignores its parents, so this can be true while
      // RootObject itself is hidden.
      return this.RootLanguageButtons.activeSelf;
    }
  }

  // 스태프롤이 활성화인지 확인합니다
  public bool IsActiveStaffRoll {
    get {
      // Same activeSelf check, applied to the staff-roll label.
      return this.StaffRollLabel.gameObject.activeSelf;
    }
  }

  // 설정 섹션으로 이동
  public void MoveToSettingSection() {
    // Shows only the function buttons by hiding the other two sections.
    this.StaffRollLabel.gameObject.SetActive(false);
    this.RootLanguageButtons.SetActive(false);
    this.RootFunctionButtons.SetActive(true);
  }

  // 스태프롤 섹션으로 이동
  public void MoveToStaffRoll() {
    // Loads the staff text from Resources at "Strings/<folder>/Staff", where the folder follows
    // the current language; a Staff asset must exist for each language folder or reading text
    // throws.
    this.StaffRollLabel.gameObject.SetActive(true);
    this.RootLanguageButtons.SetActive(false);
    this.RootFunctionButtons.SetActive(false);

    StringTable sTable = SceneDirector.String;
    string folderName = sTable.StringFolderNameByLanguage(sTable.Language);
    TextAsset textAsset = Resources.Load<TextAsset>("Strings/" + folderName + "/Staff");
    this.StaffRollLabel.text = textAsset.text;
  }

  // 언어 설정 섹션으로 이동
  public void MoveToLanguageSection() {
    // The selected icon follows the stored PlayerPrefs "LANGUAGE" int; a missing key or any value
    // other than Korean or English marks English.
    this.RootFunctionButtons.SetActive(false);
    this.RootLanguageButtons.SetActive(true);

    // 현재 저장된 언어 선택 버튼에 선택 아이콘 첨부
    if (PlayerPrefs.HasKey("LANGUAGE")) {
      StringTable.eLanguage lang = (StringTable.eLanguage)PlayerPrefs.GetInt("LANGUAGE");
      switch (lang) {
        case StringTable.eLanguage.Korean:
          SelectKorean();
          break;
        case StringTable.eLanguage.English:
          SelectEnglish();
          break;
        default:
          SelectEnglish();
          break;
      }
    } else {
      SelectEnglish();
    }
  }
  
  // 영어 선택 버튼에 아이콘 삽입
  public void SelectEnglish() {
    AttachSelectedIconToLanguageButton(this.EnglishButtonObject);
  }

  // 한국어 선택 버튼에 아이콘 삽입
  public void SelectKorean() {
    AttachSelectedIconToLanguageButton(this.KoreanButtonObject);
  }

  // 언어 버튼에 아이콘을 삽입/이동 합니다
  void AttachSelectedIconToLanguageButton(GameObject languageButton) {
    // The icon is placed at the button's local position plus (32, -46): a button at (100, 0, 0)
    // puts the icon at (132, -46, 0). Local positions only line up if the icon and buttons share a
    // parent.
    Vector3 pos = languageButton.transform.localPosition;
    pos.x += 32;
    pos.y += -46;
    this.SelectedLanguageIconObject.transform.localPosition = pos;
  }
}

// UILabelLocalizer
[System.Serializable]
public class UILabelLocalizer : MonoBehaviour {
  /// <summary>
  /// Pairs a Text with the key looked up for it in StringTableName.
  /// </summary>
  [System.Serializable]
  public class LocalizeInfo {
    public Text TargetLabel;
    public string StringKey = "";
  }

  public string StringTableName = "";
  public List<LocalizeInfo> LocalizeInfoList = new List<LocalizeInfo>();
  /// <summary>
  /// This component keeps its own StringTable, separate from SceneDirector.String.
  /// </summary>
  private StringTable _stringTable = new StringTable();


  /// <summary>
  /// Labels are filled once at start, then refilled whenever ChangeLanguage arrives with the
  /// language at parameters[0].
  /// </summary>
  void Start() {
    // Localize labels
    this.LocalizeLabels();

    // Add notification observer
    SceneDirector.Notification.AddObserver(Notifications.ChangeLanguage, (notiID, parameters) => {
      // Cast language
      StringTable.eLanguage lang = (StringTable.eLanguage)parameters[0];

      // Change language
      this._stringTable.ChangeLanguage(lang);

      // Localize labels
      this.LocalizeLabels();
    });
  }

  /// <summary>
  /// Every pass calls SetDefaultLanguage, then reloads StringTableName, before assigning any label.
  /// </summary>
  void LocalizeLabels() {
    // Set current language
    this._stringTable.SetDefaultLanguage();

    // Load string table
    this._stringTable.LoadStringTable(this.StringTableName);

    // 라벨 적용
    foreach (LocalizeInfo info in this.LocalizeInfoList) {
      // An empty key or a null label logs an error and skips that entry; the remaining entries are
      // still filled.
      if (info.StringKey.Length > 0 && info.TargetLabel != null) {
        info.TargetLabel.text = this._stringTable.Get(info.StringKey);
      } else if (info.TargetLabel != null) {
        Debug.LogError("[UILabelLocalizer]key not setted - " + info.TargetLabel.name);
      } else {
        Debug.LogError("[UILabelLocalizer]missing label object - " + this.gameObject.name);
      }
    }
  }
}
#endregion
