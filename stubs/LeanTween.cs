// Stand-in for LeanTween: real tweens of a GameObject's values, advanced every frame with the
// scaled frame time (value, move, moveLocal, moveY, moveLocalY, rotateY, rotateZ, scale, scaleX,
// cancel; ease, ping-pong, loop count, delay, on-complete).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only nine ease types exist here; LeanTween's LeanTweenType has many more, such as easeInCubic
/// and easeOutSine, and any type Ease does not handle runs linear.
/// </summary>
public enum LeanTweenType
{
    linear, easeInQuad, easeOutQuad, easeInOutQuad, easeOutBack, easeInOutBack,
    easeOutElastic, easeInOutElastic, easeOutBounce,
}

/// <summary>
/// LeanTween's LTDescr also has setters such as setOnUpdate and setIgnoreTimeScale, which this
/// class lacks, so every tween here follows scaled time.
/// </summary>
public class LTDescr
{
    internal GameObject _target;
    internal Func<Vector3> _start;
    internal Vector3 _from, _to;
    internal Action<Vector3> _apply;
    internal float _duration, _delay, _passed;
    internal LeanTweenType _ease = LeanTweenType.linear;
    internal bool _pingPong, _started;
    internal int _loopsLeft = -1;
    internal int _direction = 1;

    public int id { get; internal set; }
    public Action onComplete;

    public LTDescr setEase(LeanTweenType easeType) { _ease = easeType; return this; }
    public LTDescr setLoopPingPong() { _pingPong = true; return this; }
    public LTDescr setLoopCount(int loopCount) { _loopsLeft = loopCount; return this; }
    public LTDescr setDelay(float delay) { _delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    // Advances the tween; true when it has finished.
    internal bool Advance(float deltaTime)
    {
        if (_target == null) return true;
        if (_delay > 0f)
        {
            _delay -= deltaTime;
            return false;
        }
        if (!_started)
        {
            _started = true;
            if (_start != null) _from = _start();
        }
        _passed += deltaTime;
        float ratio = _duration <= 0f ? 1f : Math.Min(1f, _passed / _duration);
        float eased = LeanTween.Ease(_ease, _direction > 0 ? ratio : 1f - ratio);
        _apply(Vector3.LerpUnclamped(_from, _to, eased));
        if (ratio < 1f) return false;
        if (_loopsLeft > 0) _loopsLeft--;
        if (_loopsLeft == 0 || (!_pingPong && _loopsLeft < 0)) return true;
        if (_pingPong) _direction = -_direction;
        _passed = 0f;
        return false;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> s_tweens = new List<LTDescr>();
    private static int s_nextId = 1;

    static LeanTween()
    {
        Engine.AfterUpdate += Update;
        Engine.Resetting += () => s_tweens.Clear();
    }

    private static void Update(float deltaTime)
    {
        foreach (var tween in s_tweens.ToArray())
        {
            if (!s_tweens.Contains(tween)) continue;
            bool finished;
            try { finished = tween.Advance(deltaTime); }
            catch (Exception e) { Debug.LogException(e); finished = true; }
            if (!finished) continue;
            s_tweens.Remove(tween);
            if (tween._target == null || tween.onComplete == null) continue;
            try { tween.onComplete(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    private static LTDescr Add(GameObject target, Func<Vector3> start, Vector3 to, Action<Vector3> apply, float time)
    {
        var tween = new LTDescr { _target = target, _start = start, _to = to, _apply = apply, _duration = time, id = s_nextId++ };
        s_tweens.Add(tween);
        return tween;
    }

    private static Vector3 With(Vector3 v, int axis, float value)
    {
        if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value;
        return v;
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        var tween = Add(gameObject, null, new Vector3(to, 0, 0), v => callOnUpdate(v.x), time);
        tween._from = new Vector3(from, 0, 0);
        return tween;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, () => gameObject.transform.position, to, v => gameObject.transform.position = v, time);

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, () => gameObject.transform.localPosition, to, v => gameObject.transform.localPosition = v, time);

    public static LTDescr moveY(GameObject gameObject, float to, float time) =>
        Add(gameObject, () => new Vector3(gameObject.transform.position.y, 0, 0), new Vector3(to, 0, 0),
            v => gameObject.transform.position = With(gameObject.transform.position, 1, v.x), time);

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) =>
        Add(gameObject, () => new Vector3(gameObject.transform.localPosition.y, 0, 0), new Vector3(to, 0, 0),
            v => gameObject.transform.localPosition = With(gameObject.transform.localPosition, 1, v.x), time);

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) =>
        Add(gameObject, () => gameObject.transform.localScale, to, v => gameObject.transform.localScale = v, time);

    public static LTDescr scaleX(GameObject gameObject, float to, float time) =>
        Add(gameObject, () => new Vector3(gameObject.transform.localScale.x, 0, 0), new Vector3(to, 0, 0),
            v => gameObject.transform.localScale = With(gameObject.transform.localScale, 0, v.x), time);

    public static LTDescr rotateY(GameObject gameObject, float to, float time) => Rotate(gameObject, 1, to, time);
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) => Rotate(gameObject, 2, to, time);

    private static LTDescr Rotate(GameObject gameObject, int axis, float to, float time)
    {
        var transform = gameObject.transform;
        return Add(gameObject, () => new Vector3(axis == 1 ? transform.localEulerAngles.y : transform.localEulerAngles.z, 0, 0),
            new Vector3(to, 0, 0), v => transform.localEulerAngles = With(transform.localEulerAngles, axis, v.x), time);
    }

    public static void cancel(GameObject gameObject) => s_tweens.RemoveAll(t => t._target == gameObject);
    public static void cancel(GameObject gameObject, int uniqueId) => s_tweens.RemoveAll(t => t._target == gameObject && t.id == uniqueId);

    internal static float Ease(LeanTweenType type, float t)
    {
        const float back = 1.70158f;
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeOutBack: t -= 1f; return t * t * ((back + 1f) * t + back) + 1f;
            case LeanTweenType.easeInOutBack:
                {
                    float s = back * 1.525f;
                    t *= 2f;
                    if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
                    t -= 2f;
                    return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
                }
            case LeanTweenType.easeOutElastic:
                return t <= 0f || t >= 1f ? t : (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
            case LeanTweenType.easeInOutElastic:
                {
                    if (t <= 0f || t >= 1f) return t;
                    double c = 2 * Math.PI / 4.5;
                    return t < 0.5f
                        ? (float)(-(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * c)) / 2)
                        : (float)(Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * c) / 2 + 1);
                }
            case LeanTweenType.easeOutBounce:
                {
                    const float n = 7.5625f, d = 2.75f;
                    if (t < 1f / d) return n * t * t;
                    if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
                    if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
                    t -= 2.625f / d;
                    return n * t * t + 0.984375f;
                }
            default: return t;
        }
    }
}
