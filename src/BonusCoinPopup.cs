/*
 * A serializable popup, held as a field of another component, that shows a message and coin count
 * with a sound and runs an optional callback once when confirmed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BonusCoinPopup
{
    public GameObject           RootObject;
    public Text                 MessageLabel;
    public Text                 CoinCountLabel;
    private Action              _onConfirm;

    public void Show(string message, int coinCount, Action onConfirm = null)
    {
        if (null == RootObject)
        {
            return;
        }

        RootObject.SetActive(true);
        MessageLabel.text = message;
        CoinCountLabel.text = string.Format("{0}", coinCount);
        _onConfirm = onConfirm;

        SoundManager.Instance.PlayEffectSound("Sounds/SFX/multi_coin_get1");        
    }

    public void OnConfirm()
    {        
        SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");


        if (null == RootObject)
        {
            return;
        }

        // The callback is cleared after it runs, so a second confirm without a new Show does
        // nothing beyond the click sound.
        RootObject.SetActive(false);
        if(null != _onConfirm)
        {
            _onConfirm();
            _onConfirm = null;
        }
    }
}
