/*
 * Exercises the Game scene's HUD and setting popup: pause and the three-step resume countdown,
 * mute, language, alarm, staff roll, logout, cloud save and load, purchase restore, leaderboard
 * and achievements. Most tests enter Game through Intro on a mobile platform with a named user, so
 * game services and the cloud have an account to use. Sound finds an audio source by object name,
 * and User reads the current director's data. Read both again after any scene reload to reach the
 * new instances.
 */
using System.IO;
using System.Linq;
using System.Text;
using EasyMobile;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// Pause and resume, settings, cloud save / load and purchase restore, leaderboard and achievements.
public class PauseSettingsCloudAndSocialTests
{
    private static AudioSource Sound(string name) => Host.FindAll<AudioSource>().First(source => source.name == name);
    private static UserData User => (SceneDirector.Instance as GameSceneDirector).User;

    [Fact]
    public void PauseStopsTimeAndBgmAndResumeCountsDownThreeTwoOne()
    {
        using var play = new Play().Veteran().Load("Game");
        // Two jumps then a pause 0.2 s later leave the player in mid-air when time stops.
        play.Run("wait 1.5", "touch", "release", "wait 1", "touch", "release", "wait 0.2", "click InGameUI.OnPause");
        float y = Play.Player.transform.position.y;
        play.Run("wait 1");
        Assert.Equal(0f, Time.timeScale);
        // An unchanged y after a full second shows the player does not move at timeScale 0.
        Assert.Equal(y, Play.Player.transform.position.y);          // in the air, and stays there
        Assert.False(Sound("CurrentBGM").isPlaying);
        Assert.Contains("HUD/ResumeButton/Caption: [Resume]", play.Screen());

        // The countdown steps 3, 2, 1 about a second apart while timeScale stays 0; only after it
        // ends does time run and the music play again.
        play.Run("click InGameUI.OnResume");
        Assert.Contains("HUD/Notifying: 3", play.Screen());
        play.Run("wait 1.1");
        Assert.Contains("HUD/Notifying: 2", play.Screen());
        play.Run("wait 1");
        Assert.Contains("HUD/Notifying: 1", play.Screen());
        Assert.Equal(0f, Time.timeScale);
        play.Run("wait 1");
        var screen = play.Screen();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Sound("CurrentBGM").isPlaying);
        Assert.Contains("HUD/PauseButton/Caption: [Pause]", screen);
        Assert.DoesNotContain("Notifying", screen);
        Assert.NotEqual(y, Play.Player.transform.position.y);

