/*
 * Runs a character selection screen. SetUser stores the user data, fills the collected and total
 * counters, and builds a four-column grid of buttons once. After that, OnSelect updates the
 * preview, the lock or arrow icon, the price and the button frames for the tapped character.
 * OnGameStart either saves an owned character and starts the game, or hides the start button and
 * sends a purchase notification. A second group of methods drives a gacha reveal through staggered
 * tweens and one-shot callbacks, sharing _selectedType with the selection path.
 */
using System;
using System.Collections.Generic;
using CalmeRel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using EasyMobile;

public class CharacterSelectUI : MonoBehaviour {

    #region INSPECTOR
	public Transform SelectedCharacterRoot;
	public Text SelectedCharacterName;
	public Text SpeechLabel;
	public Text SkillDescLabel;
	public GameObject StartButtonObject;
	public GameObject ArrowImageObject;
	public Text PriceLabel;

	public Character SelectedCharacterObject;
	public RectTransform ScrollViewContentsRect;

	public CharacterSelectButton SelectButtonToCopy;

	public SpriteAtlas PotraitAtlas;

	public Text CollectCountLabel;
	public Text TotalCountLabel;

	public GameObject LockIconObject;
    #endregion
    /// <summary>
    /// Character currently in the preview. ChangeCharacter compares against it to skip reloading
    /// the look. It starts at the enum's zero value, and OnResultGacha overwrites it directly.
    /// </summary>
    private eCharacterType _selectedType;
    private UserData _userData;
    private CharacterSelectButton _selectedButton;
    /// <summary>
    /// Taken from the saved random-selection flag in SetUser and cleared once the player picks a
    /// specific character.
    /// </summary>
    private Boolean _toggledRandomSelection;

    /// <summary>
    /// Maps each cloned button's character type to its button so one button can be redrawn. A
    /// non-empty table also makes SetScrollViewContents return early. The template button is never
    /// added here.
    /// </summary>
    private Dictionary<eCharacterType, CharacterSelectButton> 
        _characterButtonTable = new Dictionary<eCharacterType, CharacterSelectButton>();

    #region GACHA
    public Text CountDownLabel;
    public GameObject SpeechBaloonRoot;
    public GameObject CloseButtonObject;

    /// <summary>
    /// One-shot gacha callbacks: each is invoked at most once and then cleared by its matching
    /// On...InGachaScene method.
    /// </summary>
    public Action OnPlayInGacha;
    public Action OnCloseInGacha;

    #endregion

    /// <summary>
    /// Must run before HasCharacter, OnSelect or OnGameStart, which all read _userData. The total
    /// count is the number of eCharacterType values.
    /// </summary>
    public void SetUser(UserData user) {

        int totalCharacterCount = CSharpExtension.EnumTypeCount<eCharacterType>();
        

        _userData = user;

        if(CollectCountLabel != null) {
            CollectCountLabel.text = _userData.CharacterCount.ToString();
        }

        if(TotalCountLabel != null) {
            TotalCountLabel.text = totalCharacterCount.ToString();
        }
        _toggledRandomSelection = _userData.IsRandomCharacterSelectionMode();

        SetScrollViewContents(totalCharacterCount);
    }

    public bool HasCharacter(eCharacterType type) {
        return _userData.HasCharacter(type);
    }

    public bool IsClearedCharacter(eCharacterType type) {
        return _userData.IsCleared(type);
    }

    public void OnClose() {
        SoundManager.Instance.PlayEffectSound("Sounds/UI/StartButtonClick");
        SceneDirector.Instance.StartGame();
    }

    /// <summary>
    /// An owned character is written by loading saved data into a new UserData, setting the
    /// character, turning random mode off and saving, then starting the game. An unowned one hides
    /// the start button and leaves the purchase to whoever handles PurchaseCharacter.
    /// </summary>
    public void OnGameStart() {
        if(HasCharacter(_selectedType)) {
            UserData saver = new UserData();
            saver.Load();
            saver.SetCharacter(_selectedType);
            saver.DisableRandomCharacterSelectionMode();
            saver.Save();
            
            OnClose();
        }
        else {
            StartButtonObject.SetActive(false);
            SceneDirector.Notification.Send(Notifications.PurchaseCharacter, _selectedType);
            SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");
        }
    }

