/*
 * Drives the Game scene through a Play run to check game over, the back key, the review popup with
 * the easter egg page, and the best-record line. The helpers are internal static so other test
 * classes can reach them with a using static import. Game casts the current director. TimeProxy
 * points http_proxy at a loopback time server for the life of a using block. Die starts a run and
 * steps frames until the state becomes GameOver. Each test seeds PlayerPrefs before Load, then
 * types commands and reads the Screen text.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// Game over, back key, review popup and easter egg, best-record line.
public class GameOverBackReviewLineTests
{
    /// <summary>
    /// The as cast gives null once the active director is not a GameSceneDirector, as after moving
    /// to CharacterSelect or Gacha, so read it only while Game is loaded.
    /// </summary>
    internal static GameSceneDirector Game => SceneDirector.Instance as GameSceneDirector;

    // The time server on loopback, reached through http_proxy while the test runs (game over asks it).
    internal sealed class TimeProxy : IDisposable
    {
        public readonly TimeServer.Server Server = new TimeServer.Server(0);
        /// <summary>
        /// The proxy address is built from Server.Port rather than from the 0 passed to the
        /// constructor.
        /// </summary>
        public TimeProxy() => Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.Port);
        /// <summary>
        /// The variable is cleared after the server stops, so later tests do not route requests to
        /// a closed port.
        /// </summary>
        public void Dispose() { Server.Dispose(); Environment.SetEnvironmentVariable("http_proxy", null); }
    }

    // Starts the run and does nothing until the poison river ends it.
    internal static void Die(Play play)
    {
        play.Run("wait 1", "touch", "release");
        // The loop is capped at 1800 frames, so a run that never ends fails on the assert below
        // instead of hanging the suite.
        for (int i = 0; i < 30 * 60 && GameSceneDirector.GameState != GameSceneDirector.eGameState.GameOver; i++) Host.Frame();
        Assert.Equal(GameSceneDirector.eGameState.GameOver, GameSceneDirector.GameState);
    }

    [Fact]
    public void GameOverRecordsTheRunShowsTheUIAndItsButtonsLeave()
    {
        using var time = new TimeProxy();
        using var play = new Play().Veteran();
        // A stored count of 5 makes this the sixth play, which the checks below tie to the cloud
        // button instead of the gift button and to a saved count of 6.
        PlayerPrefs.SetInt("PLAY_COUNT", 5);
        play.Load("Game");
        Die(play);
        // Right at GameOver the game-over root is still inactive; it only shows after the 1.6 s
        // wait below.
        Assert.False(Game.GameUI.GameOverUI._rootObject.activeSelf);
        Assert.DoesNotContain(Host.FindAll<AudioSource>(), a => a.isPlaying);   // BGM stopped

        play.Run("wait 1.6");
        var screen = play.Screen();
        Assert.Contains("GameOverUI/Coin: 100", screen);
        Assert.Contains("GameOverUI/LastFloor: 1", screen);
        Assert.Contains("GameOverUI/BestRecord: BEST : 001F", screen);
        Assert.Contains("HUD/BestFloor: BEST : 001F", screen);                  // ChangedBestRecord
        // The pattern accepts an hour of 05 or 06 with any minutes and seconds, so the check does
        // not depend on the exact moment of the run.
        Assert.Matches(@"GameOverUI/GiftTime: 0[56] : \d\d : \d\d", screen);
        Assert.Contains("GameOverUI/CloudButton", screen);                      // 6th play: cloud, no gift
        Assert.DoesNotContain("GameOverUI/GiftButton", screen);
        Assert.Contains("NewCharacterButton/Ready: NEW!", screen);
        Assert.Contains(Host.FindAll<AudioSource>(), a => a.isPlaying && a.clip.name == "GameOver");
        // The u suffixes match the unsigned PlayCount and TotalFloor; dying on the first floor
        // gives a TotalFloor of 1 and a best of 1.
        Assert.Equal((6u, 1u, 1), (Game.User.PlayCount, Game.User.TotalFloor, Game.User.BestRecord));
        Assert.Equal(6, PlayerPrefs.GetInt("PLAY_COUNT"));

        // Restart reloads Game into ReadyToGame rather than starting a run at once.
        play.Run("click InGameUI.OnRestartGame", "wait 0.5");
        Assert.Equal(("Game", GameSceneDirector.eGameState.ReadyToGame), (Play.Scene, GameSceneDirector.GameState));
        Die(play);
        play.Run("wait 1.6", "click InGameUI.OnSelectCharacter");
        Assert.Equal("CharacterSelect", Play.Scene);

        play.Load("Game");
        Die(play);
        // The 100 coins shown on the game-over screen are enough, so a confirm popup appears, and
        // Yes moves to the Gacha scene.
        play.Run("wait 1.6", "click InGameUI.OnNewCharacter");
        Assert.Contains("MessagePopup/Message: Draw a new friend? (Coins: 100)", play.Screen());
        play.Run("click SceneDirector.OnYesByMessagePopup", "wait 0.5");
        Assert.Equal("Gacha", Play.Scene);
        // ErrorCount covers the whole test, across all three scene changes.
        Assert.Equal(0, Host.ErrorCount);
    }

    [Fact]
    public void BackKeyAsksToQuitWhenReadyAndRestartsWhilePlaying()
    {
        using var play = new Play().Veteran().Load("Game");
        play.Run("wait 1", "touch", "release", "wait 1");
        // The director is kept so NotSame can show that the back key during play loaded a new
        // instance of the scene.
        var playing = SceneDirector.Instance;
        Assert.Equal(GameSceneDirector.eGameState.PlayingGame, GameSceneDirector.GameState);

        play.Run("back", "wait 0.5");
        Assert.NotSame(playing, SceneDirector.Instance);
        Assert.Equal(GameSceneDirector.eGameState.ReadyToGame, GameSceneDirector.GameState);

        // In ReadyToGame, back only asks; QuitRequested stays false until Yes is clicked.
        play.Run("back");
        Assert.Contains("MessagePopup/Message: Quit the game?", play.Screen());
        Assert.False(Host.QuitRequested);
        play.Run("click SceneDirector.OnYesByMessagePopup");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void ReviewPopupOpensRejectsAndConfirmsAndTheEasterEggPageOpensAndCloses()
    {
        using var play = new Play().Veteran();
        PlayerPrefs.SetInt("GIFT_OPEN_COUNT", 10);
        // These keys are set before Load so the Ready screen sees them at start; together with the
        // gift count they make the easter egg button show and the review popup open on touch.
        foreach (var who in new[] { "BLACK", "BLACKGIRL", "WHITE", "WHITEGIRL" }) PlayerPrefs.SetInt($"EASTER_EGG_{who}_DOWN_ON_22F", 1);
        play.Load("Game");
        play.Run("wait 1.5", "click InGameUI.OnEasterEgg", "wait 1");
        Assert.Contains("ReadyUI/EasterEggButton", play.Screen());
        Assert.Contains("EasterEggPage/Caption: (easter egg page)", play.Screen());
        play.Run("click InGameUI.OnCloseEasterEgg", "wait 1.5");
        Assert.DoesNotContain("EasterEggPage", play.Screen());

        // With these settings a touch opens the review popup instead of starting the run, so the
        // state stays ReadyToGame.
        play.Run("touch", "release", "wait 0.5");
        Assert.Contains("ReviewPopup/Caption", play.Screen());
        Assert.Equal(GameSceneDirector.eGameState.ReadyToGame, GameSceneDirector.GameState);
        play.Run("click InGameUI.OnReviewRejected");
        Assert.DoesNotContain("ReviewPopup", play.Screen());

        // Storing a file time one day in the past makes the popup due again after the rejection
        // above.
        PlayerPrefs.SetString("NEXT_TIME_TO_REVIEW_POPUP", DateTime.Now.AddDays(-1).ToFileTimeUtc().ToString());
        play.Run("touch", "release", "wait 0.5", "click InGameUI.OnReviewConfirmed");
        Assert.Contains("[Application] OpenURL https://play.google.com/store/apps/details?id=com.Privovio.HighHigh2&hl=ko", Host.Logs);
        // Confirming stores REVIEW_CONFIRMED as 1 and logs the store page opened through OpenURL.
        Assert.Equal(1, PlayerPrefs.GetInt("REVIEW_CONFIRMED"));
        Assert.DoesNotContain("ReviewPopup", play.Screen());
    }

    [Fact]
    public void BestRecordLineShowsAtTheBestFloorsHeightAtGameOver()
    {
        using var time = new TimeProxy();
        using var play = new Play().Veteran();
        // With a stored best of 5, the line is expected at floor 5.
        PlayerPrefs.SetInt("BEST_RECORD", 5);
        play.Load("Game");
        play.Run("wait 1");
        // No line exists before game over.
        Assert.Null(Play.Find<BestRecordLine>());
        Die(play);
        play.Run("wait 0.1");
        var line = Play.Find<BestRecordLine>();
        Assert.Contains("BestRecordLine: ----------------- BEST : 5F -----------------", play.Screen());
        // Floor 5's world height at x 0 is projected through the camera, and only the screen y is
        // compared, to 2 decimal places.
        var at = Game.LinkedMainCamera.WorldToScreenPoint(new Vector3(0, Game.GetFloorHeight(5), 0));
        Assert.Equal(at.y, line.transform.position.y, 2);
    }
}
