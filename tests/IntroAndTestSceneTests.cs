/*
 * Covers the Intro scene and the Test scene: the timed hand-off to Game, the back key, platform
 * sign-in success and failure, and the Test scene's player. The outcome of sign-in follows the
 * user given to Play: a name signs in as that user, and none fails.
 */
using System.Linq;
using EasyMobile;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// Intro and sign-in, test scene.
public class IntroAndTestSceneTests
{
    [Fact]
    public void EditorIntroPlaysItsSoundThenLoadsGameAfterAboutThreeSeconds()
    {
        using var play = new Play().Load("Intro");
        // At 2.5 s Intro is still active, and by 3.5 s Game has loaded, which brackets the
        // hand-off at about three seconds.
        play.Run("wait 2.5");
        Assert.Equal("Intro", Play.Scene);
        Assert.Contains(Host.FindAll<AudioSource>(), a => a.LastOneShot?.name == "EdgeMob");
        play.Run("wait 1");
        Assert.Equal("Game", Play.Scene);
    }

    [Fact]
    public void BackKeyQuitsTheIntro()
    {
        using var play = new Play().Load("Intro");
        play.Run("wait 0.5", "back");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void SignInSuccessStoresThePlatformIdAndTheNextStartSkipsSignIn()
    {
        using var play = new Play(RuntimePlatform.Android, "alice").Load("Intro");
        play.Run("wait 2");
        Assert.Equal("Game", Play.Scene);
        Assert.Equal("alice", PlayerPrefs.GetString("PLATFORM_ID"));

        Host.Reset();
        // With no signed-in user any sign-in would fail, so reaching Game without any GameServices
        // log shows the stored id was used.
        StandIn.SignedInUser = null;                    // with the saved id no sign-in is asked
        play.Load("Intro").Run("wait 2");
        Assert.Equal("Game", Play.Scene);
        Assert.DoesNotContain(Host.Logs, l => l.StartsWith("[GameServices]"));
    }

    [Fact]
    public void SignInFailureShowsTheLoginPopupWhoseConfirmQuits()
    {
        using var play = new Play(RuntimePlatform.Android).Load("Intro");
        play.Run("wait 2");
        var screen = play.Screen();
        Assert.Contains("MessagePopup/Message: Google Play Games / Sign-in failed. The game will close.", screen);
        Assert.Contains("Waiting: Signing in...", screen);
        Assert.False(PlayerPrefs.HasKey("PLATFORM_ID"));
        play.Run("click SceneDirector.OnConfirmByMessagePopup");
        Assert.True(Host.QuitRequested);
        // Confirm requests quit but does not leave Intro.
        Assert.Equal("Intro", Play.Scene);
    }

    [Fact]
    public void TestSceneEdgePlayerGetsTestStartAndCrouchesThenJumps()
    {
        using var play = new Play().Load("Test");
        int started = 0;
        // The observer is added after Load but before the first wait, so the TestStart sent during
        // the first frames is counted exactly once.
        SceneDirector.Notification.AddObserver(Notifications.TestStart, (id, p) => started++);
        play.Run("wait 0.5");
        Assert.Equal(1, started);
        Assert.Equal(eCharacterType.Edge, Play.Player.CharacterType);
        float y = Play.Player.transform.position.y;

        // Holding a touch puts the player into Jumpready; releasing jumps and raises y above the
        // starting height.
        play.Run("touch", "wait 0.2");
        Assert.Equal(eStateId.Jumpready, Play.Player.StateCode);
        play.Run("release", "wait 0.2");
        Assert.Equal(eStateId.Jump, Play.Player.StateCode);
        Assert.True(Play.Player.transform.position.y > y);
    }
}
