/*
 * Runs a three-step countdown on a Text label and then calls a resume callback. Activate spawns a
 * throwaway GameObject carrying this component. Initialize shows "3" and beeps, and Update moves
 * the label on once per elapsed second, then invokes the callback and destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 3초 동안 카운트다운한 뒤 다시 흐르게 한다.
/// </summary>
public class PauseResumer : MonoBehaviour
{
    public static void Activate(UnityEngine.UI.Text labelToCountDown, Action onResume)
    {
        var go = new GameObject("PauseResumer");
        go.AddComponent<PauseResumer>().Initialize(labelToCountDown, onResume);
    }

    private void Initialize(UnityEngine.UI.Text labelToCountDown, Action onResume)
    {
        _onResumeAction = onResume;
        _countDownLabel = labelToCountDown;
        _countDownLabel.text = "3";
        // Unscaled time keeps counting while Time.timeScale is zero, so the countdown advances
        // even when the game is paused.
        _startTimeOnAwake = Time.unscaledTime;

        SoundManager.Instance.PlayEffectSound("Sounds/SFX/countdown_beep");
    }

    private Text _countDownLabel;
    private Action _onResumeAction;
    private float _startTimeOnAwake;
    
    private void Update()
    {
        if (_onResumeAction == null || null == _countDownLabel)
        {
            return;
        }

        // The label text doubles as the countdown state, and each step returns, so at most one
        // step happens per frame. If started at 10.0 s, "2" appears on the first frame after 11.0
        // s.
        if (_startTimeOnAwake + 1f < Time.unscaledTime && _countDownLabel.text == "3")
        {
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/countdown_beep");
            _countDownLabel.text = "2";
            return;
        }

        if (_startTimeOnAwake + 2f < Time.unscaledTime && _countDownLabel.text == "2")
        {
            SoundManager.Instance.PlayEffectSound("Sounds/SFX/countdown_beep");
            _countDownLabel.text = "1";
            return;
        }
                
        if (_startTimeOnAwake + 3f < Time.unscaledTime && _countDownLabel.text == "1" && _onResumeAction != null)
        {
            _onResumeAction();
            _onResumeAction = null;
            Destroy(this.gameObject);
        }
    }
}