        // The app going to the background while playing pauses exactly as the button does.
        play.Run("background");                                     // the app pausing while playing
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("HUD/ResumeButton/Caption: [Resume]", play.Screen());
    }

    [Fact]
    public void SettingsMuteSwitchLanguageToggleAlarmShowStaffCloseAndLogOut()
    {
        using var play = new Play(RuntimePlatform.Android, user: "eve").Load("Intro");
        // After four seconds Intro has handed over to Game; one mute click turns effects off but
        // not music, and the alarm click revokes notification consent.
        play.Run("wait 4", "click InGameUI.OnSetting", "click InGameUI.OnMuteSoundSetting", "click InGameUI.OnAlarmButton");
        var screen = play.Screen();
        Assert.DoesNotContain("Functions/BgmOff", screen);
        Assert.Contains("Functions/SfxOff/Caption: (sfx off)", screen);
        Assert.Contains("Functions/AlarmOff/Caption: (alarm off)", screen);
        Assert.Equal(ConsentStatus.Revoked, EasyMobile.Notifications.DataPrivacyConsent);

        var popup = Play.Find<InGameUI>().SettingPopup;
        play.Run("click InGameUI.OnLanguageButton", "click InGameUI.OnKorean");
        Assert.Equal((int)StringTable.eLanguage.Korean, PlayerPrefs.GetInt("LANGUAGE"));
        Assert.Equal("터치하면 시작", SceneDirector.String.Get("UI", "START_AFTER_TOUCH"));
        Assert.Contains("ReadyUI/StartToTouch: 터치하면 시작", play.Screen());
        // The selection icon sits 32 units to the right of the chosen language's button.
        Assert.Equal(popup.KoreanButtonObject.transform.localPosition.x + 32, popup.SelectedLanguageIconObject.transform.localPosition.x);

        // Close steps back one level at a time: from the staff roll to the functions page with
        // Logout, then out of the popup.
        play.Run("click InGameUI.OnCloseSetting", "click InGameUI.OnStaffRollSetting");
        Assert.Contains("SettingPopup/StaffRoll: 하이하이", play.Screen());
        play.Run("click InGameUI.OnCloseSetting");
        Assert.Contains("Functions/Logout/Caption: [Logout]", play.Screen());
        play.Run("click InGameUI.OnCloseSetting");
        Assert.DoesNotContain("SettingPopup", play.Screen());

        // After two games and a restart, the music is not muted while the effect volume stays at
        // 0, so effect muting carries across games.
        play.Run("touch", "release", "wait 5", "click InGameUI.OnRestartGame", "wait 1", "touch", "release", "wait 5");
        Assert.False(Sound("CurrentBGM").mute);                     // the next game's music crossfades in unmuted
        Assert.Equal(0f, Sound("EffectSoundWithoutPosition").volume);
        // Toggling music mute twice leaves it unmuted and leaves effects off, so the two settings
        // are independent.
        play.Run("click InGameUI.OnSetting", "click InGameUI.OnMuteBGMSetting", "click InGameUI.OnMuteBGMSetting");
        Assert.False(Sound("CurrentBGM").mute);
        Assert.Equal(0f, Sound("EffectSoundWithoutPosition").volume);
        Assert.Contains("Functions/SfxOff/Caption: (sfx off)", play.Screen());
        play.Run("click InGameUI.OnCloseSetting");

        // Logout returns to Intro, removes the stored PLATFORM_ID, shuts down game services and
        // cancels pending notifications.
        play.Run("click InGameUI.OnSetting", "click InGameUI.OnLogoutButton", "click SceneDirector.OnYesByMessagePopup");
        Assert.Equal("Intro", Play.Scene);
        Assert.False(PlayerPrefs.HasKey("PLATFORM_ID"));
        Assert.False(GameServices.IsInitialized());
        Assert.Contains("[Notifications] Cancelled all pending local notifications", Host.Logs);
    }

    [Fact]
    public void CloudSaveAndLoadRoundTripTheSaveFileAndRestoreFindsNothingUnpaid()
    {
        using var play = new Play(RuntimePlatform.IPhonePlayer, user: "frank").Load("Intro");
        play.Run("wait 4", "click InGameUI.OnSetting", "click InGameUI.OnCloudLoadButton", "click SceneDirector.OnYesByMessagePopup");
        // Loading before any save fails because the cloud holds nothing for this user yet.
        Assert.Contains("MessagePopup/Message: Failed. Please try again.", play.Screen());   // nothing in the cloud yet

        play.Run("click SceneDirector.OnConfirmByMessagePopup", "click InGameUI.OnCloudSaveButton", "click SceneDirector.OnYesByMessagePopup");
        Assert.Contains("MessagePopup/Message: Done!", play.Screen());
        var cloud = File.ReadAllBytes(Path.Combine(play.DataPath, "CloudSaves", "frank", "HighHigh_Cloud_Save"));
        // The cloud copy must equal the local user file read as Unicode text, byte for byte.
        Assert.Equal(File.ReadAllText(Path.Combine(play.DataPath, "UserData_frank.txt"), Encoding.Unicode), Encoding.Unicode.GetString(cloud));

        var director = SceneDirector.Instance;
        // 50 coins are added and saved locally after the cloud save, so the load below must bring
        // back the saved 100.
        User.AddCoin(50);
        User.Save();
        play.Run("click SceneDirector.OnConfirmByMessagePopup", "click InGameUI.OnCloudLoadButton", "click SceneDirector.OnYesByMessagePopup");
        Assert.Equal(100, User.Coin);
        // Confirming reloads the Game scene with the loaded data, so a new director shows 100
        // coins.
        play.Run("click SceneDirector.OnConfirmByMessagePopup", "wait 1");
        Assert.NotSame(director, SceneDirector.Instance);           // the Game scene restarted with the loaded data
        Assert.Contains("HUD/Coin: 100", play.Screen());

        int characters = User.CharacterCount;
        play.Run("click InGameUI.OnSetting", "click InGameUI.OnPurchaseRestoreButton", "click SceneDirector.OnYesByMessagePopup");
        Assert.Contains("MessagePopup/Message: Restore failed.", play.Screen());
        // Restore with nothing bought fails and leaves the character count as it was.
        Assert.Equal(characters, User.CharacterCount);
    }

    [Fact]
    public void LeaderboardSignsInFirstAndReportsTheBestThenAchievementsUnlockByTheirRules()
    {
        using var play = new Play(RuntimePlatform.Android, user: "gina");
        // A stored PLATFORM_ID makes Intro skip sign-in, so game services are not initialized
        // until the leaderboard asks for them.
        PlayerPrefs.SetString("PLATFORM_ID", "gina");                // a returning player: Intro goes on without signing in
        play.Load("Intro").Run("wait 4");
        Assert.False(GameServices.IsInitialized());
        User.AddPlayRecord(12);
        User.AddCoin(60);                                           // 160 coins, 7 characters
        User.AddCharacter(eCharacterType.Pig);
        User.AddCharacter(eCharacterType.Ninja);

        play.Run("click InGameUI.OnLeaderBoard");
        int signIn = Host.Logs.IndexOf("[GameServices] Signed in as gina");
        int report = Host.Logs.IndexOf("[GameServices] ReportScore 12 to BEST_RECORDS");
        // Log positions prove the order: sign-in, then reporting the best of 12, then the
        // leaderboard UI; a missing report gives -1 and fails the second comparison.
        Assert.True(signIn >= 0 && signIn < report && report < Host.Logs.IndexOf("[GameServices] ShowLeaderboardUI"));
        Assert.DoesNotContain("LoadingScreen", play.Screen());

        play.Run("click InGameUI.OnAchivement");
        Assert.Contains("[GameServices] UnlockAchievement COIN_100", Host.Logs);
        Assert.Contains("[GameServices] UnlockAchievement FRIENDS_5", Host.Logs);
        // 160 coins unlock the 100-coin achievement but not the 200-coin one, and 7 characters
        // unlock FRIENDS_5.
        Assert.DoesNotContain("[GameServices] UnlockAchievement COIN_200", Host.Logs);
        Assert.Contains("[GameServices] ShowAchievementsUI", Host.Logs);
        Assert.Equal(0, Host.ErrorCount);
    }
}
