/*
 * Keeps one player's progress (coins, best floor, play counts, owned and cleared characters,
 * assorted flags) and moves it between in-memory fields and a keyed UserDataTable store. The
 * constructor picks a user ID and creates the table. Load fills the fields from the table through
 * LoadFromUserData, gameplay methods change the fields, and Save copies them back through
 * SaveToUserData before writing the table. Several methods write table keys directly and rely on
 * that write or a later Save to persist them. Device-wide settings such as random selection, mute
 * and review timing live in PlayerPrefs instead. Gift timing uses a time fetched over HTTP, and
 * achievements and cloud saves run only when IsLinkedToValidGpgsAccount passes.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;
using EasyMobile;
using MiniJSON;
using CalmeRel;

/// <summary>
/// コイン情報やキャラクター所持情報などのデータ
/// </summary>
public class UserData
{
    // コイン
    private SecretInt    _coinCount      = new SecretInt();
    // ハイスコア
    private SecretInt    _bestRecord     = new SecretInt();

    /// <summary>
    /// Set only by SetUserData. On a mobile device it is the PlayerPrefs PLATFORM_ID value when one
    /// exists, otherwise s_editorUserID.
    /// </summary>
    public string UserID { get; private set; } = string.Empty;
    // 取得しているキャラクター
    private HashSet<eCharacterType> _acquiredCharacterSet = new HashSet<eCharacterType>();
    // クリアしているキャラクター
    private HashSet<eCharacterType> _clearedCharacterSet = new HashSet<eCharacterType>();

    /// <summary>
    /// The keyed store behind every persisted value here. Its SetInt/SetString calls change only
    /// the table in memory until its Save runs.
    /// </summary>
    private UserDataTable _userData;

    /// <summary>
    /// ローカルデータベースを作成する（プレイヤーが最初の１人時）
    /// </summary>
    public UserData()
    {
        // On mobile the table is keyed by the stored platform ID, falling back to s_editorUserID
        // when none has been stored yet. Elsewhere s_editorUserID is always used.
        if(UnityExtension.IsMobileDevice())
        {
            if(PlayerPrefs.HasKey(s_userIDKey))
            {
                SetUserData(PlayerPrefs.GetString(s_userIDKey), encryptionFree: false);
            }
            else     
            {
                SetUserData(s_editorUserID, encryptionFree: false);
            }
        }
        else
        {
            // Only the non-mobile path passes encryptionFree: true to UserDataTable.
            SetUserData(s_editorUserID, encryptionFree: true);
        }
    }
    /// <summary>
    ///	指定されたユーザーIDを持つデータベースを作成する
    /// </summary>
    /// <param name="userID">ユーザーID</param>
    public UserData(string userID, bool encryptionFree)
    {
        SetUserData(userID, encryptionFree);
    }
    /// <summary>
    /// Both constructors end here, so Edge is in the acquired set from the start.
    /// SaveAcquiredCharacters and LoadFromUserData skip Edge for that reason.
    /// </summary>
    private void SetUserData(string userID, bool encryptionFree)
    {
        UserID = userID;
        _userData = new UserDataTable(userID, encryptionFree);
        _acquiredCharacterSet.Add(eCharacterType.Edge);
    }


    /// <summary>
    /// プレイ回数
    /// </summary>
    public uint PlayCount { get; set; }
    /// <summary>
    /// これまでの合計のぼった階層
    /// </summary>
    public uint TotalFloor { get; set; }
    /// <summary>
    /// ギフトを開いた回数
    /// </summary>
    public int GiftOpenCount { get; set; }
    /// <summary>
    /// 過去最高ぼった階層
    /// </summary>
    public int BestRecord { get => _bestRecord.Value;private set => _bestRecord.Value = value; }

    /// <summary>
    /// 選択しているキャラクター
    /// </summary>
    public eCharacterType SelectedCharacter { get; private set; }

    public bool PlayedTutorial { get; set; }

    /// <summary>
    /// 平均の階層
    /// </summary>
    public uint AveragedFloor
    {
        get
        {
            // Guards the division. For example, TotalFloor 250 over PlayCount 4 gives 62, because
            // uint division truncates.
            if(PlayCount == 0)
            {
                return 0;
            }
            return TotalFloor / PlayCount;
        }
    }

    /// <summary>
    /// ゲーム開始時のレベルを可変させる配列インデックス
    /// </summary>
    public int LevelIndexOnStart => (int)AveragedFloor / GameData.Level.FloorsPerLevel;

    /// <summary>
    /// コイン
    /// </summary>
    public int Coin => _coinCount.Value;
    /// <summary>
    /// 獲得しているキャラクター数
    /// </summary>
    public int CharacterCount => _acquiredCharacterSet.Count;
    /// <summary>
    /// クリアしているキャラクター数
    /// </summary>
    public int ClearedCharacterCount => _clearedCharacterSet.Count;
    /// <summary>
    /// キャラクターを完集した
    /// </summary>
    public bool IsCompletedCollectingCharacters
    {
        get
        {
            // True only when the acquired set holds one entry per eCharacterType value. Edge
            // counts toward this because it is always added.
            if(CharacterCount == CSharpExtension.EnumTypeCount<eCharacterType>())
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 制作者のサンプルとして、ファーストプレイヤーには大量なコインを提供する。モバイルの場合は、最初起動の場合にのみ適用する。
    /// </summary>
    public void GiveBonusToFirstPlayer()
    {
        // On mobile the bonus depends on the table having no file yet. The grant happens once per
        // install, and Save writes it immediately.
        if(UnityExtension.IsMobileDevice())
        {
            if(!_userData.HasFile)
            {
                _coinCount.Value = GameData.BM.CoinForNewUser;
                AddCharacter(eCharacterType.Black);
                AddCharacter(eCharacterType.BlackGirl);
                AddCharacter(eCharacterType.White);
                AddCharacter(eCharacterType.WhiteGirl);
                Save();
            }
        }
        else
        {
            // Off mobile, the four characters are re-added on every call when missing.
            // AddCharacter would log an error for a duplicate, so each call is guarded first.
            if(!HasCharacter(eCharacterType.Black)) AddCharacter(eCharacterType.Black);
            if(!HasCharacter(eCharacterType.BlackGirl)) AddCharacter(eCharacterType.BlackGirl);
            if(!HasCharacter(eCharacterType.White)) AddCharacter(eCharacterType.White);
            if(!HasCharacter(eCharacterType.WhiteGirl)) AddCharacter(eCharacterType.WhiteGirl);

            // Coins are granted only while the table has no COIN key. After the Save below, later
            // calls skip this.
            if(!_userData.HasKey("COIN"))
            {
                _coinCount.Value = GameData.BM.CoinForNewUser;
                Save();
            }
        }
    }

    /// <summary>
    /// キャラクター設定
    /// </summary>
    /// <param name="type">char type</param>
    public void SetCharacter(eCharacterType type)
    {
        // Writes and saves only the CHARACTER key, so the selection survives even if Save is never
        // called afterwards.
        SelectedCharacter = type;
        _userData.SetInt("CHARACTER", (int)SelectedCharacter);
        _userData.Save();
    }

    public void SetRandomCharacter()
    {
        // Random mode is marked only by the key's presence; the stored 1 is never read back.
        PlayerPrefs.SetInt(s_randomCharacterKey, 1);
        PlayerPrefs.Save();
    }
    public bool IsRandomCharacterSelectionMode()
    {
        return PlayerPrefs.HasKey(s_randomCharacterKey);
    }
    public void DisableRandomCharacterSelectionMode()
    {
        if(PlayerPrefs.HasKey(s_randomCharacterKey))
        {
            PlayerPrefs.DeleteKey(s_randomCharacterKey);
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// Returns true when random mode is on. It then draws an owned character other than the current
    /// one and makes it the selection in memory, without writing it to the table.
    /// </summary>
    public bool CharacterTypeToNextPlay(out eCharacterType selectedCharacterToOut)
    {
        if(PlayerPrefs.HasKey(s_randomCharacterKey))
        {
            selectedCharacterToOut = DrawRandomCharacterInTheOwned();
            SelectedCharacter = selectedCharacterToOut;
            return true;
        }
        else
        {
            selectedCharacterToOut = SelectedCharacter;
            return false;
        }
    }

    /// <summary>
    /// ぼったときに呼び出す
    /// </summary>
    /// <param name="floorOnThisGame">ぼった階数</param>
    public void AddPlayRecord(int floorOnThisGame)
    {
        // PlayCount and TotalFloor always grow. For example, floors 30 and 50 give PlayCount 2,
        // TotalFloor 80 and AveragedFloor 40.
        PlayCount++;
        TotalFloor += (uint)floorOnThisGame;
        // Only a strictly higher floor changes BestRecord and sends ChangedBestRecord. Equalling
        // the record sends nothing.
        if(floorOnThisGame > BestRecord)
        {
            BestRecord = floorOnThisGame;
            SceneDirector.Notification.Send(Notifications.ChangedBestRecord, BestRecord);
        }

        // Must run before Save so that any easter-egg key written to the table is persisted by the
        // Save call.
        CheckEasterEggActivate(floorOnThisGame);
        Save();
    }

    /// <summary>
    /// コインを獲得
    /// </summary>
    /// <param name="coin">獲得するコイン数</param>
    public void AddCoin(int coin)
    {
        // Changes only the in-memory count and checks the coin achievements; persisting is left to
        // a later Save or to a caller that writes COIN itself.
        _coinCount.Value += coin;

        UnlockCoinAchivementIfCouldBe();
    }
    /// <summary>
    /// 指定したコインを持っているか
    /// </summary>
    /// <param name="coin">調査するコイン数</param>
    /// <returns>持っていればtrue</returns>
    public bool HasCoin(int coin)
    {
        return _coinCount >= coin;
    }
    /// <summary>
    /// 指定したコインを消費する
    /// コインが足りなければ消費されない
    /// </summary>
    /// <param name="coin">消費するコイン数</param>
    /// <returns>コインが足りていたかどうか．足りていればコイン消費が成功する．</returns>
    public bool UseCoin(int coin)
    {
        // Coins are taken only when HasCoin passes, so the count is never driven below the
        // requested amount. Nothing is written to the table.
        if(HasCoin(coin))
        {
            _coinCount.Value -= coin;
            return true;
        }
        return false;
    }

    /// <summary>
    /// キャラを所持しているか
    /// </summary>
    /// <param name="characterType">player character type</param>
    public bool HasCharacter(eCharacterType characterType)
    {
        return _acquiredCharacterSet.Contains(characterType);
    }
    /// <summary>
    /// キャラでクリアしたかどうかを調査する
    /// </summary>
    /// <param name="characterType">character type</param>
    public bool IsCleared(eCharacterType characterType)
    {
        return _clearedCharacterSet.Contains(characterType);
    }
    public void Clear(eCharacterType characterType)
    {
        // The membership test keeps the set unchanged for repeats. The cleared state is stored
        // only when SaveAcquiredCharacters runs, normally via Save.
        if(!_clearedCharacterSet.Contains(characterType))
        {
            _clearedCharacterSet.Add(characterType);
        }
    }
    /// <summary>
    /// キャラを追加する
    /// </summary>
    /// <param name="characterType">追加するキャラ</param>
    public void AddCharacter(eCharacterType characterType)
    {
        // Duplicates are rejected with an error log rather than silently ignored; callers that may
        // repeat should test HasCharacter first.
        if(HasCharacter(characterType))
        {
            Debug.LogError("[UserData]Already acquired character - " + characterType);
            return;
        }
        _acquiredCharacterSet.Add(characterType);
    }
    /// <summary>
    /// キャラをガチャで入手する
    /// </summary>
    /// <param name="isSucess">ガチャに成功したか</param>
    /// <returns>獲得したキャラ</returns>
    public eCharacterType GachaCharacter(out bool isSucess)
    {
        // With too few coins it returns Edge with isSucess false and leaves coins untouched.
        // Callers must read isSucess, not the returned type.
        if(_coinCount < GameData.BM.CoinForNewCharacter)
        {
            isSucess = false;
            return eCharacterType.Edge;
        }
        // The cost is charged and COIN written to the table before the draw, so a duplicate still
        // costs coins. The table itself is not saved here.
        _coinCount.Value -= GameData.BM.CoinForNewCharacter;
        _userData.SetInt("COIN", _coinCount.Value);
        // A duplicate draw returns that character with isSucess false and adds nothing.
        eCharacterType acquiredCharacter = DrawRandomCharacter();
        if(HasCharacter(acquiredCharacter))
        {
            isSucess = false;
        }
        else
        {
            isSucess = true;
            AddCharacter(acquiredCharacter);
        }
        return acquiredCharacter;
    }

    /// <summary>
    /// ローカルデータベース内容表示
    /// </summary>
    public void ShowLog()
    {
        StringBuilder sb = new StringBuilder(128);
        sb.Append("[UserData]");
        sb.AppendFormat("Averaged Floor : {0}, ", AveragedFloor);
        sb.AppendFormat("Coin : {0}\n", _coinCount);
        sb.AppendFormat("BEST RECORD : {0}\n", BestRecord);
        sb.AppendFormat("PLAY COUNT : {0}\n", PlayCount);
        sb.AppendFormat("TOTAL CLIMBED FLOOR : {0}\n", TotalFloor);
        // Lists acquired characters in enum order by walking every enum value and testing the set.
        foreach(var enumValue in CSharpExtension.EnumArray<eCharacterType>())
        {
            if(_acquiredCharacterSet.Contains(enumValue))
            {
                sb.AppendFormat("Acquired Character : {0}\n", enumValue);
            }
        }
        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// データベースを保存する
    /// </summary>
    public void Save()
    {
        // Fields are copied into the table first; reversing the two calls would write the previous
        // values.
        SaveToUserData();
        _userData.Save();
    }
    /// <summary>
    /// 獲得しているキャラクター情報を保存する
    /// </summary>
    public void SaveAcquiredCharacters()
    {
        foreach(var type in _acquiredCharacterSet)
        {
            // Edge is never written as a CHARACTER_ key because SetUserData always adds it.
            // Cleared entries below include Edge. Keys are only set to 1, never removed.
            if(type == eCharacterType.Edge)
            {
                continue;
            }
            _userData.SetInt(GetCharacterTypeKey(type), 1);
        }

        foreach(var type in _clearedCharacterSet)
        {
            _userData.SetInt(GetClearedCharacterTypeKey(type), 1);
        }
    }

    /// <summary>
    /// データベースを読み込む
    /// </summary>
    public void Load()
    {
        // The table must be read before LoadFromUserData copies its keys into the fields.
        _userData.Load();
        LoadFromUserData();
    }

    /// <summary>
    /// リビューポップアップを開いてもいい状態かどうか
    /// </summary>
    /// <returns></returns>
    public bool IsReviewPopupCondition()
    {
        // Once REVIEW_CONFIRMED exists in PlayerPrefs, the popup is never offered again.
        if(PlayerPrefs.HasKey("REVIEW_CONFIRMED"))
        {
            return false;
        }

        // Any one of the three conditions below is enough to consider the popup; the time check
        // after them can still veto it.
        var review = false;

        // キャラクターを8体以上獲得
        if(CharacterCount >= 8)
        {
            review = true;
        }

        // キャラで脱出した
        if(ClearedCharacterCount > 0)
        {
            review = true;
        }

        // ギフトを10回開いた
        if(GiftOpenCount == 10)
        {
            review = true;
        }


        // 次のリビューポップアップタイムの経過で表示
        if(review)
        {
            // Stores now plus DaysToNextReview as a file-time string, so each successful check
            // pushes the next allowed popup that many days ahead.
            var setNextTimeToReview = new Action(()=>
            {
                var now = DateTime.Now;
                var nextTime = now.AddDays(GameData.BM.DaysToNextReview);
                var fileTime = nextTime.ToFileTimeUtc();
                PlayerPrefs.SetString(s_nextTimeToReviewKey, fileTime.ToString());
                PlayerPrefs.Save();
            });
            if(PlayerPrefs.HasKey(s_nextTimeToReviewKey))
            {
                var fileTimeToNextReview = long.Parse(PlayerPrefs.GetString(s_nextTimeToReviewKey));
                // Compares 100-nanosecond file-time ticks. A positive difference means the stored
                // time has passed, so the popup is allowed and the next time is reset; otherwise
                // it is suppressed.
                if(DateTime.Now.ToFileTimeUtc() - fileTimeToNextReview > 0)
                {
                    setNextTimeToReview.Invoke();
                }
                else
                {
                    review = false;
                }
            }
            // リビューポップアップータイムが設定されていなかったので新規設定
            else
            {
                setNextTimeToReview.Invoke();
            }
        }
        return review;
    }
    /// <summary>
    /// Builds the candidate list from owned characters except the current selection, then takes the
    /// first entry after Shuffle.
    /// </summary>
    private eCharacterType DrawRandomCharacterInTheOwned()
    {
        var randomCharacterContainer = new List<eCharacterType>();
        foreach(var aqCharacter in _acquiredCharacterSet)
        {
            if(aqCharacter != SelectedCharacter)
            {
                randomCharacterContainer.Add(aqCharacter);
            }
        }
        randomCharacterContainer.Shuffle();
        return randomCharacterContainer[0];
    }
    private eCharacterType DrawRandomCharacter()
    {
        // Each registered character becomes a weighted outcome of the Dice, and ThrowDice returns
        // one of them.
        var dice = new Dice<eCharacterType>();
        foreach(var cType in CSharpExtension.EnumArray<eCharacterType>())
        {
            // Characters without a GameData record are logged and left out of the draw, so they
            // can never be returned.
            var gachaRateRecord = GameData.CharacterInfo(cType);
            // 未実装のゲームデータを参照しちゃったとき用のエラーチェック
            if(gachaRateRecord == null)
            {
                Debug.LogError("[UserData::GachaCharacter]Unregistered character - " + cType);
                continue;
            }
            // 重複
            if(HasCharacter(cType))
            {
                // Owned characters use the DuplicatedGachaRate field as their weight and unowned
                // ones use GachaRate, so the odds shift as the collection grows.
                dice.AddEvent(cType, gachaRateRecord.GetFieldData<float>(s_duplicatedGachaRateKey));
            }
            // 未所持
            else
            {
                dice.AddEvent(cType, gachaRateRecord.GetFieldData<float>(s_gachaRateKey));
            }
        }
        return dice.ThrowDice();
    }
    /// <summary>
    /// ユーザーデータに入力しゲームデータを書いたときに使う内容
    /// </summary>
    private void SaveToUserData()
    {
        // The uint counters are stored as int, the only numeric type the table is given here.
        _userData.SetInt("CHARACTER", (int)SelectedCharacter);
        _userData.SetInt("PLAY_COUNT", (int)PlayCount);
        _userData.SetInt("TOTAL_FLOOR", (int)TotalFloor);
        _userData.SetInt("COIN", _coinCount.Value);
        _userData.SetInt("GIFT_OPEN_COUNT", GiftOpenCount);
        _userData.SetInt("BEST_RECORD", BestRecord);
        _userData.SetInt("TUTORIAL", PlayedTutorial ? 1 : 0);
        // The infinite-challenge flags are written only when true. Once set, a key stays in the
        // table, and loading turns the flag back on.
        if(Unlocked50FOnInfiniteChallange)
        {
            _userData.SetInt("INFINITE_50F", 1);
        }
        if(Unlocked100FOnInfiniteChallange)
        {
            _userData.SetInt("INFINITE_100F", 1);
        }
        SaveAcquiredCharacters();
    }

    /// <summary>
    /// ユーザーデータからゲームデータに入力するときに使う内容
    /// </summary>
    private void LoadFromUserData()
    {
        // キャラクター
        if(_userData.HasKey("CHARACTER"))
        {
            // Each field changes only when its key exists, so missing keys leave the current
            // in-memory values as they are.
            SelectedCharacter = (eCharacterType)_userData.GetInt("CHARACTER");
        }
        // プレイカウント
        if(_userData.HasKey("PLAY_COUNT"))
        {
            PlayCount = (uint)_userData.GetInt("PLAY_COUNT");
        }
        // 通算登った回数
        if(_userData.HasKey("TOTAL_FLOOR"))
        {
            TotalFloor = (uint)_userData.GetInt("TOTAL_FLOOR");
        }
        // コイン
        if(_userData.HasKey("COIN"))
        {
            _coinCount.Value = _userData.GetInt("COIN");
        }
        // ハイスコア
        if(_userData.HasKey("BEST_RECORD"))
        {
            BestRecord = _userData.GetInt("BEST_RECORD");
        }
        if(_userData.HasKey("INFINITE_50F"))
        {
            Unlocked50FOnInfiniteChallange = true;
        }
        if(_userData.HasKey("INFINITE_100F"))
        {
            Unlocked100FOnInfiniteChallange = true;
        }
        // ギフトを開けた回数
        if(_userData.HasKey("GIFT_OPEN_COUNT"))
        {
            GiftOpenCount = _userData.GetInt("GIFT_OPEN_COUNT");
        }
        // チュートリアルをプレイ済み
        if(_userData.HasKey("TUTORIAL") && 1 == _userData.GetInt("TUTORIAL"))
        {
            PlayedTutorial = true;
        }

        // 獲得したキャラクター & クリアごとに把握したか
        foreach(var cType in CSharpExtension.EnumArray<eCharacterType>())
        {
            // Cleared flags are read for every type including Edge, which is why this test comes
            // before the Edge skip.
            if(_userData.HasKey(GetClearedCharacterTypeKey(cType)))
            {
                _clearedCharacterSet.Add(cType);
            }

            // Edge is skipped because SetUserData already added it and it is never stored. Loading
            // only adds to the sets and never removes existing entries.
            if(cType == eCharacterType.Edge)
            {
                continue;
            }
            if(_userData.HasKey(GetCharacterTypeKey(cType)))
            {
                _acquiredCharacterSet.Add(cType);
            }
        }
    }
    /// <summary>
    /// These key formats must match between SaveAcquiredCharacters and LoadFromUserData. Renaming
    /// an enum value orphans its stored key.
    /// </summary>
    private string GetCharacterTypeKey(eCharacterType type) =>
        "CHARACTER_" + type.ToString();
    private string GetClearedCharacterTypeKey(eCharacterType type) =>
        "CLEARED_CHARACTER_" + type.ToString();
    public bool Unlocked50FOnInfiniteChallange { get; private set; }
    public bool Unlocked100FOnInfiniteChallange { get; private set; }

    public void UnlockAchievementsOnGpgsLogin()
    {
        // Replays every achievement the saved data already qualifies for, so unlocks earned while
        // signed out are sent after sign-in.
        if(!IsLinkedToValidGpgsAccount())
        {
            return;
        }
        UnlockCoinAchivementIfCouldBe();
        UnlockEscapeAchivementIfCouldBe();
        UnlockFriendsAchivementIfCouldBe();

        if(Unlocked50FOnInfiniteChallange)
        {
            UnlockAchievement("InfiniteChallenge_50F");
        }
        if(Unlocked100FOnInfiniteChallange)
        {
            UnlockAchievement("InfiniteChallenge_100F");
        }
        // The floor thresholds ascend, so the first unmet one returns. For example, BestRecord 250
        // unlocks 150F and 200F, then stops at 300.
        if(BestRecord >= 150) UnlockAchievement("InfiniteChallenge_150F");
        else return;
        if(BestRecord >= 200) UnlockAchievement("InfiniteChallenge_200F");
        else return;
        if(BestRecord >= 300) UnlockAchievement("InfiniteChallenge_300F");
        else return;
        if(BestRecord >= 400) UnlockAchievement("InfiniteChallenge_400F");
        else return;
        if(BestRecord >= 500) UnlockAchievement("InfiniteChallenge_500F");
    }
    public void UnlockEscapeAchivementIfCouldBe()
    {
        if(!IsLinkedToValidGpgsAccount())
        {
            return;
        }
        // Same ascending pattern: 6 cleared characters unlock the first three escape achievements
        // and return at the 10 check.
        var clearedCount = ClearedCharacterCount;
        if(clearedCount >= 1) UnlockAchievement("1st_Escape");
        else return;
        if(clearedCount >= 2) UnlockAchievement("2nd_Escape");
        else return;
        if(clearedCount >= 5) UnlockAchievement("5th_Escape");
        else return;
        if(clearedCount >= 10) UnlockAchievement("10th_Escape");
        else return;
        if(clearedCount >= 15) UnlockAchievement("15th_Escape");
        else return;
        if(clearedCount >= 20) UnlockAchievement("20th_Escape");
    }
    public void UnlockInfiniteChallengeAchivement(int floor)
    {
        if(!IsLinkedToValidGpgsAccount())
        {
            return;
        }
        // Sets the 50F and 100F flags in memory only when the account check passes. SaveToUserData
        // persists them at the next Save.
        if(floor >= 50)
        {
            Unlocked50FOnInfiniteChallange = true;
            UnlockAchievement("InfiniteChallenge_50F");
        }
        else return;
        if(floor >= 100)
        {
            Unlocked100FOnInfiniteChallange = true;
            UnlockAchievement("InfiniteChallenge_100F");
        }
        else return;
        if(floor >= 150) UnlockAchievement("InfiniteChallenge_150F");
        else return;
        if(floor >= 200) UnlockAchievement("InfiniteChallenge_200F");
        else return;
        if(floor >= 300) UnlockAchievement("InfiniteChallenge_300F");
        else return;
        if(floor >= 400) UnlockAchievement("InfiniteChallenge_400F");
        else return;
        if(floor >= 500) UnlockAchievement("InfiniteChallenge_500F");
    }
    public void UnlockFriendsAchivementIfCouldBe()
    {
        if(!IsLinkedToValidGpgsAccount())
        {
            return;
        }
        var characterCount = CharacterCount;
        // Below 5 characters nothing is attempted. The first unlock below needs at least 7, and
        // each later tier stops at the first count not reached.
        if(characterCount < 5)
        {
            return;
        }
        if(characterCount >= 7) UnlockAchievement("FRIENDS_5");
        else return;
        if(characterCount >= 10) UnlockAchievement("FRIENDS_10");
        else return;
        if(characterCount >= 15) UnlockAchievement("FRIENDS_15");
        else return;
        if(characterCount >= 20) UnlockAchievement("FRIENDS_20");
    }
    private void UnlockCoinAchivementIfCouldBe()
    {
        if(!IsLinkedToValidGpgsAccount())
        {
            return;
        }
        // Below 150 coins it returns early, and each higher threshold is tried in order. For
        // example, 420 coins unlock the first four tiers and stop at 500.
        int coinCount = _coinCount.Value;
        if(coinCount < 150)
        {
            return;
        }
        if(coinCount >= 150) UnlockAchievement("COIN_100");
        else return;
        if(coinCount >= 200) UnlockAchievement("COIN_200");
        else return;
        if(coinCount >= 300) UnlockAchievement("COIN_300");
        else return;
        if(coinCount >= 400) UnlockAchievement("COIN_400");
        else return;
        if(coinCount >= 500) UnlockAchievement("COIN_500");
        else return;
        if(coinCount >= 600) UnlockAchievement("COIN_600");
        else return;
        if(coinCount >= 700) UnlockAchievement("COIN_700");
        else return;
        if(coinCount >= 800) UnlockAchievement("COIN_800");
        else return;
        if(coinCount >= 900) UnlockAchievement("COIN_900");
        else return;
        if(coinCount >= 1000) UnlockAchievement("COIN_1000");
    }
    public bool IsLinkedToValidGpgsAccount()
    {
        // Every achievement and cloud method depends on this check.
        if(!UnityExtension.IsMobileDevice())
        {
            return false;
        }
        if(!GameServices.IsInitialized())
        {
            return false;
        }
        if(!PlayerPrefs.HasKey(s_userIDKey))
        {
            return false;
        }
        // Passes only when the PLATFORM_ID stored in PlayerPrefs equals the signed-in GameServices
        // user's id, tying the local data to that account.
        if(PlayerPrefs.GetString(s_userIDKey) != GameServices.LocalUser.id)
        {
            return false;
        }
        return true;
    }
    private void UnlockAchievement(string name)
    {
        // In the Windows or macOS editor, each achievement is recorded once under a
        // TEST_ACHIVEMENT_ PlayerPrefs key and logged as a warning.
        if(Application.platform == RuntimePlatform.WindowsEditor ||
        Application.platform == RuntimePlatform.OSXEditor)
        {
            string prefsKey = $"TEST_ACHIVEMENT_{name}";
            if(PlayerPrefs.HasKey(prefsKey))
            {
                return;
            }
            PlayerPrefs.SetInt(prefsKey, 1);
            Debug.LogWarning("[UserData::UnlockAchievement]" + name);
        }
        else if(UnityExtension.IsMobileDevice())
        {
            // On mobile the unlock goes to GameServices with no result callback; other platforms
            // do nothing.
            GameServices.UnlockAchievement(name, null);
        }
    }
    public void SaveToCloud(Action<bool> onResult)
    {
        // Every exit path calls onResult exactly once, either here synchronously or later from the
        // open or write callbacks.
        if(!IsLinkedToValidGpgsAccount())
        {
            Debug.LogWarning("[UserData::SaveToCloud]Skipped");
            onResult(false);
            return;
        }
        if(UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
        {
            onResult(false);
            return;
        }
        // Uploads the table's saved bytes, so data changed in memory but not yet saved locally is
        // not included.
        byte[] bytes = _userData.GetSaveFileBytes();
        if(bytes == null)
        {
            onResult(false);
            return;
        }
        // The write runs only after the open succeeded and the saved game reports IsOpen.
        DoActionOnCloudOpened((savedGame, errorOnOpen) =>
        {
            if(!string.IsNullOrEmpty(errorOnOpen))
            {
                Debug.LogError("[UserData::SaveToCloud]" + errorOnOpen);
                onResult(false);
                return;
            }
            if(!savedGame.IsOpen)
            {
                Debug.LogError("[UserData::SaveToCloud]Opening file failed in cloud");
                onResult(false);
                return;
            }
            // Success is reported only when the write callback's error string is null or empty.
            GameServices.SavedGames.WriteSavedGameData(savedGame, bytes, (updatedSaveGame, errorOnWrite) =>
            {
                if(string.IsNullOrEmpty(errorOnWrite))
                {
                    onResult(true);
                }
                else
                {
                    Debug.LogError("[UserData::SaveToCloud]" + errorOnWrite);
                    onResult(false);
                }
            });
        });
    }
    public void LoadFromCloud(Action<bool> onResult)
    {
        if(!IsLinkedToValidGpgsAccount())
        {
            Debug.LogWarning("[UserData::LoadFromCloud]Skipped");
            onResult(false);
            return;
        }
        if(UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
        {
            onResult(false);
            return;
        }
        // Failure to open, a closed saved game, a read error or an empty payload all report false
        // and leave local data unchanged.
        DoActionOnCloudOpened((savedGame, errorOnOpen) =>
        {
            if(!string.IsNullOrEmpty(errorOnOpen))
            {
                Debug.LogError("[UserData::LoadFromCloud]" + errorOnOpen);
                onResult(false);
                return;
            }
            if(!savedGame.IsOpen)
            {
                Debug.LogError("[UserData::LoadFromCloud]Opening file failed in cloud");
                onResult(false);
                return;
            }
            GameServices.SavedGames.ReadSavedGameData(savedGame, (loadedGame, bytes, errorOnRead) =>
            {
                if(!string.IsNullOrEmpty(errorOnRead))
                {
                    onResult(false);
                    return;
                }
                if(bytes.Length > 0)
                {
                    // The cloud bytes replace the table, which is saved locally at once and then
                    // copied into the fields. Because loading only adds to the character sets,
                    // owned characters are merged rather than replaced.
                    _userData.LoadFromBytes(bytes);
                    _userData.Save();
                    LoadFromUserData();
                    onResult(true);
                }
                else
                {
                    onResult(false);
                }
            });
        });
    }
    private void DoActionOnCloudOpened(Action<SavedGame, string> onAction)
    {
        // Both cloud methods open the same s_saveFileName slot, using GameServices' automatic
        // conflict resolution.
        GameServices.SavedGames.OpenWithAutomaticConflictResolution(s_saveFileName, (savedGame, errorOnOpen) =>
        {
            onAction(savedGame, errorOnOpen);
        });
    }


    static readonly string s_saveFileName = "HighHigh_Cloud_Save";

    const string s_userIDKey = "PLATFORM_ID";
    const string s_editorUserID = "EdgeMob";
    const string s_randomCharacterKey = "RANDOM_CHARACTER";
    const string s_nextTimeToReviewKey = "NEXT_TIME_TO_REVIEW_POPUP";
    const string s_gachaRateKey = "GachaRate";
    const string s_duplicatedGachaRateKey = "DuplicatedGachaRate";
    
    // ------------------------------------------------------------------
    #region Daily Coin gift
    Action _onErrorCurrentFileTime;
    /// <summary>
    /// Callbacks for the single in-flight time request. A new request replaces them, which is why
    /// _httpProcessing allows only one at a time.
    /// </summary>
    Action<long> _onCurrentFileTime;
    bool _httpProcessing;
    public void CheckTimeToRewardCoin(Action<long, string> onResult, Action onError)
    {
        // Asks the remote clock for the current UTC file time, then reports either the remaining
        // wait or, when the gift is due, the server time itself with an empty string.
        RequestCurrenTime(
            (fileTime) =>
            {
                var timeToRerward = RemainTimeToRewardCoin(fileTime);
                if(timeToRerward > 0)
                {
                    // Reads the remaining tick count as a file time from the epoch, so HH : mm :
                    // ss shows the wait. For example, 3 hours = 108,000,000,000 ticks gives "03 :
                    // 00 : 00".
                    var remainTime = DateTime.FromFileTimeUtc(timeToRerward);
                    var hhmmss = remainTime.ToString("HH : mm : ss");
                    onResult.Invoke(timeToRerward, hhmmss);
                }
                else
                {
                    // The server time passed here is what TakeGiftCoin expects as currentFileTime.
                    onResult.Invoke(fileTime, string.Empty);
                }
            }, onError);
    }
    // ---------------------------------------------
    public int TakeGiftCoin(long currentFileTime)
    {
        // Returns 0 and grants nothing while the reward time is still ahead.
        if(RemainTimeToRewardCoin(currentFileTime) > 0)
        {
            return 0;
        }
        int giftCoin = GameData.BM.GetCoinInGift();

        AddCoin(giftCoin);
        // COIN and the incremented GIFT_OPEN_COUNT are written to the table here; the table Save
        // inside SaveTimeWithNextRewardHours below then persists them together with the new reward
        // time.
        _userData.SetInt("COIN", _coinCount.Value);
        _userData.SetInt("GIFT_OPEN_COUNT", ++GiftOpenCount);

        RegisterLocalPushToNextGift();
        // The next reward time is counted from the server time of this claim, not from the
        // previous reward time.
        SaveTimeWithNextRewardHours(currentFileTime);
        return giftCoin;
    }
    public void RequestCurrenTime(Action<long> onFinish, Action onError)
    {
        // A second call while a request is pending fails immediately through onError, leaving the
        // stored callbacks untouched.
        if(_httpProcessing)
        {
            Debug.LogError("[UserData+GiftCoin]Already processing HTTP");
            onError();
        }
        else
        {
            _httpProcessing = true;
            _onCurrentFileTime = onFinish;
            _onErrorCurrentFileTime = onError;
            // UserData has no coroutine runner, so SceneDirector.Instance drives the request.
            SceneDirector.Instance.DriveCoroutine(RequestGETCoroutine());
        }
    }
    public long RemainTimeToRewardCoin(long timeFromServer)
    {
        // The reward time is stored as a file-time string under REWARD_COIN_TIME.
        long rewardTime = 0;
        if(_userData.HasKey("REWARD_COIN_TIME"))
        {
            rewardTime = long.Parse(_userData.GetString("REWARD_COIN_TIME"));
        }
        else
        {
            // With no stored time yet, the first check schedules a push and sets the reward
            // HoursToNextGift after the server time, so a new player first sees a wait rather than
            // a ready gift.
            RegisterLocalPushToNextGift();
            rewardTime = SaveTimeWithNextRewardHours(timeFromServer);
        }
        // A positive result is ticks still to wait; zero or negative means the gift is due.
        return rewardTime - timeFromServer;
    }
    long SaveTimeWithNextRewardHours(long targetTime)
    {
        // Converts the file time to a DateTime, adds HoursToNextGift, stores the result and saves
        // the table.
        var currentTime = DateTime.FromFileTimeUtc(targetTime);
        var rewardTime = currentTime.AddHours(GameData.BM.HoursToNextGift);
        var rewardFileTime = rewardTime.ToFileTimeUtc();
        _userData.SetString("REWARD_COIN_TIME", rewardFileTime.ToString());
        _userData.Save();
        return rewardFileTime;
    }
    private IEnumerator RequestGETCoroutine()
    {
        var request = UnityWebRequest.Get("http://worldclockapi.com/api/json/utc/now");
        yield return request.SendWebRequest();
        // The flag is cleared before either callback runs, so a callback may start a new request.
        _httpProcessing = false;
        if(request.isNetworkError || request.isHttpError)
        {
            Debug.LogError($"[UserData+GiftCoin/RequestGETCoroutine]\n[{request.responseCode}]{request.error}");
            _onErrorCurrentFileTime.Invoke();
        }
        else
        {
            OnRequestCurrentTime(request.downloadHandler.text);
        }
    }
    void OnRequestCurrentTime(string text)
    {
        // MiniJSON parses the body into a dictionary, and only its currentFileTime field is used.
        var json = Json.Deserialize(text) as Dictionary<string, object>;
        if(json.ContainsKey("currentFileTime"))
        {
            long requstedTime = long.Parse(json["currentFileTime"].ToString());
            _onCurrentFileTime.Invoke(requstedTime);
        }
        else
        {
            // When the response has no currentFileTime, the success callback receives -1 instead
            // of the error callback.
            _onCurrentFileTime.Invoke(-1L);
        }
        return;
    }
    void RegisterLocalPushToNextGift()
    {
        // Scheduled only on mobile and only after notification consent has been granted.
        if(UnityExtension.IsMobileDevice() && EasyMobile.Notifications.DataPrivacyConsent == ConsentStatus.Granted)
        {
            var content = new NotificationContent();
            content.title = SceneDirector.String.Get("UI", "PUSH_TITLE");
            content.subtitle = SceneDirector.String.Get("UI", "PUSH_SUBTITLE");
            content.body = SceneDirector.String.Get("UI", "PUSH_MESSAGE");
            // The push fires HoursToNextGift hours from now, matching the delay stored by
            // SaveTimeWithNextRewardHours.
            EasyMobile.Notifications.ScheduleLocalNotification(new TimeSpan(GameData.BM.HoursToNextGift, 0, 0), content);
        }
    }
    #endregion
    // ------------------------------------------------------------------

    #region Easter egg
    const string s_blackDownOn22FKey = "EASTER_EGG_BLACK_DOWN_ON_22F";
    const string s_blackGirlDownOn22FKey = "EASTER_EGG_BLACKGIRL_DOWN_ON_22F";
    const string s_whiteDownOn22FKey = "EASTER_EGG_WHITE_DOWN_ON_22F";
    const string s_whiteGirlDownOn22FKey = "EASTER_EGG_WHITEGIRL_DOWN_ON_22F";
    /// <summary>
    /// These flags live only in the table, set by CheckEasterEggActivate and persisted by the Save
    /// in AddPlayRecord.
    /// </summary>
    public bool HasBlackDownOn22F() => _userData.HasKey(s_blackDownOn22FKey);
    public void CheckBlackDownOn22F() => _userData.SetInt(s_blackDownOn22FKey, 1);
    // ---------------------------------------------
    public bool HasBlackGirlDownOn22F() => _userData.HasKey(s_blackGirlDownOn22FKey);
    public void CheckBlackGirlDownOn22F() => _userData.SetInt(s_blackGirlDownOn22FKey, 1);
    // ---------------------------------------------
    public bool HasWhiteDownOn22F() => _userData.HasKey(s_whiteDownOn22FKey);
    public void CheckWhiteDownOn22F() => _userData.SetInt(s_whiteDownOn22FKey, 1);
    // ---------------------------------------------
    public bool HasWhiteGirlDownOn22F() => _userData.HasKey(s_whiteGirlDownOn22FKey);
    public void CheckWhiteGirlDownOn22F() => _userData.SetInt(s_whiteGirlDownOn22FKey, 1);
    // ---------------------------------------------
    /// <summary>
    /// 全ての公式キャラクターの22階ぼうらく経験があるか
    /// </summary>
    /// <returns></returns>
    public bool IsActivatedEasterEgg()
    {
        // True only once a run has ended on floor 22 with each of Black, BlackGirl, White and
        // WhiteGirl selected.
        if(HasBlackDownOn22F() && HasBlackGirlDownOn22F() && HasWhiteDownOn22F() && HasWhiteGirlDownOn22F())
        {
            return true;
        }
        return false;
    }
    #endregion

    #region StageClearObtainEvent
    const string FirstStageClearPKey = "NATURE_CAMPAIGN_A";
    const string EskimoStageClearPKey = "NATURE_CAMPAIGN_B";
    const string NewSevenWormsPKey = "NATURE_CAMPAIGN_C";
    const string FreeWormsClearPKey = "NATURE_CAMPAIGN_D";
    const string TenWormsClearPKey = "NATURE_CAMPAIGN_E";
    private void CheckEasterEggActivate(int floorOnGameOver)
    {
        // Only a run ending exactly on floor 22 records anything, and only for the four characters
        // tested below.
        if(floorOnGameOver != 22)
        {
            return;
        }
        else
        {
            if(SelectedCharacter == eCharacterType.Black)
            {
                CheckBlackDownOn22F();
            }
            else if(SelectedCharacter == eCharacterType.BlackGirl)
            {
                CheckBlackGirlDownOn22F();
            }
            else if(SelectedCharacter == eCharacterType.White)
            {
                CheckWhiteDownOn22F();
            }
            else if(SelectedCharacter == eCharacterType.WhiteGirl)
            {
                CheckWhiteGirlDownOn22F();
            }
        }
    }
    /// <summary>
    /// Each campaign flag is the presence of its key in the table; Check sets it in memory and a
    /// later table save persists it.
    /// </summary>
    public bool HasFirstStageClearPost() => _userData.HasKey(FirstStageClearPKey);
    public void CheckFirstStageClearPost() => _userData.SetInt(FirstStageClearPKey, 1);
    // ---------------------------------------------
    public bool HasEskimoStageClearPost() => _userData.HasKey(EskimoStageClearPKey);
    public void CheckEskimoStageClearPost() => _userData.SetInt(EskimoStageClearPKey, 1);
    // ---------------------------------------------
    public bool HasNewSevenWormsPost() => _userData.HasKey(NewSevenWormsPKey);
    public void CheckNewSevenWormsPost() => _userData.SetInt(NewSevenWormsPKey, 1);
    // ---------------------------------------------
    public bool HasFreeWormsClearPost() => _userData.HasKey(FreeWormsClearPKey);
    public void CheckFreeWormsClearPost() => _userData.SetInt(FreeWormsClearPKey, 1);
    // ---------------------------------------------
    public bool HasTenWormsClearPost() => _userData.HasKey(TenWormsClearPKey);
    public void CheckTenWormsClearPost() => _userData.SetInt(TenWormsClearPKey, 1);
    // ---------------------------------------------
    public bool HasCampaignPost()
    {
        // True if any one of the five campaign flags has been set.
        if(HasFirstStageClearPost() ||
            HasEskimoStageClearPost() ||
            HasNewSevenWormsPost() ||
            HasFreeWormsClearPost() ||
            HasTenWormsClearPost())
        {
            return true;
        }
        return false;
    }
    public void EnableStageClearPost()
    {
    }
    public void EnableCollectWormsPost()
    {
    }
    #endregion
    // ------------------------------------------------------------------
    #region Sound settings
    static readonly string MuteSfxSoundKey = "MUTE_SFX_SOUND";
    /// <summary>
    /// The sound is muted while the key exists in PlayerPrefs.
    /// </summary>
    public bool MutedSfxSound => PlayerPrefs.HasKey(MuteSfxSoundKey);
    static readonly string MuteBgmSoundKey = "MUTE_BGM_SOUND";
    public bool MutedBgmSound => PlayerPrefs.HasKey(MuteBgmSoundKey);

    public bool ToggleSfxSound()
    {
        // Returns the new muted state. ToggleYesOrNo does not call PlayerPrefs.Save, so the change
        // is written whenever Unity next saves PlayerPrefs.
        return ToggleYesOrNo(MuteSfxSoundKey);
    }
    public bool ToggleBgmSound()
    {
        return ToggleYesOrNo(MuteBgmSoundKey);
    }
    #endregion
    // ------------------------------------------------------------------
    #region Restore Purchases
    public bool RestorePurchases()
    {
        bool anyRestored = false;
        foreach(var type in CSharpExtension.EnumArray<eCharacterType>())
        {
            // Restores each owned product whose character is still missing, so characters already
            // held are never added twice.
            if(InAppPurchasing.IsProductOwned(GameData.ProductID(type)) && !HasCharacter(type))
            {
                AddCharacter(type);
                anyRestored = true;
            }
        }
        // Saves only when something was restored; the return value tells the caller whether that
        // happened.
        if(anyRestored)
        {
            Save();
        }
        return anyRestored;
    }
    private bool ToggleYesOrNo(string key)
    {
        // Removes the key when present and creates it when absent, returning true when the key now
        // exists.
        if(PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.DeleteKey(key);
            return false;
        }
        else
        {
            PlayerPrefs.SetInt(key, 1);
            return true;
        }
    }
    #endregion
}
