// The prefabs the game loads from Resources, with blank placeholder art. Collider sizes make the
// one-way landing work: a player resting on a floor stands IntervalFromFloor (0.346) above it.
using CalmeRel;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;

public static class Prefabs
{
    /// <summary>
    /// Thickness of every floor collider and floor sprite; together with PlayerHeight it sets how
    /// far the player's centre rests above a floor's centre.
    /// </summary>
    public const float FloorHeight = 0.3f;
    public const float PlayerHeight = 0.392f;

    public static void Register()
    {
        // The player is registered under a fixed path, while the paths that follow come from the
        // Character and Map tables, so which prefabs exist depends on their records.
        Host.RegisterPrefab("Prefabs/Player", Player);

        // useCache is false, so each table is read fresh from Resources; a missing table yields an
        // empty one and registers nothing.
        var tables = new GameInfoTableFactory();
        foreach (GameInfoRecord character in tables.CreateGameInfoTable("Character", false))
        {
            string path = character.GetResourcePath("Look");
            // Only characters whose Type parses as Hitter get the extra Bat sprite.
            bool withBat = character.GetEnumData<eCharacterType>("Type") == eCharacterType.Hitter;
            Host.RegisterPrefab(path, root => Look(root, withBat));
        }
        foreach (GameInfoRecord map in tables.CreateGameInfoTable("Map", false))
        {
            // Every map record registers its own five paths; the two floor widths are 7.2 and 2.4
            // units, and 7.2 also matches the background tile width.
            Host.RegisterPrefab(map.GetResourcePath("Floor"), root => Floor(root, 7.2f));
            Host.RegisterPrefab(map.GetResourcePath("SmallFloor"), root => Floor(root, 2.4f));
            Host.RegisterPrefab(map.GetResourcePath("DoubleSmallFloor"), DoubleSmallFloor);
            Host.RegisterPrefab(map.GetResourcePath("Stone"), Stone);
            Host.RegisterPrefab(map.GetResourcePath("SideAttacker"), SideAttacker);
        }

        Host.RegisterPrefab("Prefabs/LevelObjects/PoisonGasObject", PoisonGas);
        Host.RegisterPrefab("Prefabs/LevelObjects/SideAttackerSignal", root => Animated(root, "Signal"));
        Host.RegisterPrefab("Prefabs/LevelObjects/ToxicMonObject", ToxicMon);
        Host.RegisterPrefab("Prefabs/Item/Coin", root => Item<Coin>(root, 0.8f));
        Host.RegisterPrefab("Prefabs/Item/CoinPocketObject", root => Item<CoinPocket>(root, 0.7f));
        Host.RegisterPrefab("Prefabs/AirBalloon", root => Item<AirBalloon>(root, 2f));
        Host.RegisterPrefab("Prefabs/CowboyShot", root => Item<CowboyShot>(root, 0.3f));
        Host.RegisterPrefab("Prefabs/UI/CoinTrail", root => Build.Sprite("Coin", root.transform, new Vector2(0.3f, 0.3f)));
        Host.RegisterPrefab("Prefabs/UI/GetCoinInGamePopup", CoinPopup);
        // The dust effects put their Animator and sprite on a child named Dust, unlike the signal,
        // which animates the root itself.
        Host.RegisterPrefab("Prefabs/Effects/DustOnMove", root => Animated(Build.Object("Dust", root.transform), "Dust"));
        Host.RegisterPrefab("Prefabs/Effects/DustOnJump", root => Animated(Build.Object("Dust", root.transform), "Dust"));
        Host.RegisterPrefab("Prefabs/Backgrounds/Background_default", Background);
        Host.RegisterPrefab("Prefabs/Backgrounds/Background_stone", Background);
    }

    private static void Player(GameObject root)
    {
        root.tag = "Player";
        root.layer = LayerMask.NameToLayer("Player");
        // Gravity scale 2.1 makes the player fall a little over twice as fast as a body at normal
        // gravity.
        var body = Build.Body(root, 2.1f);
        var box = Build.Box(root, 0.5f, PlayerHeight);
        var lookRoot = Build.Object("Look", root.transform);
        var builtInLook = Build.Object("Zombie", lookRoot.transform);
        // Look adds the Animator to the built-in Zombie look; it has to run before LinkedAnimator
        // reads that Animator back below.
        Look(builtInLook, false);

        // The Player component is added only after the body, collider and look exist, and its
        // references are then wired to them by hand.
        var player = root.AddComponent<Player>();
        player.JumpSpeed = 10f;
        player.MoveSpeed = new Vector2(2f, 6f);
        player.AllowedPositionX = 3.35f;
        // The centres of two touching boxes lie half of each height apart: 0.3 / 2 + 0.392 / 2 =
        // 0.15 + 0.196 = 0.346.
        player.IntervalFromFloor = (FloorHeight + PlayerHeight) * 0.5f;
        player.RigidBody = body;
        player.BoxCollider = box;
        player.MaterialOnPoison = new Material("Dissolve");
        player.LookObjectRoot = lookRoot;
        player.LinkedAnimator = builtInLook.GetComponent<Animator>();
    }

