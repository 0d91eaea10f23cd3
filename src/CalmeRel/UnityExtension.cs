using UnityEngine;
using UnityEngine.UI;

namespace CalmeRel
{
    public static class UnityExtension
    {
        public static bool IsMobileDevice()
        {
            return Application.platform == RuntimePlatform.Android ||
                   Application.platform == RuntimePlatform.IPhonePlayer;
        }

        // Random true or false.
        public static bool YesOrNo()
        {
            return UnityEngine.Random.Range(0, 2) == 0;
        }

        public static void SetPositionX(this GameObject target, float x)
        {
            Vector3 position = target.transform.position;
            position.x = x;
            target.transform.position = position;
        }

        public static void SetPositionY(this GameObject target, float y)
        {
            Vector3 position = target.transform.position;
            position.y = y;
            target.transform.position = position;
        }

        // Moves the transform of the component.
        public static void SetPositionX(this Component target, float x)
        {
            target.gameObject.SetPositionX(x);
        }

        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        public static void SetAlpha(this SpriteRenderer sprite, float alpha)
        {
            Color color = sprite.color;
            color.a = alpha;
            sprite.color = color;
        }

        public static void FadeOutAlpha(this Graphic graphic, float seconds, float delay = 0f)
        {
            LeanTween.value(graphic.gameObject, (float alpha) => { graphic.SetAlpha(alpha); }, graphic.color.a, 0f, seconds).setDelay(delay);
        }

        public static void FadeOutAlpha(this SpriteRenderer sprite, float seconds, float delay = 0f)
        {
            LeanTween.value(sprite.gameObject, (float alpha) => { sprite.SetAlpha(alpha); }, sprite.color.a, 0f, seconds).setDelay(delay);
        }

        // Alpha ping-pong between 0 and 1; float.MaxValue blinks until the object goes.
        public static void Blink(this Graphic graphic, float interval, float duration)
        {
            int tweenID = LeanTween.value(graphic.gameObject, (float alpha) => { graphic.SetAlpha(alpha); }, 0f, 1f, interval).setLoopPingPong().id;
            if (duration == float.MaxValue)
            {
                return;
            }

            DelegationWorker.CreateReservedJob(duration, () =>
            {
                if (graphic != null)
                {
                    LeanTween.cancel(graphic.gameObject, tweenID);
                    graphic.SetAlpha(1f);
                }
            });
        }

        public static void ScaleToOneWithEaseBackTween(this GameObject target, float seconds = 0.25f)
        {
            target.transform.localScale = Vector3.one * 0.1f;
            LeanTween.scale(target, Vector3.one, seconds).setEase(LeanTweenType.easeOutBack);
        }

        // Turns the object about Z to face the target; returns the normalized direction to it.
        public static Vector3 RotateToTargetInHorizontal2D(this GameObject source, GameObject target)
        {
            Vector3 direction = target.transform.position - source.transform.position;
            direction.z = 0f;
            direction = direction.normalized;

            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            source.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            return direction;
        }

        // Flies a world object along a quadratic Bezier curve to the world point under a UI object.
        // The curve first swings away from the target (sideFactor) and up (curveHeight).
        // The UI lives in screen pixels (overlay canvas), so the canvas itself is not needed.
        public static void FollowUguiObjectWithDrawingCurve(this GameObject source, RectTransform canvas, RectTransform targetUI, Camera worldCamera, float curveHeight, float sideFactor, float seconds)
        {
            Vector3 start = source.transform.position;
            Vector3 end = UIToWorldPoint(targetUI, worldCamera, start.z);
            float side = (end.x > start.x) ? -sideFactor : sideFactor;
            Vector3 control = start + new Vector3(side, curveHeight, 0f);

            LeanTween.value(source, (float t) =>
            {
                // The camera may move during the flight, so follow the target's current point.
                end = UIToWorldPoint(targetUI, worldCamera, start.z);
                float u = 1f - t;
                source.transform.position = (u * u * start) + (2f * u * t * control) + (t * t * end);
            }, 0f, 1f, seconds).setEase(LeanTweenType.easeInQuad);
        }

        private static Vector3 UIToWorldPoint(RectTransform targetUI, Camera worldCamera, float z)
        {
            Vector3 point = worldCamera.ScreenToWorldPoint(targetUI.position);
            point.z = z;
            return point;
        }
    }
}
