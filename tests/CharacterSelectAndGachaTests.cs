/*
 * Drives the character select screen and the gacha through Play with scripted clicks and waits.
 * Each test checks the result in the text of Play.Screen, in the player and in the saved data. The
 * last test calls GachaCharacter directly and checks its weights by counting duplicates over 2000
 * draws.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// Character select and gacha.
public class CharacterSelectAndGachaTests
{
    /// <summary>
    /// A new UserData on each call, and Load reads the saved state, so a check sees what was
    /// written to PlayerPrefs rather than what a director holds in memory.
    /// </summary>
    private static UserData User()
    {
        var user = new UserData();
        user.Load();
        return user;
    }

    [Fact]
    public void CharacterSelectShowsTheGridThenBuysStartsAndRandomizes()
    {
        using var play = new Play().Veteran().Load("Game");
        play.Run("wait 1");
        var user = (SceneDirector.Instance as GameSceneDirector).User;
        // After Clear on Black and a save, the only button with its medal shown must be Black's.
        user.Clear(eCharacterType.Black);
        user.Save();
        play.Run("click InGameUI.OnSelectCharacter", "wait 1");
        var screen = play.Screen();
        Assert.Contains("Collected: 5", screen);
        Assert.Contains("Total: 18", screen);
        var portraits = Regex.Matches(screen, @"Portrait: \[(\w+)\]").Select(m => m.Groups[1].Value);
        // The first seven portraits are the five owned characters, then locked ones named with
        // _GRAY, out of 18 in all.
        Assert.Equal(new[] { "Edge", "Black", "BlackGirl", "White", "WhiteGirl", "Hitter_GRAY", "Pierrot_GRAY" }, portraits.Take(7));
        Assert.Equal(eCharacterType.Black, Host.FindAll<CharacterSelectButton>().Single(b => b.MedalObject.activeSelf).Type);

        play.Run("click CharacterSelectButton.OnSelect 7", "click CharacterSelectUI.OnGameStart", "wait 1");   // locked Pierrot, unpaid
        screen = play.Screen();
        Assert.Contains("Name: Pierrot", screen);
        Assert.Contains("Character: Pierrot(Clone) (GraySprite", screen);
        // Starting with a locked character asks for a purchase. While it is unpaid, Pierrot stays
        // gray, the failure message shows and nothing is saved.
        Assert.Contains("Message: The purchase failed.", screen);
        Assert.Contains("StartButton/Caption: [Start]", screen);
        Assert.False(User().HasCharacter(eCharacterType.Pierrot));

        // From here on, the store answers purchases as paid, so the same start unlocks Pierrot.
        EasyMobile.StandIn.AnswerPurchasesAsPaid(true);
        play.Run("click SceneDirector.OnConfirmByMessagePopup", "click CharacterSelectUI.OnGameStart", "wait 1");
        Assert.Contains("Message: Thank you! Your new friend is unlocked.", play.Screen());
        play.Run("click SceneDirector.OnConfirmByMessagePopup", "wait 1");
        screen = play.Screen();
        Assert.Contains("Collected: 6", screen);
        // Pierrot now counts as collected and is drawn with the default sprite instead of gray.
        Assert.Contains("Character: Pierrot(Clone) (Sprites-Default)", screen);
        play.Run("click CharacterSelectUI.OnGameStart", "wait 1");
        Assert.Equal(eCharacterType.Pierrot, Play.Player.CharacterType);
        Assert.Equal(eCharacterType.Pierrot, User().SelectedCharacter);

        play.Run("click InGameUI.OnSelectCharacter", "wait 1", "click CharacterSelectUI.OnRandomSelection", "wait 1");
        // Random selection is saved as a mode, and it picks an owned character other than the
        // current Pierrot.
        Assert.True(User().IsRandomCharacterSelectionMode());
        Assert.NotEqual(eCharacterType.Pierrot, Play.Player.CharacterType);
        Assert.True(User().HasCharacter(Play.Player.CharacterType));
        // Leaving with back keeps the Game scene, and the whole sequence must log no errors.
        play.Run("click InGameUI.OnSelectCharacter", "wait 1", "back", "wait 1");
        Assert.Equal("Game", Play.Scene);
        Assert.Equal(0, Host.ErrorCount);
    }

    [Fact]
    public void GachaTakesTheCoinsAndShowsTheNewCharacterThenPlays()
    {
        using var play = new Play();
        PlayerPrefs.SetInt("COIN", 100);
        // 100 coins pay for exactly one draw, since the balance ends at 0. Seven seconds let the
        // draw's show finish.
        play.Load("Gacha").Run("wait 7");
        var user = User();
        Assert.Equal(0, user.Coin);
        Assert.Equal(2, user.CharacterCount);
        // Besides Edge, exactly one character is owned, the drawn one; Single throws otherwise.
        var type = System.Enum.GetValues<eCharacterType>().Single(t => t != eCharacterType.Edge && user.HasCharacter(t));
        var record = GameData.CharacterInfo(type);
        var screen = play.Screen();
        Assert.Contains("Name: " + SceneDirector.String.Get("Character", record.GetFieldData<string>("CharacterName")), screen);
        Assert.Contains("Skill: " + SceneDirector.String.Get("Character", record.GetFieldData<string>("SkillDesc")), screen);
        Assert.Contains("Speech: " + SceneDirector.String.Get("Character", record.GetFieldData<string>("Speech")), screen);
        // The shown character is a clone of the record's Look resource, matched by file name.
        Assert.Contains("Character: " + System.IO.Path.GetFileName(record.GetResourcePath("Look")) + "(Clone)", screen);

        play.Run("click CharacterSelectUI.OnPlayInGachaScene", "wait 1");     // no coins to try again
        Assert.Equal("Game", Play.Scene);
        Assert.Equal(type, Play.Player.CharacterType);
    }

    [Fact]
    public void DuplicateShowsTheFailureAndCheersUpWithCoinsThenTryAgainReloads()
    {
        using var play = new Play();
        // With every character owned, any draw is a duplicate. 200 coins pay for two draws.
        foreach (var type in System.Enum.GetValues<eCharacterType>()) PlayerPrefs.SetInt("CHARACTER_" + type, 1);
        PlayerPrefs.SetInt("COIN", 200);
        play.Load("Gacha").Run("wait 7");
        var screen = play.Screen();
        Assert.Contains("Speech: Hi again! We have met before.", screen);
        Assert.Contains("Skill: You already have this friend.", screen);
        Assert.Equal(100, User().Coin);

        play.Run("click CharacterSelectUI.OnCloseInGachaScene", "wait 1");
        int bonus = User().Coin - 100;
        // Closing after a duplicate adds between 5 and 15 coins, and the bonus popup shows that
        // amount.
        Assert.InRange(bonus, 5, 15);
        Assert.Contains("BonusCoinPopup/Coins: " + bonus, play.Screen());
        play.Run("click GachaSceneDirector.OnConfirmedBonusCoinPopup", "wait 1");
        Assert.Contains("Try once more?", play.Screen());
        play.Run("click SceneDirector.OnYesByMessagePopup", "wait 1.5");   // the next draw
        Assert.Equal("Gacha", Play.Scene);
        // Trying again loads Gacha once more and takes another 100, which leaves only the bonus.
        Assert.Equal(bonus, User().Coin);
    }

    [Fact]
    public void DrawWeighsNewCharactersByGachaRateAndOwnedOnesByDuplicatedGachaRate()
    {
        using var play = new Play().Load("CharacterSelect");
        var broke = User();
        // With no coins, GachaCharacter draws nothing: it returns Edge with isNew false and adds
        // no character.
        Assert.Equal(eCharacterType.Edge, broke.GachaCharacter(out bool isNew));   // no coins: nothing
        Assert.False(isNew);
        Assert.Equal(1, broke.CharacterCount);

        // Edge plus these four make five owned of the 18, which leaves 13 new.
        foreach (var type in new[] { eCharacterType.Black, eCharacterType.BlackGirl, eCharacterType.White, eCharacterType.WhiteGirl })
            PlayerPrefs.SetInt("CHARACTER_" + type, 1);
        // About 207 duplicates are expected. The band of 150 to 270 leaves room for random spread.
        int duplicates = 0;
        for (int i = 0; i < 2000; ++i)
        {
            var user = User();
            // Each draw starts from freshly loaded data, given exactly the price of one new
            // character.
            user.AddCoin(GameData.BM.CoinForNewCharacter);
            user.GachaCharacter(out isNew);
            if (!isNew) ++duplicates;
        }
        Assert.InRange(duplicates, 150, 270);    // 5 owned x 3 against 13 new x 10: 10.3% of 2000
    }
}
