// Small helpers for the scene and prefab builders: what the Unity editor does when a scene or a
// prefab is authored.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Build
{
    public static GameObject Object(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's local position, rotation and scale as they are
        // instead of preserving its world placement under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        // A new GameObject starts active, so only active = false changes anything here.
        go.SetActive(active);
        return go;
    }

    public static GameObject UI(string name, Transform parent = null, bool active = true)
    {
        var go = Object(name, parent, active);
        // Adding a RectTransform swaps the plain Transform for a UI layout one; Label, Picture and
        // Button all build on this.
        go.AddComponent<RectTransform>();
        return go;
    }

    public static Text Label(string name, Transform parent, string text = "", bool active = true)
    {
        var label = UI(name, parent, active).AddComponent<Text>();
        label.text = text;
        return label;
    }

    public static Image Picture(string name, Transform parent, bool active = true) => UI(name, parent, active).AddComponent<Image>();

    // A button object with its caption (the scene's art), clicked through the method it calls.
    public static GameObject Button(string name, Transform parent, string caption, bool active = true)
    {
        var button = UI(name, parent, active);
        button.AddComponent<Image>();
        // The caption is a child Text object named Caption, so it moves with the button.
        Label("Caption", button.transform, caption);
        return button;
    }

    public static SpriteRenderer Sprite(string name, Transform parent, Vector2 size)
    {
        var sprite = Object(name, parent).AddComponent<SpriteRenderer>();
        sprite.size = size;
        // Each call creates its own new Material instance for the sprite.
        sprite.sharedMaterial = new Material("Sprites-Default");
        return sprite;
    }

    public static BoxCollider2D Box(GameObject go, float width, float height, bool trigger = false, float offsetX = 0f, float offsetY = 0f)
    {
        var box = go.AddComponent<BoxCollider2D>();
        // Size and offset are in the object's local units, and the offset moves the box centre
        // away from the object's origin, as the floor and poison gas prefabs use.
        box.size = new Vector2(width, height);
        box.offset = new Vector2(offsetX, offsetY);
        box.isTrigger = trigger;
        return box;
    }

    public static Rigidbody2D Body(GameObject go, float gravityScale)
    {
        var body = go.AddComponent<Rigidbody2D>();
        // A scale of 0 leaves the body unaffected by gravity, as the side attacker uses; 1 is
        // normal gravity.
        body.gravityScale = gravityScale;
        return body;
    }

    // A [SerializeField] private field, as the inspector sets it.
    public static void Serialized(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
