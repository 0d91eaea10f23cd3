/*
 * Serializable game-over panel showing the last floor, best record, coins and reward buttons.
 * SetRecord fills the labels and forwards to SetCoin and SetPlayCount. SetCoin and OnCoin keep
 * _coinCount and decide whether the new-character button shows its label or the coins still
 * missing. OnGameOver reveals the root and tweens it in.
 */
using UnityEngine;
using UnityEngine.UI;
using CalmeRel;

[System.Serializable]
public class GameOverUI {
	public GameObject _rootObject;
	public Text CoinCountText;
	public Text BestRecordFloorText;
	public Text LastFloorText;

	public GameObject AdsButtonObject;
	public GameObject GiftButtonObject;
	public Text RemainTimeTextToNextGift;

	public GameObject CloudButtonObject;

	public GameObject NewCharacterButtonObject;

	public Text NewCharacterButtonText;

	public GameObject NewCharacterForCoinGroup;
	public Text CoinTextToNewCharacter;

    private int _coinCount = 0;

    public void Initialize() {
		_rootObject.SetActive(false);
    }

	public void SetRecord(int lastFloor, UserData userData) {
        LastFloorText.text = lastFloor.ToString();

		string FloorUnit = "F";
        if (StringTable.eLanguage.Korean == SceneDirector.String.Language) {
			FloorUnit = SceneDirector.String.Get("UI", "FLOOR_UNIT");
		}

        // {1:000} pads to three digits, so a best record of 7 shows as 007 followed by the unit.
        // The unit comes from the string table only for Korean; otherwise it is "F".
        BestRecordFloorText.text = string.Format("{0} : {1:000}{2}", SceneDirector.String.Get("UI", "BEST_RECORD"), userData.BestRecord, FloorUnit);

        SetCoin(userData.Coin);

        SetPlayCount(userData.PlayCount);
	}

    /// <summary>
    /// Cycles over six plays: remainders 3 and 5 hide the ads button, 4 hides the gift button and
    /// moves ads into its place, and 0 hides the gift button and shows the cloud button. Remainders
    /// 1 and 2 change nothing. For example, play count 10 gives 4.
    /// </summary>
    public void SetPlayCount(uint count) {

        switch(count % 6) {

            case 3:
                AdsButtonObject.SetActive(false);
                break;
            case 4:
                GiftButtonObject.SetActive(false);
                AdsButtonObject.transform.localPosition = GiftButtonObject.transform.localPosition;
                break;
            case 5:
                AdsButtonObject.SetActive(false);
                break;
            case 0:
                GiftButtonObject.SetActive(false);
                CloudButtonObject.SetActive(true);
                break;
        }
    }

	public void SetCoin(int coinCount) {
        _coinCount = coinCount;

        CoinCountText.text = string.Format("{0:N0}", coinCount);

        SetNewCharacterButton();
	}

    /// <summary>
    /// Adds count (default 1), redraws through SetCoin and pops the label.
    /// </summary>
    public void OnCoin(int count = 1) {
        _coinCount += count;
        SetCoin(_coinCount);
        CoinCountText.gameObject.ScaleToOneWithEaseBackTween();

        SetNewCharacterButton();
    }

	public void SetRecord(int lastFloor, int bestRecordFloor) {
		
	}

	public void OnGameOver(float seondsToNextGift, bool isEnableNewCharacterButton) {
		
		_rootObject.SetActive(true);

		// Slides the root to local y -22 over half a second with an elastic ease.
		LeanTween.moveLocalY(_rootObject, -22,0.5f).setEase(LeanTweenType.easeInOutElastic);
    }

	public void DisableRewardCoinButton(string remainTimeString) {
        RemainTimeTextToNextGift.text = remainTimeString;
	}

    /// <summary>
    /// Shows the plain label once coins reach the threshold. Otherwise it shows the shortfall; for
    /// example, a threshold of 100 with 60 coins shows 40.
    /// </summary>
    void SetNewCharacterButton() {
        if(_coinCount >= GameData.BM.CoinForNewCharacter) {
            NewCharacterButtonText.gameObject.SetActive(true);
            NewCharacterForCoinGroup.SetActive(false);
        }
        else {
            NewCharacterButtonText.gameObject.SetActive(false);
            NewCharacterForCoinGroup.SetActive(true);
            CoinTextToNewCharacter.text = (GameData.BM.CoinForNewCharacter - _coinCount).ToString();
        }
    }
}
