using UnityEngine;

/// <summary>
/// A coin on a floor: the player loots it by touching it.
/// </summary>
public class Coin : MonoBehaviour
{
    private bool _looted;

    private void OnEnable()
    {
        // A pooled coin is reused, so the flag must be cleared each time it is shown again.
        _looted = false;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // The flag stops a second trigger, before the deactivation takes effect, from counting the
        // coin twice.
        if (_looted || collider.tag != "Player")
        {
            return;
        }

        _looted = true;
        SceneDirector.Notification.Send(Notifications.ItemLooted, eItemType.Coin, 1);

        // Back to the pool.
        gameObject.SetActive(false);
        SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);
    }
}
