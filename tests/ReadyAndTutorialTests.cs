/*
 * Checks the Ready screen a new user sees, then walks the six tutorial steps into play. Both tests
 * start from an empty data folder, so the user is new: starting coins, both starting characters,
 * and no stored TUTORIAL flag until the last step.
 */
using UnityEngine;
using Xunit;

// Ready screen, tutorial.
public class ReadyAndTutorialTests
{
    [Fact]
    public void ReadyScreenShowsTheRecordsCoinsTitleAndStartLabel()
    {
        using var play = new Play().Load("Game");
        play.Run("wait 1.5");
        var screen = play.Screen();
        Assert.Contains("HUD/Coin: 100", screen);                   // CoinForNewUser for a new user
        Assert.Contains("HUD/BestFloor: BEST : 000F", screen);
        Assert.Contains("HUD/FloorGroup/Floor: 01", screen);
        Assert.Contains("ReadyUI/Title: [Title]", screen);
        Assert.Contains("ReadyUI/StartToTouch: Touch to start", screen);
        Assert.Equal(GameSceneDirector.eGameState.ReadyToGame, GameSceneDirector.GameState);
        var user = (SceneDirector.Instance as GameSceneDirector).User;
        // A new user already owns both Black and WhiteGirl.
        Assert.True(user.HasCharacter(eCharacterType.Black) && user.HasCharacter(eCharacterType.WhiteGirl));
    }

    [Fact]
    public void NewUserGoesThroughTheSixTutorialStepsIntoPlay()
    {
        using var play = new Play().Load("Game");
        // The user is not a veteran, so the first touch leads into the tutorial rather than a run.
        play.Run("wait 1", "touch", "release", "wait 1");
        Assert.Equal(GameSceneDirector.eGameState.Tutorial, GameSceneDirector.GameState);
        Assert.Contains("Tap to jump", play.Screen());

        play.Run("touch", "release", "wait 2");                    // Jump
        Assert.Contains("hold", play.Screen());
        // Holding for 1.5 s keeps the player crouched while the side attacker fires over them.
        play.Run("touch", "wait 1.5", "release", "wait 3");        // Down: the side attacker fires over the player
        play.Run("touch", "release", "touch", "release", "wait 2"); // ReadyToSideMove: jump to 3F (a double tap moves on once)
        Assert.Contains("Swipe left or right", play.Screen());
        play.Run("swipe left", "wait 1", "swipe right", "wait 1", "swipe right", "wait 1"); // SideMove: the two coins
        Assert.Contains("Swipe down", play.Screen());
        play.Run("swipe down", "wait 1");                          // DownJump
        Assert.Contains("floor 2,", play.Screen());
        play.Run("touch", "release", "wait 1");                    // ReadyToTutorialEnd

        Assert.Equal(GameSceneDirector.eGameState.PlayingGame, GameSceneDirector.GameState);
        Assert.Contains("Notifying: Climb to 100F!", play.Screen());
        Assert.Equal(1, PlayerPrefs.GetInt("TUTORIAL"));
        // 102 is the 100 starting coins plus the two coins taken in the SideMove step.
        Assert.Equal(102, (SceneDirector.Instance as GameSceneDirector).User.Coin);
        foreach (var coin in UnityEngine.Hosting.Host.FindAll<Coin>())    // on the floors the level numbers 3F, 6F, 9F
            Assert.Equal(0, (Mathf.RoundToInt((coin.transform.position.y - 0.75f + 4f) / 2f) + 1) % 3);
    }
}
