/*
 * Title screen shown before play. OnGameReady activates the root and starts a ping-pong alpha
 * blink on the touch label. OnGameStart fades the title, stops the blink, slides the buttons away
 * in a staggered order and deactivates the root after one second. The stored tween id lets the
 * blink be cancelled, and 0 means none is running.
 */
using UnityEngine;
using UnityEngine.UI;
using CalmeRel;

[System.Serializable]
public class GameReadyUI {
	public GameObject RootObject;

	public Image TitleImage;

	public Text StartToTouchLabel;

	public GameObject CharacterButtonObject;
	public GameObject LeaderBoardButtonObject;
	public GameObject AchivementButtonObject;
	public GameObject SettingButtonObject;

	public GameObject EasterEggButtonObject;
	public Image EasterEggArrow;

	private int _labelBlinkTweenID = 0;

	public void OnGameReady() {

		if(RootObject.activeSelf == false) {
			RootObject.SetActive(true);
			TitleImage.SetAlpha(1);
		}

		BlinkTouchToStartLabel();
	}

	public void OnGameStart() {
		TitleImage.FadeOutAlpha(0.5f, 0);

		StopBlinkTouchToStartLabel();

		HideButtons();

        DelegationWorker.CreateReservedJob(1, () => {
            RootObject.SetActive(false);
        });
	}

	public void BlinkTouchToStartLabel() {
		StartToTouchLabel.gameObject.SetActive(true);
		
		// Alpha goes 0 to 1 over 0.5s and back, looping until cancelled.
		_labelBlinkTweenID = LeanTween.value(StartToTouchLabel.gameObject, (float value) => {
			StartToTouchLabel.SetAlpha(value);
		}, 0, 1, 0.5f).setLoopPingPong().id;
	}

	/// <summary>
	/// Leaves the label hidden but at full alpha, so the next show starts opaque.
	/// </summary>
	public void StopBlinkTouchToStartLabel() {
		if(_labelBlinkTweenID != 0) {
			LeanTween.cancel(StartToTouchLabel.gameObject, _labelBlinkTweenID);
			_labelBlinkTweenID = 0;
		}

		StartToTouchLabel.gameObject.SetActive(false);
		StartToTouchLabel.SetAlpha(1);
	}

	/// <summary>
	/// The character and easter-egg buttons move at once, then settings, achievements and
	/// leaderboard follow 0.15s apart. The easter egg goes up to 500 while the others drop to -50.
	/// </summary>
	public void HideButtons() {
		
		LeanTween.moveLocalY(CharacterButtonObject, -50, 0.4f).setEase(LeanTweenType.easeInQuad);
		LeanTween.moveLocalY(EasterEggButtonObject, 500, 0.4f).setEase(LeanTweenType.easeInQuad);

        DelegationWorker.CreateReservedJob(0.15f, () => {
            LeanTween.moveLocalY(SettingButtonObject, -50, 0.4f).setEase(LeanTweenType.easeInQuad);
		});

        DelegationWorker.CreateReservedJob(0.3f, () =>{
            LeanTween.moveLocalY(AchivementButtonObject, -50, 0.4f).setEase(LeanTweenType.easeInQuad);
		});

        DelegationWorker.CreateReservedJob(0.45f, () => { 
            LeanTween.moveLocalY(LeaderBoardButtonObject, -50, 0.4f).setEase(LeanTweenType.easeInQuad);
        });
	}

	/// <summary>
	/// The current scale is captured as the target, then the button is squashed to (0.6, 0.01) and
	/// bounced back. The arrow blink lasts float.MaxValue seconds, so it runs for the rest of the
	/// session.
	/// </summary>
	public void ActivateEasterEgg() {
		Vector3 destScale = EasterEggButtonObject.transform.localScale;

		EasterEggButtonObject.transform.localScale = new Vector3(0.6f, 0.01f, 1);
		EasterEggButtonObject.SetActive(true);

		LeanTween.scale(EasterEggButtonObject, destScale, 0.5f).setEase(LeanTweenType.easeOutBounce);
		EasterEggArrow.Blink(0.5f, float.MaxValue);
	}
}
