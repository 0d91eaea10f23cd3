/*
 * Runs a scene where a character draw happens automatically after a UI countdown, then reveals the
 * result and offers another try. Awake loads user data, wires the UI callbacks and starts the
 * countdown that calls PlayGacha. PlayGacha draws and saves, then ShowGachaResult reveals the
 * result after a delay and starts the coroutine that shows the exit buttons. The play and close
 * buttons share one flow: after a failed draw, a bonus coin popup comes first. Next comes a retry
 * prompt that reloads the scene if accepted; otherwise the button's own UI action runs.
 */
using System.Collections;
using CalmeRel;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GachaSceneDirector : SceneDirector
{
    //=====================================================================================
    // Public
    //=====================================================================================
    public CharacterSelectUI UI;
    public Character         CharacterObject;
    public BonusCoinPopup    CoinPopup;
    public GameObject        BackLightObject;

    /// <summary>
    /// Entry point for the bonus coin popup's confirm action; it only forwards the confirm to
    /// CoinPopup.
    /// </summary>
    public void OnConfirmedBonusCoinPopup()
    {
        CoinPopup.OnConfirm();
    }

    //=====================================================================================
    // Protected
    //=====================================================================================
    protected override void Awake()
    {
        base.Awake();

        Type = eDirectorType.Gacha;

        _user.Load();

        UI.SetUser( _user );
        UI.OnReadyForGacha();
        UI.CountDownToGacha( PlayGacha );
        UI.OnPlayInGacha  = OnPlayButton;
        UI.OnCloseInGacha = OnCloseInGacha;

        // Stays hidden until the delayed result reveal scales it up.
        BackLightObject.SetActive( false );
    }

    protected override void OnInput( InputBroadcaster.eInputType inputType )
    {
        // Escape starts the game only while the start button is visible.
        if( UI.StartButtonObject.activeSelf == true &&
            inputType == InputBroadcaster.eInputType.Escape )
        {
            StartGame();
        }
    }

    //=====================================================================================
    // Private
    //=====================================================================================
    private UserData _user = new UserData();
    /// <summary>
    /// Set in both branches of PlayGacha, so the exit-button coroutine's wait ends once a draw has
    /// run.
    /// </summary>
    private bool     _needsToShowExitButtons;
    /// <summary>
    /// Read by the play and close handlers to choose between the retry prompt alone and coin award
    /// plus retry prompt.
    /// </summary>
    private bool     _isSuccess;

    private void PlayGacha()
    {
        // The out parameter sets _isSuccess here, before the branch below and before any button
        // handler reads it.
        var selectedCharacter = _user.GachaCharacter( out _isSuccess );
        var characterInfo     = GameData.CharacterInfo( selectedCharacter );

        string name      = String.Get( "Character", characterInfo.GetFieldData<string>( "CharacterName" ) );
        string skillDesc = String.Get( "Character", characterInfo.GetFieldData<string>( "SkillDesc" ) );
        string speech    = String.Get( "Character", characterInfo.GetFieldData<string>( "Speech" ) );

        if( _isSuccess == true )
        {
            _user.UnlockFriendsAchivementIfCouldBe();
            _user.EnableCollectWormsPost();
            _needsToShowExitButtons = true;
        }
        else
        {
            // On failure the drawn character's name is kept, but its speech and skill text are
            // replaced by the fail messages.
            speech    = String.Get( "UI", "GACHA_FAIL_NEW_CHARACTER_SPEECH" );
            skillDesc = String.Get( "UI", "GACHA_FAIL_NEW_CHARACTER_DESC" );
            _needsToShowExitButtons = true;
        }
        // Saved before the delayed reveal, so the draw's outcome is stored before any result is
        // shown.
        _user.Save();

        ShowGachaResult( selectedCharacter, name, skillDesc, speech );
    }

    private void ShowGachaResult( eCharacterType selectedCharacter, string name, string skillDesc, string speech )
    {
        CharacterObject.ChangeCharacterLook( selectedCharacter );
        CharacterObject.ShowResurrectionEffect( 2.5f, 0.5f, 2.0f );

        // The result UI appears 4 seconds after the look change and effect start.
        DelegationWorker.CreateReservedJob( 4.0f, () =>
        {
            UI.OnResultGacha( selectedCharacter, name, skillDesc, speech );

            BackLightObject.SetActive( true );
            // The back light grows from 0.1 to 2.0 in x and y over 0.4 seconds; z stays at 1.
            BackLightObject.transform.localScale = new Vector3( 0.1f, 0.1f, 1.0f );
            LeanTween.scale( BackLightObject, new Vector3( 2.0f, 2.0f, 1.0f ), 0.4f ).setEase( LeanTweenType.easeInOutQuad );

            StartCoroutine( ShowExitButtons() );
        });
    }

    private IEnumerator ShowExitButtons()
    {
        // Exit buttons appear no sooner than 1.5 seconds after the reveal, which is 5.5 seconds
        // after the draw.
        yield return new WaitForSeconds( 1.5f );

        while( _needsToShowExitButtons == false )
        {
            yield return null;
        }

        UI.ShowExitButtons();
    }

    private void OnPlayButton()
    {
        if( _isSuccess == true )
        {
            TryAgain( () =>
            {
                UI.OnGameStart();
            });
        }
        else
        {
            CheerUp( () =>
            {
                TryAgain( () =>
                {
                    UI.OnGameStart();
                });
            });
        }
    }

    private void OnCloseInGacha()
    {
        if( _isSuccess == true )
        {
            TryAgain( () =>
            {
                UI.OnClose();
            });
        }
        else
        {
            CheerUp( () =>
            {
                TryAgain( () =>
                {
                    UI.OnClose();
                });
            });
        }
    }

    private void TryAgain( System.Action onCancel = null )
    {
        // Without enough coins for another draw, the prompt is skipped and onCancel runs at once.
        if( _user.HasCoin( GameData.BM.CoinForNewCharacter ) == false )
        {
            onCancel?.Invoke();
            return;
        }

        MessagePopup.YesOrNo( $"{GameData.BM.CoinForNewCharacter}{String.Get( "UI", "GACHA_TRY_AGAIN1" )}{String.Get( "UI", "GACHA_TRY_AGAIN2" )}",
                              () =>
                              {
                                  // Accepting reloads the scene, so Awake runs again and a new
                                  // countdown and draw follow; onCancel is not invoked.
                                  SceneManager.LoadScene( "Gacha" );
                              },
                              () =>
                              {
                                  onCancel?.Invoke();
                              });
    }

    private void CheerUp( System.Action onNextAction = null )
    {
        // Coins are added and saved before the popup opens, so the award is stored whether or not
        // the popup is confirmed.
        int coinAmount = GameData.BM.GetCoinForGachaFail();
        _user.AddCoin( coinAmount );
        _user.Save();

        CoinPopup.Show( String.Get( "UI", "GACHA_FAIL_CHEER_UP" ),
                        coinAmount,
                        () =>
                        {
                            onNextAction?.Invoke();
                        });
    }
}
