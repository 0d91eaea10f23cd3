/*
 * In-game HUD for floor, coins, pause and a dim overlay. The lifecycle methods (OnGameReady,
 * OnGameStart, OnGameOver, OnPause, OnResume) toggle the pause and resume buttons and Dim.
 * OnGameStart also drops the floor group and pause button in with delays. The coin count lives in
 * _coinCount and is either set at once or counted up over time. Dim also serves as the blink
 * overlay, with its original color saved in OnGameReady.
 */
using UnityEngine;
using UnityEngine.UI;
using CalmeRel;

[System.Serializable]
public class HUD {
    public GameObject RootObject;
    public GameObject FloorGroupObject;
    public Image Dim;
    public Image CoinSprite;
    public Text CoinLabel;
    public Text FloorLabel;
    public Text BestFloorLabel;
    public Text AverageFloorLabel;

    public GameObject PauseButton;
    public GameObject ResumeButton;

    public Text NotifyingLabel;

    private int _coinCount = 0;
    private Color _originDimColor;
    private int _notifyingLabelTweenID = 0;


    public void OnGameReady() {

        FloorLabel.text = "1";
        // Saved so BlinkScreen can restore it, so OnGameReady must run before any blink.
        _originDimColor = Dim.color;

        PauseButton.SetActive(false);
        Dim.gameObject.SetActive(true);
    }

    public void OnGameStart() {
        RootObject.SetActive(true);

        PauseButton.SetActive(true);
        ResumeButton.SetActive(false);
        Dim.gameObject.SetActive(false);

        Vector3 buttonPosition = PauseButton.transform.localPosition;
        float originButtonPositionY = buttonPosition.y;
        // The floor group's target is 74 below its current y. The pause button is lifted 100 now
        // and tweened back to its original y one second later, with the floor group following at
        // 0.8s.
        float originFloorGroupPositionY = FloorGroupObject.transform.localPosition.y - 74;

        buttonPosition.y += 100;
        PauseButton.transform.localPosition = buttonPosition;

        DelegationWorker.CreateReservedJob(0.8f, () => {
            LeanTween.moveLocalY(FloorGroupObject, originFloorGroupPositionY, 0.6f).setEase(LeanTweenType.easeOutElastic);
        });

        DelegationWorker.CreateReservedJob(1f, () => {
            LeanTween.moveLocalY(PauseButton.gameObject, originButtonPositionY, 0.6f).setEase(LeanTweenType.easeOutElastic);
        });
    
    }

    public void OnGameOver() {
        PauseButton.SetActive(false);
        Dim.gameObject.SetActive(true);
    }

    /// <summary>
    /// Tints Dim and flips its active state every blinkInterval for seconds. For example, 0.1 and 1
    /// give about ten flips. A final job then restores the saved color and hides Dim, whatever
    /// state the flips ended in.
    /// </summary>
    public void BlinkScreen(Color blinkColor, float blinkInterval, float seconds) {
        Dim.color = blinkColor;

        DelegationWorker.CreateJobOnPeriod(blinkInterval, seconds, () => {
            if(Dim.gameObject.activeSelf == true) {
                Dim.gameObject.SetActive(false);
            }
            else {
                Dim.gameObject.SetActive(true);
            }
        });

        DelegationWorker.CreateReservedJob(seconds, () => {
            Dim.color = _originDimColor;
            Dim.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Any running blink is cancelled first, so at most one tween drives the label. Hiding also
    /// resets alpha to 1.
    /// </summary>
    public void ToggleNotifyingLabel(bool flag, bool blink = false) {

        NotifyingLabel.gameObject.SetActive(flag);

        if(flag == true) {
            CancelNotifyingLabelBlink();

            if(blink) {
                _notifyingLabelTweenID = LeanTween.value(NotifyingLabel.gameObject, (float value) => {
                    NotifyingLabel.SetAlpha(value);
                }, 0, 1, 0.5f).setLoopPingPong().id;
            }

        }
        else {
            CancelNotifyingLabelBlink();
        }
    }

    void CancelNotifyingLabelBlink() {
        if(_notifyingLabelTweenID != 0) {
            LeanTween.cancel(NotifyingLabel.gameObject, _notifyingLabelTweenID);
            _notifyingLabelTweenID = 0;
        }

        NotifyingLabel.SetAlpha(1);
    }

    public void SetCoin(int coin) {
        _coinCount = coin;

        CoinLabel.text = string.Format("{0:N0}", coin);
    }

    public void SetBestRecord(int floor) {
        string FloorUnit = "F";
        if (StringTable.eLanguage.Korean == SceneDirector.String.Language) {
            FloorUnit = SceneDirector.String.Get("UI", "FLOOR_UNIT");
        }

        BestFloorLabel.text = string.Format("{0} : {1:000}{2}", SceneDirector.String.Get("UI", "BEST_RECORD"), floor, FloorUnit);
    }

    public void SetAverageRecord(uint floor) {
        // Uses fixed Korean text instead of the string table, with the floor padded to two digits.
        AverageFloorLabel.text = string.Format("평균기록 : {0:00}층", floor);
    }

    public void OnCoin(int count = 1) {
        _coinCount += count;
        SetCoin(_coinCount);
        CoinLabel.gameObject.ScaleToOneWithEaseBackTween();
    }

    /// <summary>
    /// Example with 3 coins: playTime is 0.25 + 0.24 = 0.49s. Ticks every 0.08s add one coin for
    /// the first 3 ticks. At 0.59s the final job adds 3 - min(loopCount, 3), so the total always
    /// ends exactly 3 higher even if fewer ticks ran.
    /// </summary>
    public void OnCoinPocket(int coinCountToAdd) {
        float playTime = 0.25f + 0.08f * coinCountToAdd;

        int loopCount = 0;
        DelegationWorker.CreateJobOnPeriod(0.08f, playTime, () => {
            if(++loopCount <= coinCountToAdd) {
                SetCoin(_coinCount + 1);
            }
        });

        DelegationWorker.CreateReservedJob(playTime + 0.1f, () => {
            SetCoin(_coinCount + coinCountToAdd - Mathf.Min(loopCount, coinCountToAdd));
        });
    }

    public void OnPause() {
        Dim.gameObject.SetActive(true);
        PauseButton.SetActive(false);
        ResumeButton.SetActive(true);
    }

    public void OnResume() {
        Dim.gameObject.SetActive(false);
        PauseButton.SetActive(true);
        ResumeButton.SetActive(false);
    }
}