    /// <summary>
    /// The start button is always re-shown. Owned characters show the arrow; unowned ones show the
    /// lock and a price taken from the EasyMobile product named by GameData.ProductID. If that
    /// product is not found, an error is logged and the price label keeps its previous text.
    /// </summary>
    public void OnSelect(eCharacterType type) {
        SoundManager.Instance.PlayEffectSound("Sounds/UI/NormalButtonClick");

        _toggledRandomSelection = false;
        ChangeCharacter(type);

        StartButtonObject.SetActive(true);
        
        if(HasCharacter(type)) {
            LockIconObject.SetActive(false);
            ArrowImageObject.SetActive(true);
            PriceLabel.gameObject.SetActive(false);
        }
        else {
            LockIconObject.SetActive(true);
            ArrowImageObject.SetActive(false);
            PriceLabel.gameObject.SetActive(true);
            
            string productID = GameData.ProductID(type);
            IAPProduct product = InAppPurchasing.GetIAPProductByName(productID);

            if(product != null) {
                PriceLabel.text = product.Price;
            }
            else {
                Debug.LogError("[CharacterSelectUI]Unknown EasyMobile Purchase ID - " + productID);
            }
        }

        // Walks every child of the content, including the template, and highlights only the button
        // whose Type matches. Every child is expected to carry a CharacterSelectButton.
        foreach(Transform child in ScrollViewContentsRect.transform) {
            CharacterSelectButton selectButton = child.GetComponent<CharacterSelectButton>();

            if(type == selectButton.Type) {
                selectButton.FrameOnSelect.enabled = true;
                selectButton.FrameOnDefault.enabled = false;
            }
            else {
                selectButton.FrameOnSelect.enabled = false;
                selectButton.FrameOnDefault.enabled = true;
            }
        }
    }

    /// <summary>
    /// Switches to random character mode on a fresh UserData and starts the game at once.
    /// </summary>
    public void OnRandomSelection() {

        SoundManager.Instance.PlayEffectSound("Sounds/UI/StartButtonClick");

        UserData saver = new UserData();
        saver.SetRandomCharacter();

        OnClose();
    }

    /// <summary>
    /// The three labels are always refreshed from string-table keys stored in the character record.
    /// The 3D look is swapped only for a different type or when bForce is set, and unowned
    /// characters are greyed. Because _selectedType starts at the enum's zero value, showing that
    /// type first needs bForce. A missing record logs and leaves everything unchanged.
    /// </summary>
    public void ChangeCharacter(eCharacterType type, bool bForce = false) {
		GameInfoRecord record = GameData.CharacterInfo(type);
		if(record == null) {
			Debug.LogError("[CharacterSelectUI]not found character info - " + type);
			return;
		}

		SelectedCharacterName.text = SceneDirector.String.Get("Character", record.GetFieldData<string>("CharacterName"));
		SpeechLabel.text = SceneDirector.String.Get("Character", record.GetFieldData<string>("Speech"));
		SkillDescLabel.text = SceneDirector.String.Get("Character", record.GetFieldData<string>("SkillDesc"));

        if (_selectedType != type || bForce) {

            SelectedCharacterObject.ChangeCharacterLook(type);

            if(!HasCharacter(type)) {
                SelectedCharacterObject.SetGraySprite();
            }
            _selectedType = type;
        }
    }

    /// <summary>
    /// Only types in _characterButtonTable are redrawn, so the template button is not affected by
    /// this call.
    /// </summary>
    public void RefreshCharacterButton(eCharacterType type) {
        if(_characterButtonTable.ContainsKey(type)) {
            _characterButtonTable[type].Set(type, PotraitAtlas);
        }
    }

