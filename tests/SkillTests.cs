/*
 * Exercises character skills in the running Game scene, one character at a time. Playing picks the
 * character through PlayerPrefs, loads the scene and strips the upper level so each test builds
 * its own floors, stones, coins and hazards from prefabs. Climb, Coins, StrikeStone and MeetHazard
 * drive the player into a skill's condition or into danger, and the tests read back the player,
 * HUD text, object positions and logs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// Skills: the character's record decides the condition, the count and the effect. Hazards are the
// game's own prefabs put next to the player, as in ClimbTests.
public class SkillTests
{
    /// <summary>
    /// Uses "as", so this is null while the current scene director is not a GameSceneDirector.
    /// </summary>
    private static GameSceneDirector Director => SceneDirector.Instance as GameSceneDirector;

    /// <summary>
    /// Must run before any helper, since they all need the loaded scene and Play.Player.
    /// </summary>
    private static Play Playing(eCharacterType type)
    {
        var play = new Play().Veteran();
        PlayerPrefs.SetInt("CHARACTER", (int)type);
        PlayerPrefs.SetInt("CHARACTER_" + type, 1);
        play.Load("Game").Run("wait 1", "touch", "release", "wait 0.5");
        // Iterating a Transform walks its direct children only; those at y -3 or lower stay active
        // as the ground floor, the rest are hidden.
        foreach (Transform floor in Director.LevelRootObject.transform) if (floor.position.y > -3f) floor.gameObject.SetActive(false);
        // Keeps the rising river out of every test unless it opts back in.
        Play.Find<PoisonRiver>().MoveUpOnStart = false;
        return play;
    }

    private static GameObject Spawn(string path, float x, float y)
    {
        var spawned = Object.Instantiate(Resources.Load<GameObject>(path));
        spawned.transform.position = new Vector3(x, y, 0);
        return spawned;
    }

    // Floors one above the other from 2F; the player climbs them.
    private static void Climb(Play play, int floors)
    {
        for (int n = 0; n < floors; n++)
        {
            // Each new floor sits 1.65 above the player, and the touch/release jump plus 1.2 s
            // lands on it, so floors = 2 puts the player on 3F.
            Spawn("Prefabs/LevelObjects/Floor", 0, Play.Player.transform.position.y + 1.65f);
            play.Run("touch", "release", "wait 1.2");
        }
    }

    private static void Coins(Play play, int count)
    {
        for (int n = 0; n < count; n++)
        {
            // The coin appears at the player's own height, so the 0.5 s wait is enough to collect
            // it.
            Spawn("Prefabs/Item/Coin", 0, Play.Player.transform.position.y);
            play.Run("wait 0.5");
        }
    }

    private static SideAttackerSpot Spot(float y, float velocity = 5)
    {
        // The spot is attached to a fresh floor and gets its own pool on every call.
        var spot = Spawn("Prefabs/LevelObjects/Floor", 0, y).AddComponent<SideAttackerSpot>();
        spot.Pool = new CalmeRel.ObjectPool("TestPool");
        spot.SideAttackerPrefabPath = "Prefabs/LevelObjects/SideAttacker";
        spot.SignalPrefabPath = "Prefabs/LevelObjects/SideAttackerSignal";
        spot.Velocity = velocity;
        spot.PopDelay = 2;
        return spot;
    }

    // The player hops left into a side attacker or into the reach of a poison gas on 1F.
    private static List<int> MeetHazard(Play play, string hazard, int floor = 1)
    {
        if (hazard == "attacker")
        {
            // The spot rises 2 per floor: floor 1 gives y -4, floor 3 gives y 0. The 3 s wait is
            // longer than the PopDelay of 2 set in Spot.
            Spot(-4f + 2f * (floor - 1));
            play.Run("wait 3");
        }
        else
        {
            // The gas sits left of the player, facing left, at the height of 1F.
            var gas = Spawn("Prefabs/LevelObjects/PoisonGasObject", -3.7f, -3.2f).GetComponent<PoisonGas>();
            gas.SetScale(1);
            gas.FlipToRight(false);
        }
        play.Run("swipe left");
        var states = new List<int>();
        // Thirty samples, 0.1 s apart, cover the 3 s after the hop, so callers can look for
        // EscapeDanger anywhere in that span.
        for (int n = 0; n < 30; n++)
        {
            play.Run("wait 0.1");
            states.Add(Play.Player.StateCode);
        }
        return states;
    }

    /// <summary>
    /// Reads the tint of the first SpriteRenderer under the look root.
    /// </summary>
    private static Color Glow => Play.Player.LookObjectRoot.GetComponentInChildren<SpriteRenderer>().material.GetColor("_Color");

    [Theory]
    [InlineData(eCharacterType.Cowboy)]     // OnFloor 3: a shot breaks the nearest stone above
    [InlineData(eCharacterType.WhiteGirl)]  // OnCoin 1: 2 more coins (chance 1)
    [InlineData(eCharacterType.Indian)]     // OnFloor 5: moving floors near the player at half speed
    [InlineData(eCharacterType.Mummy)]      // OnFloor 5: side attackers near the player stop, the screen blinks
    [InlineData(eCharacterType.Pig)]        // a jump breaks a stone at once
    public void SkillEffectActsInPlay(eCharacterType type)
    {
        using var play = Playing(type);
        // This floor, the stone at 4.8 and the moving floor and spot at y 10 are placed for every
        // character, whether or not its case uses them.
        Spawn("Prefabs/LevelObjects/Floor", 0, 4f);
        var stone = Spawn("Prefabs/LevelObjects/Stone", 2f, 4.8f);
        stone.transform.parent = Director.LevelRootObject.transform;
        var moving = Spawn("Prefabs/LevelObjects/SmallFloor", 0, 10f).AddComponent<MovingFloor>();
        moving.Velocity = 1;
        Spot(10f, velocity: 1);
        switch (type)
        {
            case eCharacterType.Cowboy:
                Climb(play, 2);
                play.Run("wait 1");
                // The stone started at 4.8; passing this needs it to have been sent above 10.
                Assert.True(stone.transform.position.y > 10f);
                break;
            case eCharacterType.WhiteGirl:
                Coins(play, 1);
                // 103 is reached only if the one picked coin is joined by the two extra ones.
                Assert.Contains("HUD/Coin: 103", play.Screen());
                break;
            case eCharacterType.Indian:
                // 1F plus three climbs makes four floors, one short of 5, so the speed must still
                // be 1; the fourth climb makes five and halves it.
                Climb(play, 3);
                Assert.Equal(1f, moving.Velocity);
                Climb(play, 1);
                Assert.Equal(0.5f, moving.Velocity);
                break;
            case eCharacterType.Mummy:
                Climb(play, 3);
                Spawn("Prefabs/LevelObjects/Floor", 0, 4f);
                play.Run("touch", "release");
                // Polls up to 15 screens, 0.1 s apart, because the blink may show only briefly.
                Assert.Contains(Enumerable.Range(0, 15).Select(n => { play.Run("wait 0.1"); return play.Screen(); }), screen => screen.Contains("HUD/Dim: [Dim]"));
                var attacker = Play.Find<SideAttacker>().transform;
                float x = attacker.position.x;
                play.Run("wait 1");
                Assert.Equal(x, attacker.position.x);
                break;
            case eCharacterType.Pig:
                // The stone is moved right above the next jump, so the jump itself must break it
                // and still land on 2F.
                stone.transform.position = new Vector3(0, -1.2f, 0);
                Climb(play, 1);
                Assert.True(stone.transform.position.y > 10f);
                Assert.Contains("floor 2, state Idle", play.Screen());
                break;
        }
        // Applies to every case after its own checks.
        Assert.DoesNotContain(Host.Logs, line => line.StartsWith("[Exception]"));
    }

    // A stone right above 1F: the jump strikes it and the player is knocked back.
    private static void StrikeStone(Play play)
    {
        // The floor at -2 and the stone at -1.2 place the stone in the path of a jump from 1F.
        Spawn("Prefabs/LevelObjects/Floor", 0, -2f);
        Spawn("Prefabs/LevelObjects/Stone", 0, -1.2f);
        play.Run("touch", "release", "wait 1.2");
    }

    [Theory]
    [InlineData(eCharacterType.BlackGirl)]  // OnCoin 2
    [InlineData(eCharacterType.Thai)]       // OnFloor 5, 1F counts
    [InlineData(eCharacterType.Pierrot)]    // OnCollisionToAllType 1: a stone hit
    public void SkillActivatesWhenItsConditionCountsSkillCheckValue(eCharacterType type)
    {
        using var play = Playing(type);
        int count = (int)Play.Player.CharacterInfo.GetFieldData<float>("SkillCheckValue");
        System.Action condition = type == eCharacterType.BlackGirl ? () => Coins(play, 1) : type == eCharacterType.Thai ? () => Climb(play, 1) : () => StrikeStone(play);
        // The condition runs count - 1 times. Thai starts at 1 because 1F already counts: with a
        // count of 5 it climbs three times and stands on four floors. The call after the assert
        // makes the last count.
        for (int n = type == eCharacterType.Thai ? 1 : 0; n < count - 1; n++) condition();
        Assert.Equal(eSkillEffect.None, Play.Player.ActivatedSkill);

        condition();
        Assert.Equal(Play.Player.SkillToActivate, Play.Player.ActivatedSkill);
        Assert.Equal(Colors.YellowGlow, Glow);
    }

    [Theory]
    [InlineData(eCharacterType.Hitter, "attacker", true)]   // after a stone hit; SwingTheBat knocks the attacker away
    [InlineData(eCharacterType.Hitter, "gas", false)]       // its escape is from side attackers only
    [InlineData(eCharacterType.BlackGirl, "gas", true)]     // after 2 coins; CrouchCharacter
    [InlineData(eCharacterType.Ninja, "attacker", true)]    // OnDamged; UpperDragonJump
    [InlineData(eCharacterType.Knight, "gas", true)]        // OnDamged; CrouchCharacter
    public void ActivatedEscapeSkillSurvivesItsHazardOnly(eCharacterType type, string hazard, bool survives)
    {
        using var play = Playing(type);
        // Hitter needs a stone hit and BlackGirl two coins before the hazard. Ninja and Knight
        // activate on damage, so they meet it with no skill ready.
        if (type == eCharacterType.Hitter) StrikeStone(play);
        if (type == eCharacterType.BlackGirl) Coins(play, 2);

        var states = MeetHazard(play, hazard);
        Assert.Equal(survives, states.Contains(eStateId.EscapeDanger));
        Assert.Equal(survives, !Play.Player.IsDead());
        Assert.Equal(survives ? GameSceneDirector.eGameState.PlayingGame : GameSceneDirector.eGameState.GameOver, GameSceneDirector.GameState);
        // A swung bat must leave at least one attacker above y 0.
        if (type == eCharacterType.Hitter && survives) Assert.Contains(Host.FindAll<SideAttacker>(true), attacker => attacker.transform.position.y > 0f);
        if (survives) Assert.Equal(-1.16f, Play.Player.transform.position.x, 0.1f);   // stands where the hop landed, no slide
    }

    [Theory]
    [InlineData(eCharacterType.Zombie, "attacker", 2)]  // SkillValue1 2: the third death ends the run
    [InlineData(eCharacterType.Dracula, "river", 0)]    // the poison river disables it
    public void ResurrectionLoadsANewPlayerUpToSkillValue1Times(eCharacterType type, string hazard, int resurrections)
    {
        using var play = Playing(type);
        // Only the Dracula case lets the river rise, and then waiting 12 s is the death.
        Play.Find<PoisonRiver>().MoveUpOnStart = hazard == "river";
        // The loop runs resurrections + 1 times, so Zombie dies three times and only the last
        // death ends the game.
        for (int n = 0; n <= resurrections; n++)
        {
            var dying = Play.Player;
            if (hazard == "river") play.Run("wait 12");
            else MeetHazard(play, hazard);
            Assert.True(dying.IsDead());
            play.Run("wait 3");
            // Unity's == is true for a destroyed object, so this checks that the dead player was
            // removed and a new one took its place.
            Assert.Equal(n < resurrections, dying == null);
            Assert.Equal(n < resurrections ? GameSceneDirector.eGameState.PlayingGame : GameSceneDirector.eGameState.GameOver, GameSceneDirector.GameState);
            if (n < resurrections) Assert.Contains("floor 1, state Idle", play.Screen());
        }
    }

    [Fact]
    public void ResurrectionStandsThePlayerOnTheFloorBelowItsDeath()
    {
        using var play = Playing(eCharacterType.Zombie);
        Climb(play, 2);
        // After two climbs the player is on 3F, and floor 3 puts the spot at y 0, level with it.
        MeetHazard(play, "attacker", 3);
        play.Run("wait 3");
        Assert.Contains("floor 2, state Idle", play.Screen());   // dead on 3F
    }
}
