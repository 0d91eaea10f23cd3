/*
 * Checks persistence. User data must survive a restart on the desktop through PlayerPrefs and on
 * Android through a per-user file that does not show its keys. That file must not load under
 * another user's key. The cloud saver must write for the signed-in user, and the Game scene's
 * level data must load and allow reordering and copying. Restart saves PlayerPrefs and resets the
 * host while keeping the Play's data folder, so the next Load reads what the last run wrote. The
 * level test reads private fields by reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// Save data and the cloud saver, level data.
public class SaveDataAndLevelDataTests
{
    private static UserData User => (SceneDirector.Instance as GameSceneDirector).User;

    // The example quits (PlayerPrefs saved) and starts again with the same data folder.
    private static void Restart(Play play)
    {
        // Saving before the reset keeps this run's prefs in the data folder that the next Load
        // reads.
        PlayerPrefs.Save();
        Host.Reset();
        play.Load("Game");
    }

    [Theory]
    [InlineData(RuntimePlatform.LinuxEditor)]
    [InlineData(RuntimePlatform.Android)]
    public void PlayedRunIsKeptAfterARestartWithTheSameData(RuntimePlatform platform)
    {
        using var play = new Play(platform).Load("Game");
        // The first Start gives the new-user bonus; marking the tutorial played and saving lets
        // the run after the restart start on touch.
        play.Run("wait 0.1");                            // Start gives the new user's bonus
        User.PlayedTutorial = true;                      // a user who has played the tutorial
        User.Save();
        Restart(play);
        play.Run("wait 1", "touch", "release", "wait 1", "swipe right", "wait 1", "touch", "release", "wait 20");   // round the stone over the start
        Assert.Equal(GameSceneDirector.eGameState.GameOver, GameSceneDirector.GameState);
        int best = User.BestRecord, coin = User.Coin;

        Restart(play);
        play.Run("wait 1.5");
        Assert.Contains($"HUD/BestFloor: BEST : {best:000}F", play.Screen());
        Assert.Contains($"HUD/Coin: {coin}", play.Screen());
        // One finished run gives a PlayCount of 1 and a TotalFloor equal to the best floor
        // reached.
        Assert.Equal((1u, (uint)best, true), (User.PlayCount, User.TotalFloor, User.PlayedTutorial));
        Assert.True(best > 1 && User.HasCharacter(eCharacterType.WhiteGirl));
        string file = Path.Combine(play.DataPath, "UserData_EdgeMob.txt");
        // On Android the data goes to UserData_EdgeMob.txt and BEST_RECORD is absent from
        // PlayerPrefs; on the desktop it is the reverse.
        Assert.Equal(platform == RuntimePlatform.Android, File.Exists(file));
        Assert.Equal(platform != RuntimePlatform.Android, PlayerPrefs.HasKey("BEST_RECORD"));
    }

    [Fact]
    public void UserFileRoundTripsEncryptedAndAnotherUsersKeyLogsTheError()
    {
        using var play = new Play(RuntimePlatform.Android);
        var table = new UserDataTable("alice", false);
        table.SetInt("COIN", 7);
        table.SetString("NAME", "worm");
        table.Save();
        string text = File.ReadAllText(table.SaveFilePath, Encoding.Unicode);
        // Key names do not appear in the saved text.
        Assert.DoesNotContain("COIN", text);

        var loaded = new UserDataTable("alice", false);
        loaded.Load();
        Assert.Equal(7, loaded.GetInt("COIN"));
        Assert.Equal("worm", loaded.GetString("NAME"));

        var other = new UserDataTable("bob", false);
        // Loading one user's text into another user's table fails: the error is logged, and unset
        // keys read as 0 and the empty string.
        other.LoadFromString(text);
        Assert.False(other.HasKey("COIN"));
        Assert.Equal((0, ""), (other.GetInt("COIN"), other.GetString("NAME")));   // unset keys read as in PlayerPrefs
        Assert.Contains(Host.Logs, l => l.StartsWith("[Error] [UserDataTable::LoadFromString]Execption"));
    }

    [Fact]
    public void CloudSaverWritesTheBytesForTheSignedInUser()
    {
        using var play = new Play(RuntimePlatform.Android, "alice").Load("Intro");
        play.Run("wait 2");                              // signed in, in Game
        var bytes = new byte[] { 1, 2, 3 };
        AsyncCloudSaver.RequestToSave("HighHigh_Cloud_Save", bytes);
        play.Run("wait 0.1");
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(play.DataPath, "CloudSaves", "alice", "HighHigh_Cloud_Save")));
        Assert.Contains("[AsyncCloudSave::Save]SUCCESS", Host.Logs);
        // The saver writes the bytes under the signed-in user's CloudSaves folder and afterwards
        // leaves no AsyncCloudSaver component behind.
        Assert.Null(Play.Find<AsyncCloudSaver>());
    }

    [Fact]
    public void GameLoadsTheEncryptedLevelDataAndItsEditingCallsWork()
    {
        using var play = new Play().Veteran().Load("Game");
        const BindingFlags privateInstance = BindingFlags.Instance | BindingFlags.NonPublic;
        var level = typeof(GameSceneDirector).GetField("_level", privateInstance).GetValue(SceneDirector.Instance);
        var data = (LevelData)typeof(LevelController).GetField("_levelData", privateInstance).GetValue(level);
        Assert.Equal(0, Host.ErrorCount);
        var types = data.LevelGroupList.SelectMany(g => g.LevelObjectList).Select(i => i.Type).Distinct();
        // Every object type except the enum's first value appears at least once in the level data.
        Assert.Equal(System.Enum.GetValues<eLevelObjectType>().Skip(1), types.OrderBy(t => t));

        var (first, second) = (data.LevelGroupList[0], data.LevelGroupList[1]);
        // Moving first down puts second at the top, so moving second up has no effect and the
        // order becomes second, first.
        data.ChangeIndex(first, false);
        data.ChangeIndex(second, true);                  // already first: stays
        Assert.Equal(new[] { second, first }, data.LevelGroupList.Take(2));
        data.AddCopiedInfo(first);
        var copy = data.LevelGroupList.Last();
        // The copy is appended last as a new group with the same description and its own object
        // instances, and its ShowRatio total matches to 3 decimals.
        Assert.True(copy != first && copy.Description == first.Description && copy.LevelObjectList[0] != first.LevelObjectList[0]);
        Assert.Equal(first.LevelObjectList.Sum(i => i.ShowRatio), copy.TotalSumedShowRatio(), 3);

        var (a, b) = (copy.LevelObjectList[0], copy.LevelObjectList[1]);
        // Moving b up swaps it with a inside the copied group.
        copy.ChangeIndex(b, true);
        Assert.Equal(new[] { b, a }, copy.LevelObjectList.Take(2));
    }
}
