/*
 * Each test starts a veteran run in the Game scene and drives it with scripted touches, swipes,
 * clicks and waits through Play.Run. Results are checked in the text of Play.Screen, in the
 * player's state and floor, in the director's game state and in the saved coins. Spawn places
 * copies of the game's prefabs at fixed coordinates. PlayingOnBareFloor hides the generated floors
 * above the start, so that those copies form the whole layout a hazard test meets.
 */
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// Climb, coins, hazards, stage clear. The level is the seeded one of Play; hazard tests
// put the game's own prefabs where the player is.
public class ClimbTests
{
    /// <summary>
    /// Null when the current scene director is not a GameSceneDirector, so the tests read it only
    /// after Game is loaded.
    /// </summary>
    private static GameSceneDirector Director => SceneDirector.Instance as GameSceneDirector;

    private static Play Playing()
    {
        var play = new Play().Veteran().Load("Game");
        // One second for the scene to load, then a touch and release, then half a second before
        // the test's own steps begin.
        play.Run("wait 1", "touch", "release", "wait 0.5");
        return play;
    }

    // The generated floors above 1F make way for the test's own layout.
    private static Play PlayingOnBareFloor()
    {
        var play = Playing();
        // Iterating a Transform visits its direct children. Floors at or below y = -3 stay active,
        // so the player keeps the floor it stands on while everything above is left to the spawned
        // prefabs.
        foreach (Transform floor in Director.LevelRootObject.transform) if (floor.position.y > -3f) floor.gameObject.SetActive(false);
        return play;
    }

    private static GameObject Spawn(string path, float x, float y)
    {
        // Instantiate copies the loaded prefab, so moving the copy leaves the resource itself
        // unchanged for later loads.
        var spawned = Object.Instantiate(Resources.Load<GameObject>(path));
        spawned.transform.position = new Vector3(x, y, 0);
        return spawned;
    }

    [Fact]
    public void HopJumpAndDropMoveBetweenGeneratedFloors()
    {
        using var play = Playing();
        // Counted before the climb, so the later count shows that floors were generated as the
        // player rose.
        int floorsBefore = Director.LevelRootObject.GetComponentsInChildren<BoxCollider2D>().Length;
        float cameraBefore = Director.LinkedMainCamera.transform.position.y;

        play.Run("swipe right", "wait 1", "touch", "release", "wait 1.5");  // 2F has a gap over the start
        Assert.Contains("Floor: 02", play.Screen());
        Assert.Contains("floor 2, state Idle", play.Screen());
        Assert.True(Director.LevelRootObject.GetComponentsInChildren<BoxCollider2D>().Length > floorsBefore);
        Assert.True(Director.LinkedMainCamera.transform.position.y > cameraBefore + 0.5f);

        play.Run("swipe down", "wait 1.5");
        Assert.Contains("floor 1, state Idle", play.Screen());
    }

    [Fact]
    public void DropFromAcrossTwoFloorsLeavesBothSolid()
    {
        using var play = PlayingOnBareFloor();
        // Two small floors 2.4 apart at y = -2 leave a gap under x = 0. After the drop from them,
        // both colliders must be enabled again.
        var floors = new[] { Spawn("Prefabs/LevelObjects/SmallFloor", -1.2f, -2f), Spawn("Prefabs/LevelObjects/SmallFloor", 1.2f, -2f) };
        play.Run("touch", "release", "wait 1.2", "swipe down", "wait 1.5");
        Assert.Contains("floor 1, state Idle", play.Screen());
        Assert.All(floors, floor => Assert.True(floor.GetComponent<BoxCollider2D>().enabled));
    }

