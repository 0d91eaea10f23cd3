/*
 * Runs the character-select screen: Awake loads the saved user, shows their selected character,
 * subscribes to the store's purchase events, and listens for PurchaseCharacter requests. A request
 * records the wanted type in _typeOnPurchase, which the purchase callbacks read later. A completed
 * purchase, or one rejected as a duplicate transaction, shows a message and then unlocks and
 * selects that character. Other failures show a message, and a cancel only restores the start
 * button. OnDestroy removes the purchase handlers, and Escape input starts the game.
 */
using EasyMobile;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

public class CharacterSelectSceneDirector : SceneDirector
{
    public CharacterSelectUI UI;
    public LoadingScreen LoadingUI;

    /// <summary>
    /// Character type of the purchase in progress; written by the PurchaseCharacter observer and
    /// read by the failure and unlock paths.
    /// </summary>
    private eCharacterType _typeOnPurchase = eCharacterType.Zombie;

    protected override void Awake()
    {
        base.Awake();

        Type = eDirectorType.CharacterSelection;

        var user = new UserData();
        user.Load();

        UI.SetUser(user);
        UI.OnSelect(user.SelectedCharacter);

        // Handlers are added here and removed in OnDestroy, so they only run while this director
        // exists.
        InAppPurchasing.PurchaseCompleted += OnPurchaseCompleted;
        InAppPurchasing.PurchaseFailedWithReason += OnPurchaseFailed;

        SceneDirector.Notification.AddObserver(Notifications.PurchaseCharacter, (int notiID, object[] parameters) =>
        {
            // When the store isn't ready, no purchase starts; the start button comes back and a
            // not-ready message is shown instead.
            if (InAppPurchasing.IsInitialized())
            {
                // parameters[0] must be an eCharacterType; it is kept so the async callbacks know
                // which character was bought.
                _typeOnPurchase = (eCharacterType)parameters[0];
                InAppPurchasing.Purchase(GameData.ProductID(_typeOnPurchase));
            }
            else
            {
                UI.StartButtonObject.SetActive(true);
                MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "BM_READY"), null);
            }
        });
    }

    protected override void OnDestroy()
    {
        InAppPurchasing.PurchaseCompleted -= OnPurchaseCompleted;
        InAppPurchasing.PurchaseFailedWithReason -= OnPurchaseFailed;
    }

    protected override void OnInput(InputBroadcaster.eInputType inputType)
    {
        if (InputBroadcaster.eInputType.Escape == inputType)
        {
            StartGame();
        }
    }

    void OnPurchaseCompleted(IAPProduct product)
    {
        MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "BM_SUCCESS"), () =>
        {
            UnlockCharacter();
        });
    }

    void OnPurchaseFailed(IAPProduct product, PurchaseFailureReason reason)
    {
        // A duplicate transaction is handled as a restore, so the character is unlocked the same
        // way as on success.
        if (PurchaseFailureReason.DuplicateTransaction == reason)
        {
            MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "BM_RESTORED"), () =>
            {
                UnlockCharacter();
            });
        }
        else if (PurchaseFailureReason.UserCancelled != reason)
        {
            MessagePopup.SimpleMessage(SceneDirector.String.Get("UI", "BM_FAIL"), null);
            // Non-cancel failures reselect the requested type in the UI after showing the failure
            // message.
            UI.OnSelect(_typeOnPurchase);
        }
        else
        {
            UI.StartButtonObject.SetActive(true);
        }
    }

    /// <summary>
    /// Reloads the saved user rather than reusing Awake's instance, adds and selects the purchased
    /// character, saves, then refreshes every UI part that shows the roster and selection.
    /// </summary>
    private void UnlockCharacter()
    {
        var user = new UserData();
        user.Load();
        user.AddCharacter(_typeOnPurchase);
        user.SetCharacter(_typeOnPurchase);
        user.EnableCollectWormsPost();
        user.Save();
        user.UnlockFriendsAchivementIfCouldBe();

        UI.SetUser(user);
        UI.OnSelect(_typeOnPurchase);
        UI.ChangeCharacter(_typeOnPurchase, true);
        UI.RefreshCharacterButton(_typeOnPurchase);
    }
}