    /// <summary>
    /// Lays out four columns 91 apart and rows 87 apart. For example, with 10 characters the height
    /// is ceil(2.5)*90 = 270, the content is 275 tall, and the first button sits at y = 135 - 54 =
    /// 81. That gives 3 rows with 9 clones.
    /// </summary>
    private void SetScrollViewContents(int totalCharacterCount) {

        // Returns early when the grid already exists, so repeated SetUser calls do not duplicate
        // buttons.
        if(null == ScrollViewContentsRect || _characterButtonTable.Count > 0) {
            return;
        }

        float defaultWidth = ScrollViewContentsRect.rect.width;
        float defaultHeight = Mathf.Ceil(totalCharacterCount * 0.25f) * 90;

        ScrollViewContentsRect.sizeDelta = new Vector2(defaultWidth, defaultHeight + 5);

        var firstButtonRect = SelectButtonToCopy.GetComponent<RectTransform>();

        Vector2 buttonAnchoredPosition = firstButtonRect.anchoredPosition;
        buttonAnchoredPosition.y = (defaultHeight * 0.5f) - 54;//half of height - half of square height

        firstButtonRect.anchoredPosition = buttonAnchoredPosition;

        // Same as ceil(total / 4) using integers: 10 gives 2, then 3 after the remainder check.
        int rowCount = totalCharacterCount / 4;
        int colCount = 4;

        if(totalCharacterCount % 4 > 0) {
            rowCount++;
        }

        // Slot (0,0) belongs to the template, which is set to Edge at the end. Clones take
        // releaseOrder from index 1 onward.
        int index = 1; //already 1 instantiated

        eCharacterType[] releaseOrder = GameData.SortedCharacterEnumArray();
        Vector2 dest = Vector2.zero;

        for(int row = 0; row < rowCount; ++row) {
            for(int col = 0; col < colCount; ++col) {
                if(row == 0 && col == 0) {
                    continue;
                }

                // Cells past the end of releaseOrder are left empty, which can shorten the last
                // row.
                if(releaseOrder.IsSafeIndex(index)) {
                    dest.x = buttonAnchoredPosition.x + col * 91;
                    dest.y = buttonAnchoredPosition.y - row * 87;

                    GameObject button = GameObject.Instantiate(SelectButtonToCopy.gameObject);
                    button.transform.SetParent(ScrollViewContentsRect.transform);
                    button.transform.localPosition = Vector3.zero;

                    RectTransform rt = button.GetComponent<RectTransform>();
                    // SetParent keeps the world transform by default, so local scale is reset to
                    // the template's.
                    rt.localScale = SelectButtonToCopy.transform.localScale;
                    rt.anchoredPosition = dest;

                    CharacterSelectButton comp = button.GetComponent<CharacterSelectButton>();

                    comp.Set(releaseOrder[index], PotraitAtlas);
                    _characterButtonTable.Add(releaseOrder[index], comp);

                    ++index;
                }
            }
        }

        SelectButtonToCopy.Set(eCharacterType.Edge, PotraitAtlas);
    }

    #region GACHA

    /// <summary>
    /// The callback is cleared after running, so a second tap does nothing until it is assigned
    /// again.
    /// </summary>
    public void OnPlayInGachaScene() {
        if(OnPlayInGacha != null) {
            OnPlayInGacha();
            OnPlayInGacha = null;
        }
    }

    public void OnCloseInGachaScene() {
        if(OnCloseInGacha != null) {
            OnCloseInGacha();
            OnCloseInGacha = null;
        }
    }

    /// <summary>
    /// Hides the preview, labels and buttons before a draw. OnResultGacha, CountDownToGacha and
    /// ShowExitButtons bring them back.
    /// </summary>
    public void OnReadyForGacha() {
        StartButtonObject.SetActive(false);
        SelectedCharacterRoot.gameObject.SetActive(false);
        SelectedCharacterName.gameObject.SetActive(false);
        SkillDescLabel.gameObject.SetActive(false);
        SpeechBaloonRoot.SetActive(false);
        CloseButtonObject.SetActive(false);
    }

    /// <summary>
    /// Setting _selectedType lets a later OnGameStart act on the drawn character without calling
    /// ChangeCharacter. The balloon pops first, then the name at 0.5s and the skill text at 0.65s.
    /// </summary>
    public void OnResultGacha(eCharacterType type, string name, string desc, string speech) {
        _selectedType = type;

        SpeechLabel.text = speech;

        SpeechBaloonRoot.SetActive(true);
        SpeechBaloonRoot.ScaleToOneWithEaseBackTween();

        DelegationWorker.CreateReservedJob(0.5f, () => {
            SelectedCharacterName.gameObject.SetActive(true);
            SelectedCharacterName.text = name;
            SelectedCharacterName.gameObject.ScaleToOneWithEaseBackTween();
        });

        DelegationWorker.CreateReservedJob(0.65f, () => {
            SkillDescLabel.gameObject.SetActive(true);
            SkillDescLabel.text = desc;
            SkillDescLabel.gameObject.ScaleToOneWithEaseBackTween();
        });
    }

    public void ShowExitButtons() {
        StartButtonObject.SetActive(true);
        StartButtonObject.ScaleToOneWithEaseBackTween();

        CloseButtonObject.SetActive(true);
        CloseButtonObject.ScaleToOneWithEaseBackTween();
    }

    /// <summary>
    /// After one second, shows the character root and calls onFinish; onFinish must not be null.
    /// </summary>
    public void CountDownToGacha(Action onFinish) {
        CountDownLabel.gameObject.SetActive(false);

        DelegationWorker.CreateReservedJob(1, () => {
            SelectedCharacterRoot.gameObject.SetActive(true);

            onFinish();
        });
    }

    void SoundOnCountDown() {
        SoundManager.Instance.PlayEffectSound("Sounds/SFX/countdown_beep");
    }

    #endregion
}
