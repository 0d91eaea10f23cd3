// The typed commands of the example: the host's input (touch, swipes, the back key, a click on a
// UI button, the app going to the background) and what it shows (screen).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;

public class Commands
{
    /// <summary>
    /// Computed once, when the class is first used, from the screen size at that moment; touch,
    /// release and every swipe start here, so a 1080x1920 screen gives (540, 960).
    /// </summary>
    private static readonly Vector2 s_center = new Vector2(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f);
    /// <summary>
    /// In screen pixels: from that centre, "swipe left" presses at (540, 960) and releases at (340,
    /// 960).
    /// </summary>
    private const float SwipeLength = 200f;

    private readonly TextWriter _output;

    public Commands(TextWriter output)
    {
        _output = output;
    }

    // Runs one command line; false when the run ends.
    public bool Run(string line)
    {
        // Empty entries are dropped so runs of spaces make no empty words: "  click  Comp.Method 2
        // " gives click, Comp.Method and 2.
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            // The invariant culture makes "0.5" parse the same under any locale; a command that
            // reads words[1] throws when its argument is missing.
            case "wait": Host.RunSeconds(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case "touch": Host.Press(s_center); Settle(); break;
            case "release": Host.Release(s_center); Settle(); break;
            case "swipe": Swipe(words[1]); break;
            case "back": Host.PressKey(KeyCode.Escape); Settle(); break;
            case "click": Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1); break;
            case "background": Host.PauseApplication(true); Host.Frame(); break;
            case "foreground": Host.PauseApplication(false); Host.Frame(); break;
            case "screen": PrintScreen(); break;
            case "quit": return false;
            default: _output.WriteLine("unknown command: " + words[0]); break;
        }
        // Every command but quit keeps the run going unless the host reports a quit request by
        // then.
        return !Host.QuitRequested;
    }

    // Runs frames until the queued input has been seen.
    private static void Settle()
    {
        while (Host.InputPending) Host.Frame();
    }

    private void Swipe(string direction)
    {
        // Any word other than left or right, "up" included, gives a downward swipe of SwipeLength.
        var offset = direction == "left" ? new Vector2(-SwipeLength, 0) : direction == "right" ? new Vector2(SwipeLength, 0) : new Vector2(0, -SwipeLength);
        Host.Press(s_center);
        Host.Move(s_center + offset);
        Host.Release(s_center + offset);
        Settle();
    }

    // click <Component>.<Method> [n]: calls that public method on the n-th live component of that type.
    private void Click(string target, int index)
    {
        var parts = target.Split('.');
        // IsA matches the type or any base type by simple name, and Skip(index - 1) picks the n-th
        // match in FindAll order: an index past the count gives null, and 0 or a negative index
        // skips nothing and picks the first.
        var component = Host.FindAll<MonoBehaviour>().Where(c => IsA(c.GetType(), parts[0])).Skip(index - 1).FirstOrDefault();
        // Only public, parameterless instance methods are found; a target without a dot, no
        // matching component or no such method all end in the message below.
        var method = parts.Length < 2 ? null : component?.GetType().GetMethod(parts[1], BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
        if (method == null)
        {
            _output.WriteLine("nothing to click: " + target);
            return;
        }
        // An exception from the clicked method is logged as its inner exception and the run goes
        // on; a frame follows either way.
        try { method.Invoke(component, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        Host.Frame();
    }

    private static bool IsA(Type type, string name)
    {
        // Names are compared without namespace and the walk goes up to System.Object, so
        // "MonoBehaviour" matches every component.
        for (; type != null; type = type.BaseType) if (type.Name == name) return true;
        return false;
    }

    private void PrintScreen()
    {
        _output.WriteLine("scene: " + Host.ActiveScene);
        foreach (var label in Host.FindAll<Text>())
        {
            // Environment.NewLine is replaced first so a "\r\n" becomes one " / " before any lone
            // "\n"; disabled, empty or nearly transparent labels are skipped.
            if (label.enabled && label.text.Length > 0 && label.color.a > 0.05f) _output.WriteLine($"{Host.PathOf(label.gameObject)}: {label.text.Replace(Environment.NewLine, " / ").Replace("\n", " / ")}");
        }
        foreach (var image in Host.FindAll<Image>())
        {
            if (image.sprite != null && image.color.a > 0.05f) _output.WriteLine($"{Host.PathOf(image.gameObject)}: [{image.sprite.name}]");
        }
        var camera = SceneDirector.Instance?.LinkedMainCamera;
        foreach (var box in Host.FindAll<BoxCollider2D>().OrderByDescending(b => b.transform.position.y))
        {
            // World-space centre of the collider; the size below uses the absolute lossy scale, so
            // mirrored objects still print positive sizes.
            var center = box.transform.TransformPoint(box.offset);
            var scale = box.transform.lossyScale;
            // Keeps boxes whose centre is within orthographicSize + 1 of the camera vertically, so
            // a camera at y = 10 with size 5 keeps centres from y = 4 to 16; without a camera
            // every box is skipped.
            if (!box.enabled || box.GetComponent<Player>() != null || camera == null || Mathf.Abs(center.y - camera.transform.position.y) > camera.orthographicSize + 1f) continue;
            _output.WriteLine($"world: {box.gameObject.name.Replace("(Clone)", "")} at ({center.x:F2}, {center.y:F2}) size {box.size.x * Mathf.Abs(scale.x):F2}x{box.size.y * Mathf.Abs(scale.y):F2}");
        }
        // A shown character's look (character select, gacha): its last look object and material.
        foreach (var character in Host.FindAll<Character>().Where(c => !(c is Player)))
        {
            var root = character.LookObjectRoot.transform;
            var look = root.GetChild(root.childCount - 1);
            _output.WriteLine($"{Host.PathOf(character.gameObject)}: {look.name} ({look.GetComponentInChildren<SpriteRenderer>().sharedMaterial.name})");
        }
        var player = UnityEngine.Object.FindObjectOfType<Player>();
        if (player == null) return;
        string floor = SceneDirector.Instance is GameSceneDirector game ? "floor " + game.PlayerFloor + ", " : "";
        string state = typeof(eStateId).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == player.StateCode)?.Name ?? player.StateCode.ToString();
        var position = player.transform.position;
        _output.WriteLine($"player: {player.CharacterType}, {floor}state {state}, at ({position.x:F2}, {position.y:F2})");
        if (player.ActivatedSkill != eSkillEffect.None) _output.WriteLine($"skill: {player.ActivatedSkill} activated");
    }
}
