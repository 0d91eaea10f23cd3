/*
 * Draws a text line at the height of the best floor once a game ends: it starts hidden, fills and
 * shows itself on GameOver, then tracks that floor in screen space.
 */
using UnityEngine;
using UnityEngine.UI;

public class BestRecordLine : MonoBehaviour
{
    public Canvas LinkedCanvas;
    public Camera LinkedWorldCamera;    

    private Vector3 _bestFloorPosition = Vector3.zero;

    void Awake()
    {
        this.gameObject.SetActive(false);
        Text lineLabel = this.gameObject.GetComponent<Text>();

        SceneDirector.Notification.AddObserver(Notifications.GameOver, (notiID, parameters) => 
        {            
            int bestRecordFloor = (SceneDirector.Instance as GameSceneDirector).User.BestRecord;
            // Best records below floor 3 leave the line hidden.
            if(bestRecordFloor < 3)
            {
                return;
            }

            GameSceneDirector director = SceneDirector.Instance as GameSceneDirector;
            _bestFloorPosition.y = director.GetFloorHeight(bestRecordFloor);
            lineLabel.text = string.Format("----------------- {0} : {1}{2} -----------------",
                SceneDirector.String.Get("UI", "BEST_RECORD"),
                bestRecordFloor,
                SceneDirector.String.Get("UI", "FLOOR_UNIT"));

            this.gameObject.SetActive(true);
        });
    }

    private void Update()
    {
        // Only y of the world point is set, so x and z stay zero; converting every frame keeps the
        // line on the floor as the camera moves.
        Vector3 screenPos = LinkedWorldCamera.WorldToScreenPoint(_bestFloorPosition);
        this.gameObject.transform.position = screenPos;
    }
}