    [Fact]
    public void TouchedCoinGoesToTheHudPopupAndSaveData()
    {
        using var play = Playing();
        // y = -3.6 puts the coin where the started player stands, so it is picked up without a
        // move, and the 100 starting coins become 101.
        Spawn("Prefabs/Item/Coin", 0, -3.6f);
        play.Run("wait 0.5");
        Assert.Contains("HUD/Coin: 101", play.Screen());
        Assert.Contains("GetCoinInGamePopup(Clone)/Count: +1", play.Screen());
        Spawn("Prefabs/Item/CoinPocketObject", 0, -3.6f);
        play.Run("wait 0.1");
        Spawn("Prefabs/Item/Coin", 0, -3.6f);                          // while the pocket still counts up
        play.Run("wait 2");
        int coins = Director.User.Coin;                                  // 101, a pocket of 5 to 10 (BM), a coin
        // The range runs from 101 + 5 + 1 = 107 to 101 + 10 + 1 = 112.
        Assert.InRange(coins, 107, 112);
        Assert.Contains("HUD/Coin: " + coins, play.Screen());
        play.Run("wait 20");                                             // the river ends the run
        // Compared only after the run has ended, so the check covers what was written to
        // PlayerPrefs by then.
        Assert.Equal(coins, PlayerPrefs.GetInt("COIN"));
    }

    [Fact]
    public void StoneKnocksBackTheJumpThenBreaks()
    {
        using var play = PlayingOnBareFloor();
        Spawn("Prefabs/LevelObjects/Floor", 0, -2f);
        // The stone sits 0.8 above the floor at y = -2, in the path of a jump from 1F. Life = 2
        // makes it take two hits.
        var stone = Spawn("Prefabs/LevelObjects/Stone", 0, -2f + 0.8f).GetComponent<Stone>();
        stone.Life = 2;

        play.Run("touch", "release", "wait 1.2");
        Assert.Equal(1, stone.Life);
        // On the first hit, the jump is knocked back and the player lands on floor 1 again.
        Assert.Contains("floor 1, state Idle", play.Screen());

        play.Run("touch", "release", "wait 1.2");                       // flies away
        Assert.True(stone.transform.position.y > 5f);
        play.Run("touch", "release", "wait 1.2");
        // With the stone gone, the same jump reaches 2F.
        Assert.Contains("floor 2, state Idle", play.Screen());
    }

    [Fact]
    public void SideAttackerPassesOverAStandingPlayerAndKillsAHoppingOne()
    {
        using var play = PlayingOnBareFloor();
        // The spot is put on a floor at the player's level, y = -4. Since it is added with
        // AddComponent, its pool, prefab paths, speed and delay are all set here.
        var spot = Spawn("Prefabs/LevelObjects/Floor", 0, -4f).AddComponent<SideAttackerSpot>();
        spot.Pool = new CalmeRel.ObjectPool("TestPool");
        spot.SideAttackerPrefabPath = "Prefabs/LevelObjects/SideAttacker";
        spot.SignalPrefabPath = "Prefabs/LevelObjects/SideAttackerSignal";
        spot.Velocity = 5;
        spot.PopDelay = 2;

        // Three seconds is past the PopDelay of 2, so an attacker has come while the player stood
        // still and the game is still on. The hop from the swipe left is what ends it.
        play.Run("wait 3");
        Assert.Equal(GameSceneDirector.eGameState.PlayingGame, GameSceneDirector.GameState);
        play.Run("swipe left", "wait 1");
        Assert.Equal(eStateId.KilledByEnemy, Play.Player.StateCode);
        Assert.Equal(GameSceneDirector.eGameState.GameOver, GameSceneDirector.GameState);
    }