    public static void Look(GameObject root, bool withBat)
    {
        root.AddComponent<Animator>();
        Build.Sprite("Body", root.transform, new Vector2(0.6f, 0.6f));
        // The bat is a second child sprite, narrower than the body at 0.2 by 0.6.
        if (withBat) Build.Sprite("Bat", root.transform, new Vector2(0.2f, 0.6f));
    }

    private static void Floor(GameObject root, float width)
    {
        root.layer = LayerMask.NameToLayer("Floor");
        // The collider and the sprite share the same width and height, so the drawn floor matches
        // the box that is stood on.
        Build.Box(root, width, FloorHeight);
        Build.Sprite("Sprite", root.transform, new Vector2(width, FloorHeight));
    }

    // Two small floors with a gap between them, both colliders on the root.
    private static void DoubleSmallFloor(GameObject root)
    {
        root.layer = LayerMask.NameToLayer("Floor");
        // Each box is 2.8 wide: the left one spans x = -3.6 to -0.8 and the right one 0.8 to 3.6,
        // leaving a 1.6-unit gap in the middle, while the single 7.2-wide sprite covers both.
        Build.Box(root, 2.8f, FloorHeight, offsetX: -2.2f);
        Build.Box(root, 2.8f, FloorHeight, offsetX: 2.2f);
        Build.Sprite("Sprite", root.transform, new Vector2(7.2f, FloorHeight));
    }

    private static void Stone(GameObject root)
    {
        root.tag = "Stone";
        root.layer = LayerMask.NameToLayer("Enemy");
        var animator = root.AddComponent<Animator>();
        Build.Box(root, 0.8f, 1.3f);
        Build.Body(root, 1f);
        Build.Sprite("Sprite", root.transform, new Vector2(0.8f, 1.3f));
        // The Animator added above is handed to Stone's private _animator field by reflection, as
        // the inspector would set it.
        Build.Serialized(root.AddComponent<Stone>(), "_animator", animator);
    }

    private static void SideAttacker(GameObject root)
    {
        Build.Box(root, 0.8f, 0.6f, trigger: true);
        // Gravity scale 0 keeps the body from falling, and the trigger box gives no collision
        // response.
        Build.Body(root, 0f);
        var look = Build.Object("Look", root.transform);
        Build.Sprite("Sprite", look.transform, new Vector2(0.8f, 0.6f));
        // Only the Look child holds the sprite, and that child is given to the component as
        // LookObjectRoot.
        root.AddComponent<SideAttacker>().LookObjectRoot = look;
    }

    private static void PoisonGas(GameObject root)
    {
        // Width 3 with offset 1.5 places the box from x = 0 to x = 3, entirely to the right of the
        // root.
        Build.Box(root, 3f, 0.6f, trigger: true, offsetX: 1.5f);
        var particles = Build.Object("Particles", root.transform).AddComponent<ParticleSystem>();
        Build.Serialized(root.AddComponent<PoisonGas>(), "_particle", particles);
    }

    private static void ToxicMon(GameObject root)
    {
        // The 1-unit-tall box shifted down by 0.35 spans y = -0.85 to 0.15, reaching below the
        // 0.8-tall sprite, which spans -0.4 to 0.4.
        Build.Box(root, 0.8f, 1f, trigger: true, offsetY: -0.35f);
        Build.Sprite("Sprite", root.transform, new Vector2(0.8f, 0.8f));
        root.AddComponent<ToxicMon>();
    }

    private static void Item<T>(GameObject root, float size) where T : Component
    {
        // The trigger box and the sprite are the same square, for example 0.8 by 0.8 for a coin,
        // and the item's component T is added last.
        Build.Box(root, size, size, trigger: true);
        Build.Sprite("Sprite", root.transform, new Vector2(size, size));
        root.AddComponent<T>();
    }

    private static void Animated(GameObject root, string sprite)
    {
        root.AddComponent<Animator>();
        Build.Sprite(sprite, root.transform, new Vector2(0.5f, 0.5f));
    }

    private static void CoinPopup(GameObject root)
    {
        // Adding the RectTransform first makes the popup a UI object before its Count label and
        // Coin picture are parented to it.
        root.AddComponent<RectTransform>();
        Build.Label("Count", root.transform);
        Build.Picture("Coin", root.transform);
    }

    // Three tiles stacked; the director wraps them as the player climbs.
    private static void Background(GameObject root)
    {
        for (int i = 0; i < 3; i++)
        {
            // For i = 0, 1 and 2 the tiles sit at y = -12.8, 0 and 12.8; each is 12.8 tall, so
            // they touch edge to edge, and all sit at z = 5.
            Build.Sprite("Tile" + i, root.transform, new Vector2(7.2f, 12.8f)).transform.localPosition = new Vector3(0, (i - 1) * 12.8f, 5f);
        }
    }
}
