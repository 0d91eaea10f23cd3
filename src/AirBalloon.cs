using UnityEngine;

/// <summary>
/// The balloon above the last floor: the player boarding it clears the stage.
/// </summary>
public class AirBalloon : MonoBehaviour
{
    private bool _boarded;

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (_boarded || collider.tag != "Player")
        {
            return;
        }

        _boarded = true;
        collider.gameObject.GetComponent<Player>().GetOnAirballoon();
        SceneDirector.Notification.Send(Notifications.StageClear);
    }
}
