/*
 * A coin pocket waits a random 2 to 3 seconds, then hops 0.5 units up and back down. It sends
 * CoinPocketJumped at take-off and CoinPocketLanded on landing, and repeats this until the
 * player's trigger contact loots it. Looting sends ItemLooted with a random coin count,
 * deactivates the object and sends NeedsToObjectPooling. OnEnable resets all three state fields,
 * so a pooled pocket starts fresh on each reactivation, and OnDisable cancels its tweens.
 */
using UnityEngine;

/// <summary>
/// A pocket of coins that hops on its floor now and then; the player loots it by touching it.
/// </summary>
public class CoinPocket : MonoBehaviour
{
    private const float MinSecondsToHop = 2f;
    private const float MaxSecondsToHop = 3f;
    private const float HopHeight = 0.5f;
    private const float HopSeconds = 0.2f;     // up, then the same down

    private float _secondsToHop;
    private bool _hopping;
    private bool _looted;

    private void OnEnable()
    {
        _looted = false;
        _hopping = false;
        // Float range, so each wait falls between 2 and 3 seconds.
        _secondsToHop = UnityEngine.Random.Range(MinSecondsToHop, MaxSecondsToHop);
    }

    private void OnDisable()
    {
        // A pocket looted mid-hop is disabled while its tweens run; cancelling them stops the
        // movement, and _hopping stays set until OnEnable clears it.
        LeanTween.cancel(gameObject);
    }

    private void Update()
    {
        if (_hopping || _looted)
        {
            return;
        }

        _secondsToHop -= Time.deltaTime;
        if (_secondsToHop <= 0f)
        {
            Hop();
        }
    }

    private void Hop()
    {
        _hopping = true;
        // Taken before rising, so the drop returns to the same height.
        float landingY = transform.position.y;
        SceneDirector.Notification.Send(Notifications.CoinPocketJumped, gameObject);

        LeanTween.moveY(gameObject, landingY + HopHeight, HopSeconds).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
        {
            LeanTween.moveY(gameObject, landingY, HopSeconds).setEase(LeanTweenType.easeInQuad).setOnComplete(() =>
            {
                _hopping = false;
                _secondsToHop = UnityEngine.Random.Range(MinSecondsToHop, MaxSecondsToHop);
                SceneDirector.Notification.Send(Notifications.CoinPocketLanded, gameObject);
            });
        });
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (_looted || collider.tag != "Player")
        {
            return;
        }

        _looted = true;
        // The coin count comes from GameData.BM each time a pocket is looted.
        SceneDirector.Notification.Send(Notifications.ItemLooted, eItemType.CoinPocket, GameData.BM.GetRandomCoinsInCoinPocket());

        // Back to the pool.
        gameObject.SetActive(false);
        SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);
    }
}
