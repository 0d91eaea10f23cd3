// Stand-in for the Unity engine's built-in components the game uses: an orthographic Camera,
// Canvas, Animator (keeps its integer parameters), Renderer / SpriteRenderer,
// AudioSource / AudioListener (no sound is made), ParticleSystem (no particles, only its state).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = Color.black;

        private float HalfHeight => orthographicSize;
        private float HalfWidth => orthographicSize * Screen.width / Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var eye = transform.position;
            return new Vector3(
                (position.x - eye.x) / (2f * HalfWidth) * Screen.width + Screen.width * 0.5f,
                (position.y - eye.y) / (2f * HalfHeight) * Screen.height + Screen.height * 0.5f,
                position.z - eye.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var eye = transform.position;
            return new Vector3(
                eye.x + (position.x - Screen.width * 0.5f) / Screen.width * 2f * HalfWidth,
                eye.y + (position.y - Screen.height * 0.5f) / Screen.height * 2f * HalfHeight,
                eye.z + position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) =>
            ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
    }

    public class Canvas : Behaviour { }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, int> _integers = new Dictionary<string, int>();

        public void SetInteger(string name, int value) => _integers[name] = value;
        public int GetInteger(string name) => _integers.TryGetValue(name, out var value) ? value : 0;
        /// <summary>
        /// SetTrigger and Play change nothing here, while Unity's Animator sets the trigger or
        /// jumps to the named state.
        /// </summary>
        public void SetTrigger(string name) { }
        public void Play(string stateName) { }
        public void Rebind() => _integers.Clear();
    }

    public class Renderer : Component
    {
        private Material _material;

        public Material material
        {
            // In Unity, reading material gives the renderer its own copy of the shared material;
            // here material and sharedMaterial are the same object, so a change made through one
            // shows through the other.
            get => _material ??= new Material("Default-Material");
            set => _material = value;
        }

        public Material sharedMaterial { get => _material; set => _material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = new Vector2(1, 1);
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public bool ignoreListenerVolume { get; set; }
        public bool isPlaying { get; private set; }

        // Stand-in inspection: the last clip played as a one-shot.
        public AudioClip LastOneShot { get; private set; }

        private bool _paused;

        public void Play() { isPlaying = clip != null; _paused = false; }
        public void Stop() { isPlaying = false; _paused = false; }
        // As in Unity: only a playing source pauses, and UnPause resumes only a paused one.
        public void Pause() { _paused |= isPlaying; isPlaying = false; }
        public void UnPause() { isPlaying |= _paused; _paused = false; }
        public void PlayOneShot(AudioClip clip) => LastOneShot = clip;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class ParticleSystem : Component
    {
        private float _velocityXMultiplier = 1f;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;

        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        // A handle onto the system, as Unity's modules are.
        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem _system;

            internal VelocityOverLifetimeModule(ParticleSystem system) { _system = system; }

            public float xMultiplier
            {
                get => _system._velocityXMultiplier;
                set => _system._velocityXMultiplier = value;
            }
        }
    }
}
