/*
 * Flies a coin object from a world position to a UI target, then hands it back for pooling. The
 * four static fields configure every trail, and Create silently does nothing until all of them are
 * set. Do starts a curved follow lasting FlyingCoinSeconds and schedules hiding, a sound and a
 * pooling notification right after it.
 */
using UnityEngine;
using CalmeRel;

public class CoinTrail : MonoBehaviour {

	public static Camera WorldCamera = null;
	public static Transform RootTransform = null;
	public static RectTransform CanvasTransform = null;
	public static RectTransform TargetUITransform = null;

	private Vector3 _targetPosition = Vector3.zero;

	public static void Create(GameObject instaniatedObject, Vector3 startPosition) {

		if(null == RootTransform || null == WorldCamera || null == CanvasTransform || null == TargetUITransform) {
			return;
		}

		instaniatedObject.transform.SetParent(RootTransform);
		instaniatedObject.transform.position = startPosition;

		CoinTrail comp = instaniatedObject.GetComponent<CoinTrail>();
		if(null == comp) {
			comp = instaniatedObject.AddComponent<CoinTrail>();
		}

		comp.Do();
	}

	public void Do() {
		gameObject.FollowUguiObjectWithDrawingCurve(CanvasTransform, TargetUITransform, WorldCamera, 0.5f, 1.5f, GameData.Property.FlyingCoinSeconds);

		// The extra 0.01s makes the cleanup run after the flight has finished.
		DelegationWorker.CreateReservedJob(GameData.Property.FlyingCoinSeconds + 0.01f, () => {
			gameObject.SetActive(false);
			SoundManager.Instance.PlayEffectSound("Sounds/SFX/coin_pocketed");
			SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);
		});
    }
}