    [Theory]
    [InlineData("gas")]
    [InlineData("toxic mob")]
    [InlineData("river")]
    public void PoisonEndsTheRun(string hazard)
    {
        using var play = PlayingOnBareFloor();
        if (hazard == "gas")
        {
            // The gas lies to the player's left at full scale, and the swipe left moves the player
            // into it.
            var gas = Spawn("Prefabs/LevelObjects/PoisonGasObject", -3.7f, -3.2f).GetComponent<PoisonGas>();
            gas.SetScale(1);
            play.Run("swipe left");
        }
        else if (hazard == "toxic mob")
        {
            Spawn("Prefabs/LevelObjects/Floor", 0, -2f);
            // A toxic mob above a floor at y = -2, set to come down after one second.
            Spawn("Prefabs/LevelObjects/ToxicMonObject", 0.3f, -0.9f).GetComponent<ToxicMon>().DelaySecondsToNextDown = 1;
        }
        // The river case spawns nothing and waits 12 seconds for the river to end the run.
        play.Run(hazard == "river" ? "wait 12" : "wait 4");
        Assert.Equal(eStateId.KilledByPoison, Play.Player.StateCode);
        Assert.Equal(GameSceneDirector.eGameState.GameOver, GameSceneDirector.GameState);
    }

    [Fact]
    public void MovingFloorCarriesThePlayer()
    {
        using var play = PlayingOnBareFloor();
        var floor = Spawn("Prefabs/LevelObjects/SmallFloor", 0, -2f);
        var moving = floor.AddComponent<MovingFloor>();
        moving.Velocity = 1;
        moving.ScaleX = 1;
        // A zigzag floor at speed 1 and ScaleX 1, placed above the start so one jump lands on it.
        moving.Direction = MovingFloor.eDirection.Zigzag;

        play.Run("touch", "release", "wait 1.2");
        Assert.Contains("floor 2, state Idle", play.Screen());
        float offset = Play.Player.transform.position.x - floor.transform.position.x;
        float floorBefore = floor.transform.position.x;
        play.Run("wait 1");
        Assert.True(Mathf.Abs(floor.transform.position.x - floorBefore) > 0.5f);
        // The player's offset from the floor must hold to two decimals while the floor moves more
        // than 0.5, which shows that the floor carries the player.
        Assert.Equal(offset, Play.Player.transform.position.x - floor.transform.position.x, 2);
    }

    [Fact]
    public void BalloonAtTheLastFloorClearsTheStageAndTheNextRunIsInfinite()
    {
        GameData.Level.FloorsToClear = 3;                                 // a short stage: 2F, then the clear floor
        try
        {
            using var play = Playing();
            // After the swipe right, two jumps reach 2F and then the clear floor, where the state
            // becomes ArrivedStageEnd.
            play.Run("swipe right", "wait 1", "touch", "release", "wait 1.5", "touch", "release", "wait 1.5");
            Assert.Equal(GameSceneDirector.eGameState.ArrivedStageEnd, GameSceneDirector.GameState);
            play.Run("swipe left", "wait 1", "touch", "release", "wait 1.5");   // into the balloon
            Assert.Equal(GameSceneDirector.eGameState.StageCleared, GameSceneDirector.GameState);
            Assert.Contains("Edge, you reached the top!", play.Screen());
            Assert.True(Director.User.IsCleared(eCharacterType.Edge));
            Assert.InRange(Director.User.Coin, 150, 200);

            play.Run("touch", "release", "wait 0.5");
            // The reward message keeps its 100F text even with the stage cut to three floors.
            Assert.Contains("BonusCoinPopup/Message: 100F clear reward!", play.Screen());
            play.Run("click InGameUI.OnConfirmBonusCoinPopup", "wait 2");
            Assert.Contains("GameOverUI/LastFloor: 3", play.Screen());

            // After the restart, the review prompt is answered with OnReviewRejected between the
            // touch and the release, and only then does the new run start.
            play.Run("click InGameUI.OnRestartGame", "wait 1", "touch", "click InGameUI.OnReviewRejected", "release", "touch", "release", "wait 0.5");
            Assert.Equal(eGameMode.Infinite, Director.GameMode);
            Assert.Contains("Notifying: Infinite", play.Screen());
            // After a clear, the next run is Infinite, with no AirBalloon anywhere in the scene.
            Assert.Empty(Host.FindAll<AirBalloon>());
        }
        finally { GameData.Level.FloorsToClear = 100; }
    }
}
