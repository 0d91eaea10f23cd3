/*
 * Asset holding the ordered list of level object groups, indexed by difficulty. FromJson rebuilds
 * the list from a MiniJSON document, and ChangeIndex and AddCopiedInfo let an editor reorder or
 * duplicate groups.
 */
using UnityEngine;
using System.Collections.Generic;
using CalmeRel;
using MiniJSON;

[System.Serializable]
public class LevelData : ScriptableObject
{
    public List<LevelObjectGroup> LevelGroupList;    

    public LevelObjectGroup GetLevelObjectGroup(int difficulty)
    {
        // An out-of-range difficulty yields null instead of throwing.
        if (LevelGroupList.IsSafeIndex(difficulty)) {
            return LevelGroupList[difficulty];
        }

        return null;
    }

    public void AddCopiedInfo(LevelObjectGroup target)
    {
       // The copy constructor duplicates the group and each of its infos, so editing the appended
       // copy leaves target unchanged.
       LevelGroupList.Add(new LevelObjectGroup(target));
    }

    public void FromJson(string jsonString)
    {
        // The old list is discarded first. Every group and info key read below must be present, or
        // the dictionary indexer throws partway through.
        LevelGroupList = new List<LevelObjectGroup>();

        var rootDic = (Json.Deserialize(jsonString)) as Dictionary<string, object>;
        var groups = rootDic["LevelGroupList"] as List<object>;        
        foreach (var groupDicObj in groups)
        {
            LevelObjectGroup levelGroup = new LevelObjectGroup();

            var groupDic = (groupDicObj) as Dictionary<string, object>;
            levelGroup.Description = groupDic["Description"].ToString();
            levelGroup.UserAverageLevel = int.Parse(groupDic["UserAverageLevel"].ToString());
            
            var infoList = groupDic["LevelObjectList"] as List<object>;
            foreach (var infoObj in infoList)
            {
                LevelObjectInfo info = new LevelObjectInfo();

                var infoDic = (infoObj) as Dictionary<string, object>;
                // Type is stored as its integer value and cast to the enum; numbers go through
                // ToString and Parse whatever numeric type the parser produced.
                info.Type = (eLevelObjectType)(int.Parse(infoDic["Type"].ToString()));
                info.PropertyValue1 = float.Parse(infoDic["PropertyValue1"].ToString());
                info.PropertyValue2 = float.Parse(infoDic["PropertyValue2"].ToString());
                info.ShowRatio = float.Parse(infoDic["ShowRatio"].ToString());

                levelGroup.LevelObjectList.Add(info);
            }

            LevelGroupList.Add(levelGroup);
        }
    }

    public void ChangeIndex(LevelObjectGroup target, bool backward)
    {
        // When backward is true, target moves one step toward the front, otherwise toward the
        // back, by swapping with its neighbour. An item not in the list, or a move past either
        // end, changes nothing.
        int index = LevelGroupList.IndexOf(target);
        if (-1 == index) {
            return;
        }

        int destIndex = index;
        if (backward)
        {
            --destIndex;
        }
        else {
            ++destIndex;
        }

        if (LevelGroupList.IsSafeIndex(destIndex))
        {
            // swap
            LevelGroupList[index] = LevelGroupList[destIndex];
            LevelGroupList[destIndex] = target;
        }
    }
}
