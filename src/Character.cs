/*
 * Controls one character's visible look: a prefab instance under LookObjectRoot whose sprite
 * renderers SaveDefaultMaterials records, first in Awake and again on each ChangeCharacterLook.
 * Facing is a 180-degree Y rotation of LookObjectRoot. The glow, gray and resurrection effects put
 * one new copy of a Resources material on every recorded renderer, and LeanTween animates them.
 * ResetMaterials then restores the first renderer's original material. Only the endless glow keeps
 * a tween id, so ResetGlow can cancel it.
 */
using UnityEngine;
using System;

public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
    public MonoPInvokeCallbackAttribute(Type type) { }
}

public class Character : MonoBehaviour {
    public GameObject LookObjectRoot;
    public Animator LinkedAnimator;

    /// <summary>
    /// Reads back the 180-degree yaw that FlipX(true) writes; any other angle means facing left.
    /// </summary>
    public bool IsLookingToRight
    {
        get
        {
            return LookObjectRoot.transform.localEulerAngles.y == 180.0f;
        }
    }    

    public void FlipX(bool lookToRight)
    {
        if (lookToRight)
        {
            LookObjectRoot.transform.rotation = Quaternion.Euler(0, 180, 0);
        }
        else {
            LookObjectRoot.transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Both are replaced by SaveDefaultMaterials, so after a look change they cover only the new
    /// look object, not the old one.
    /// </summary>
    protected SpriteRenderer[] _spriteRenderers;
    private Material _defaultMaterial;
    /// <summary>
    /// Zero means no endless glow is running; only the looping branch of Glow stores an id here.
    /// </summary>
    private int _glowEffectTweenID;

    public void ResetMaterials() {        
        foreach (SpriteRenderer sprite in _spriteRenderers)
        {
            // Assigning sharedMaterial replaces the per-instance copies the effects put on,
            // leaving every renderer on the one default material.
            sprite.sharedMaterial = _defaultMaterial;
        }
    }

    public void SetGraySprite() {
        Material newMaterial = Instantiate<Material>(Resources.Load<Material>("Materials/GraySprite"));
        foreach (SpriteRenderer sprite in _spriteRenderers)
        {
            sprite.material = newMaterial;
        }        
    }

    public void ScaleUpForMoment(float factor, float seconds = 0.25f)
    {
        // Ping-pong with two loops goes out to (factor, factor, 1) and back once, about 2 ×
        // seconds in total, so 0.5 s by default.
        LeanTween.scale(LookObjectRoot, new Vector3(factor, factor, 1), seconds)
            .setEase(LeanTweenType.easeInOutBack)
            .setLoopPingPong()
            .setLoopCount(2);        
    }

    [ContextMenu("Reset Glow")]
    public void ResetGlow() {
        // Materials are restored even when no glow tween was running.
        if (0 != _glowEffectTweenID) {
            LeanTween.cancel(this.gameObject, _glowEffectTweenID);
            _glowEffectTweenID = 0;
        }

        ResetMaterials();
    }

    public void Glow(Color targetColor, float seconds = 0.0f) {
        if(0 != _glowEffectTweenID) {
            ResetGlow();
        }

        Material originGlowEffect = Resources.Load<Material>("Materials/Glow");
        Material newGlowEffect = Instantiate<Material>(originGlowEffect);
        foreach (SpriteRenderer sprite in _spriteRenderers) {
            sprite.material = newGlowEffect;
        }

        newGlowEffect.SetColor("_Color", targetColor);

        // With seconds > 0 the strength rises from 0 to 0.8 and falls back once, each leg taking
        // seconds. Otherwise it pulses with 0.2-second legs until ResetGlow cancels it.
        if (0.0f < seconds)
        {
            LeanTween.value(this.gameObject, (updatedValue) =>
            {                
                newGlowEffect.SetFloat("_GlowStrength", updatedValue);
            }, 0.0f, 0.8f, seconds)
                .setLoopPingPong()
                .setLoopCount(2)
                .setEase(LeanTweenType.easeInOutQuad);
        }
        else {
            _glowEffectTweenID = LeanTween.value(this.gameObject, (updatedValue) =>
            {
                newGlowEffect.SetFloat("_GlowStrength", updatedValue);
            }, 0.0f, 0.8f, 0.2f).setLoopPingPong().setEase(LeanTweenType.easeInOutQuad).id;
        }
    }

    public virtual GameObject ChangeCharacterLook(eCharacterType characterType)
    {
        // Null is returned, with the current look untouched, when the type has no record or its
        // Look prefab fails to load.
        GameInfoRecord characterInfo = GameData.CharacterInfo(characterType);
        if (null == characterInfo)
        {
            Debug.Log("[Player::ChangeLook]Unregistered character type - " + characterType);
            return null;
        }

        string resourcePath = characterInfo.GetResourcePath("Look");
        GameObject prefab = Resources.Load<GameObject>(resourcePath);
        if (null == prefab)
        {
            Debug.LogError("[Player::ChangeLook]not found prefab path - " + resourcePath);
            return null;
        }

        // Only the first child is taken as the old look. It is detached before Destroy, which is
        // deferred to the end of the frame, so later GetChild(0) and Find calls see only the new
        // look.
        if (0 < LookObjectRoot.transform.childCount)
        {
            Transform oldLookTransform = LookObjectRoot.transform.GetChild(0);
            oldLookTransform.parent = null;
            Destroy(oldLookTransform.gameObject);
        }

        LookObjectRoot.transform.rotation = Quaternion.identity;

        GameObject newLookObject = Instantiate<GameObject>(prefab);
        SaveDefaultMaterials(newLookObject);
        newLookObject.transform.parent = LookObjectRoot.transform;
        newLookObject.transform.localPosition = Vector3.zero;
        newLookObject.transform.localScale = Vector3.one;

        if (eCharacterType.Hitter == characterType) {
            GetBatObjectOfHitter().SetActive(false);
        }
        
        return newLookObject;
    }

    [ContextMenu("ResurrectionEffect")]
    public float ShowResurrectionEffect(float scaleSeconds = 1.5f, float delaySecondsBeforeColorize = 0.5f, float colorizeSeconds = 0.5f) {               
        // Squashes to 1.6× width and 0.05× height, e.g. (1,1,1) becomes (1.6, 0.05, 1), before
        // tweening back over scaleSeconds.
        Vector3 originScale = LookObjectRoot.transform.localScale;
        Vector3 newScale = originScale;
        newScale.x *= 1.6f;
        newScale.y *= 0.05f;        

        Material originGlowEffect = Resources.Load<Material>("Materials/Glow");
        Material newGlowEffect = Instantiate<Material>(originGlowEffect);
        foreach (SpriteRenderer sprite in _spriteRenderers)
        {
            sprite.material = newGlowEffect;
        }
        newGlowEffect.SetColor("_Color", Colors.WhiteGlow);        
        newGlowEffect.SetFloat("_GlowStrength", 1.0f);
        LookObjectRoot.transform.localScale = newScale;

        LeanTween.scale(LookObjectRoot, originScale, scaleSeconds);
        
        SoundManager.Instance.PlayEffectSound("Sounds/SFX/Skill/SkillActivated");                
        // The glow fade starts once the squash and the delay have passed; on completion the scale
        // is forced back and the default materials return.
        DelegationWorker.CreateReservedJob(scaleSeconds + delaySecondsBeforeColorize, () => {            
            LeanTween.value(this.gameObject, (updatedValue) => {
                newGlowEffect.SetFloat("_GlowStrength", updatedValue);                
            }, 1.0f, 0.0f, colorizeSeconds)
                .setOnComplete(() => {
                    LookObjectRoot.transform.localScale = originScale;
                    ResetMaterials(); });
        }); 

        // Total length for callers to wait on: 1.5 + 0.5 + 0.5 = 2.5 seconds with the defaults.
        return scaleSeconds + delaySecondsBeforeColorize + colorizeSeconds;
    }    

    public void SaveDefaultMaterials(GameObject targetObject) {
        _spriteRenderers = targetObject.GetComponentsInChildren<SpriteRenderer>();
        // The first renderer's material stands for all of them, so the target needs at least one
        // SpriteRenderer.
        _defaultMaterial = _spriteRenderers[0].sharedMaterial;
    }

    public void StopAnimation()
    {
        if (null != LinkedAnimator) {
            LinkedAnimator.Rebind();
            LinkedAnimator.enabled = false;
        }
    }

    protected GameObject GetBatObjectOfHitter() {
        // Instantiated looks carry the "(Clone)" suffix, so that path is tried before the plain
        // name of a look placed in the scene.
        Transform batTransform = LookObjectRoot.transform.Find("BaseballPlayer(Clone)/Bat");
        if (null == batTransform) {
            batTransform = LookObjectRoot.transform.Find("BaseballPlayer/Bat");
        }

        return batTransform.gameObject;
    }

    virtual protected void Awake() {
        // Lets the effects and ResetMaterials work on the look already under LookObjectRoot before
        // any ChangeCharacterLook.
        SaveDefaultMaterials(LookObjectRoot);
    }

	virtual protected void Start () {
    }

    virtual protected void FixedUpdate () {
    }
}
