using UnityEngine;

/// <summary>
/// The finger of the tutorial. It is hidden at scene load and shown by the tutorial steps.
/// </summary>
public class GuideFinger : MonoBehaviour
{
    public enum eGuideType
    {
        Touch,
        HoldingTouch,
        SwipeToSide,
        SwipeToDown
    }

    private static GuideFinger s_instance;

    public static GuideFinger Show()
    {
        if (s_instance == null)
        {
            Debug.LogError("[GuideFinger]not found in the scene");
            return null;
        }

        s_instance.gameObject.SetActive(true);
        return s_instance;
    }

    public static void Hide()
    {
        if (s_instance != null)
        {
            s_instance.gameObject.SetActive(false);
        }
    }

    // Plays the animation of the same name.
    public void Guide(eGuideType type)
    {
        GetComponent<Animator>().Play(type.ToString());
    }

    private void Awake()
    {
        s_instance = this;
        gameObject.SetActive(false);
    }
}
