/*
 * Checks the daily gift and the rewarded ad on the game-over screen, reusing TimeProxy and Die
 * through using static. The gift test writes an Android user file into the data folder before Load
 * and grants notification consent, so a gift can schedule its notification. The ad test uses a
 * desktop veteran with no coins, so the New character button falls back to the ad offer.
 */
using System;
using System.IO;
using EasyMobile;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;
using static GameOverBackReviewLineTests;

// Daily gift through the time server, rewarded ad.
public class GiftAndAdTests
{
    [Fact]
    public void GiftGivesCoinsWhenDueElseTheTimeLeftAndBadNetworkWithoutTheServer()
    {
        using var time = new TimeProxy();
        using var play = new Play(RuntimePlatform.Android);
        Directory.CreateDirectory(play.DataPath);
        var data = new UserDataTable("EdgeMob", false);
        data.SetInt("TUTORIAL", 1);
        // A reward time one hour in the past, stored as file time text, makes the gift due;
        // TUTORIAL 1 skips the tutorial.
        data.SetString("REWARD_COIN_TIME", DateTime.UtcNow.AddHours(-1).ToFileTimeUtc().ToString());
        data.Save();
        EasyMobile.Notifications.GrantDataPrivacyConsent();
        play.Load("Game");
        Die(play);
        play.Run("wait 1.6", "click InGameUI.OnGiftBox", "wait 0.5");

        int coins = Game.User.Coin;
        Assert.InRange(coins, 10, 30);
        Assert.Contains("BonusCoinPopup/Message: Here is your gift!", play.Screen());
        Assert.Contains($"GameOverUI/Coin: {coins}", play.Screen());
        Assert.Single(StandIn.ScheduledNotifications);
        // After a gift, the remaining time measured in ticks from now must lie between 5.9 and 6
        // hours.
        Assert.InRange(Game.User.RemainTimeToRewardCoin(DateTime.UtcNow.ToFileTimeUtc()), TimeSpan.FromHours(5.9).Ticks, TimeSpan.FromHours(6).Ticks);

        play.Run("click InGameUI.OnConfirmBonusCoinPopup", "click InGameUI.OnGiftBox", "wait 0.5");
        // A second press before the gift is due offers an ad instead, and the coin count stays the
        // same.
        Assert.Contains("MessagePopup/Message: The next gift is not ready yet. Watch an ad for coins?", play.Screen());
        Assert.Matches(@"GameOverUI/GiftTime: 05 : 59 : \d\d", play.Screen());
        Assert.Equal(coins, Game.User.Coin);

        // The server is stopped while http_proxy still points at it, so the next time request
        // fails and the network error popup appears.
        time.Server.Dispose();
        play.Run("click SceneDirector.OnNoByMessagePopup", "click InGameUI.OnGiftBox", "wait 0.5");
        Assert.Contains("MessagePopup/Message: Network error. Please check your connection.", play.Screen());
    }

    [Fact]
    public void AdGivesCoinsOncePerSceneAlsoFromTheNewCharacterButton()
    {
        using var time = new TimeProxy();
        using var play = new Play().Veteran();
        PlayerPrefs.SetInt("COIN", 0);
        play.Load("Game");
        Die(play);
        play.Run("wait 1.6", "click InGameUI.OnNewCharacter");
        Assert.Contains("CoinsNeeded: 100", play.Screen());
        Assert.Contains("MessagePopup/Message: Not enough coins. Watch an ad for coins?", play.Screen());

        play.Run("click SceneDirector.OnYesByMessagePopup");
        int coins = Game.User.Coin;
        Assert.InRange(coins, 10, 20);
        var screen = play.Screen();
        Assert.Contains("BonusCoinPopup/Message: Thanks for watching! Here are your coins.", screen);
        Assert.Contains($"HUD/Coin: {coins}", screen);
        Assert.Contains($"GameOverUI/Coin: {coins}", screen);
        // The coins still needed drop by the ad reward: for example, 15 coins leaves 85 of the
        // 100.
        Assert.Contains($"CoinsNeeded: {100 - coins}", screen);
        // The desktop PlayerPrefs file stores each int as a pair of the type tag i and the value
        // in text.
        Assert.Contains($"\"COIN\":[\"i\",\"{coins}\"]", File.ReadAllText(Path.Combine(play.DataPath, "PlayerPrefs.json")));

        play.Run("click InGameUI.OnConfirmBonusCoinPopup", "click InGameUI.OnAdvertisement");
        // A second ad in the same scene is refused and adds no coins.
        Assert.Contains("MessagePopup/Message: You can watch an ad only once per game.", play.Screen());
        Assert.Equal(coins, Game.User.Coin);
    }
}
