/*
 * Shows a floating "+N" coin label for a world position: Create puts a pooled object under
 * RootTransform, places it at that point's screen position and ensures it has this component, and
 * Show animates it, fades it from 0.75s and at 1.1s sends it back through a pooling notification.
 * RootTransform and TargetCamera must be set before Create.
 */
using UnityEngine;
using UnityEngine.UI;
using CalmeRel;

public class AcquiredCoinPopup : MonoBehaviour
{
    public static Transform RootTransform;
    public static Camera    TargetCamera;    

    public static void Create(GameObject instaniatedObject, Vector3 position, int coinCount)
    {        
        instaniatedObject.transform.SetParent(RootTransform);
        instaniatedObject.transform.localPosition = Vector3.zero;                        

        // The screen point replaces the zeroed local position set above.
        Vector3 screenPos = TargetCamera.WorldToScreenPoint(position);
        instaniatedObject.transform.position = screenPos;

        AcquiredCoinPopup popup = instaniatedObject.GetComponent<AcquiredCoinPopup>();
        if(null == popup)
        {
            popup = instaniatedObject.AddComponent<AcquiredCoinPopup>();
        }
        
        popup.Show(coinCount);
    }

    private void Show(int count)
    {        
        Text text = transform.GetComponentInChildren<Text>();
        text.text = "+" + count.ToString();
        Graphic[] uiGraphics = transform.GetComponentsInChildren<Graphic>();
        foreach (Graphic ui in uiGraphics)
        {
            // Alpha is reset to full because a pooled object may still hold the faded alpha from
            // its last use.
            ui.SetAlpha(1f);
        }

        LeanTween.moveY(gameObject, transform.position.y + 75f, 1.0f);
        gameObject.ScaleToOneWithEaseBackTween(0.25f);        
        DelegationWorker.CreateReservedJob(0.75f, () =>
        {
            foreach (Graphic ui in uiGraphics)
            {
                ui.FadeOutAlpha(0.25f);
            }
        });

        DelegationWorker.CreateReservedJob(1.1f, () =>
        {
            SceneDirector.Notification.Send(Notifications.NeedsToObjectPooling, gameObject);                       
        });        
    }
}
