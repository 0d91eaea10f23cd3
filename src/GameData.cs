/*
 * Static accessors over the scene's data tables, fetched through SceneDirector on every call. BM
 * and Property read named fields from record 1 of their tables. CharacterInfo and MapThemeInfo
 * scan the Character and Map tables for the first record whose enum field matches, and return null
 * when none does. SortedCharacterEnumArray orders every character type by its OrderInList field.
 */
using UnityEngine;
using System.Collections.Generic;
using CalmeRel;

public static class GameData
{
    public static class BM
    {
        public static int CoinForNewCharacter { get { return DefaultBmData.GetFieldData<int>("CoinForNewCharacter"); } }
        public static int FloorsToOneCoin { get { return DefaultBmData.GetFieldData<int>("FloorsToOneCoin"); } }
        public static float RatioToShowCoinPocket { get { return DefaultBmData.GetFieldData<float>("RatioToShowCoinPocket"); } }

        public static int HoursToNextGift { get { return DefaultBmData.GetFieldData<int>("HoursToNextGift"); } }
        
        public static int CoinForNewUser { get { return DefaultBmData.GetFieldData<int>("CoinForNewUser"); } }

        public static int DaysToNextReview { get { return DefaultBmData.GetFieldData<int>("DaysToNextReview"); } }

        public static int GetRandomCoinsInCoinPocket()
        {
            return GetMinMaxCoin("MinCoinsInCoinPocket", "MaxCoinsInCoinPocket");
        }

        public static int GetCoinByAds()
        {
            return GetMinMaxCoin("MinCoinByAds", "MaxCoinByAds");
        }

        public static int GetCoinInGift()
        {
            return GetMinMaxCoin("MinCoinInGift", "MaxCoinInGift");
        }

        public static int GetCoinForStageClear()
        {
            return GetMinMaxCoin("MinCoinForStageClear", "MaxCoinForStageClear");
        }

        public static int GetCoinForGachaFail()
        {
            return GetMinMaxCoin("MinCoinForGachaFail", "MaxCoinForGachaFail");
        }

        /// <summary>
        /// Reads both bounds and draws an int between them inclusive: min 3 and max 5 become
        /// Random.Range(3, 6), which gives 3, 4 or 5.
        /// </summary>
        public static int GetMinMaxCoin(string minCoinKey, string maxCoinKey)
        {
            int minCoin = DefaultBmData.GetFieldData<int>(minCoinKey);
            int maxCoin = DefaultBmData.GetFieldData<int>(maxCoinKey);

            ++maxCoin; // exclude max value if specifing second param only in Unity

            return Random.Range(minCoin, maxCoin);
        }        

        /// <summary>
        /// Looked up anew on each property read, with no caching.
        /// </summary>
        static private GameInfoRecord DefaultBmData { 
            get { 
                return SceneDirector.Instance.GetTable("BM").GetRecord(1); } }
    }

    public static class Property
    {
        public static float FlyingCoinSeconds { get { return DefaultPropertyData.GetFieldData<float>("FlyingCoinSeconds"); } }
        public static float BlinkIntervalBySkill { get { return DefaultPropertyData.GetFieldData<float>("BlinkIntervalBySkill"); } }
        public static float BlinkSecondsBySkill { get { return DefaultPropertyData.GetFieldData<float>("BlinkSecondsBySkill"); } }

        static private GameInfoRecord DefaultPropertyData { 
            get { return SceneDirector.Instance.GetTable("Property").GetRecord(1); } }
    }

    public static class Level
    {
        public static int FloorsPerLevel = 20;
        public static int FloorsToClear = 100;
    }

    public static GameInfoRecord CharacterInfo(eCharacterType type)
    {
        GameInfoTable characters = SceneDirector.Instance.GetTable("Character");
        characters.ReadyToForeach();        

        // Linear scan; the first matching record wins.
        foreach (GameInfoRecord info in characters)
        {
            if (type == info.GetEnumData<eCharacterType>("Type"))
            {
                return info;
            }
        }

        return null;
    }

    public static eCharacterType [] SortedCharacterEnumArray()
    {
        List<eCharacterType> characterList = new List<eCharacterType>(CSharpExtension.EnumArray<eCharacterType>());
        // Types without a Character record sort after registered ones, and registered types go in
        // ascending OrderInList. Each comparison scans the table twice, once per type.
        characterList.Sort((eCharacterType a, eCharacterType b) => 
        {
            GameInfoRecord recordA = CharacterInfo(a);
            GameInfoRecord recordB = CharacterInfo(b);

            if (null == recordA) return 1;
            if (null == recordB) return -1;

            int orderA = recordA.GetFieldData<int>("OrderInList");
            int orderB = recordB.GetFieldData<int>("OrderInList");

            if (orderA < orderB) return -1;
            else if (orderA > orderB) return 1;

            return 0;            
        });

        return characterList.ToArray();
    }

    public static string ProductID(eCharacterType type) {
        // The enum name itself is the product id, e.g. Hitter gives "Hitter".
        return type.ToString();
    }

    public static GameInfoRecord MapThemeInfo(eMapTheme mapTheme)
    {
        GameInfoTable mapThemes = SceneDirector.Instance.GetTable("Map");
        mapThemes.ReadyToForeach();        

        foreach (GameInfoRecord info in mapThemes)
        {
            // Same first-match scan as CharacterInfo, here over the Theme field; returns null when
            // no theme matches.
            if (info.GetEnumData<eMapTheme>("Theme") == mapTheme)
            {
                return info;
            }
        }

        return null;
    }
};
