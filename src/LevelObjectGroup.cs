/*
 * One difficulty's set of weighted level objects, with a copy constructor that duplicates each
 * info and editor helpers for reordering and totals.
 */
using UnityEngine;
using System.Collections.Generic;
using CalmeRel;

[System.Serializable]
public class LevelObjectGroup
{
    public string Description;
    public int UserAverageLevel;
    public List<LevelObjectInfo> LevelObjectList = new List<LevelObjectInfo>();

    /// <summary>
    /// This is a property rather than a field, so Unity does not serialize it, and copies start
    /// with it false.
    /// </summary>
    public bool OpenedInEditor { get; set; }

    public LevelObjectGroup() { }

    public LevelObjectGroup(LevelObjectGroup groupToCopy) {
        Description = groupToCopy.Description;
        UserAverageLevel = groupToCopy.UserAverageLevel;
        foreach (LevelObjectInfo info in groupToCopy.LevelObjectList)
        {
            LevelObjectInfo infoCopy = new LevelObjectInfo(info);
            LevelObjectList.Add(infoCopy);
        }
    }

    /// <summary>
    /// Same one-step neighbour swap as LevelData.ChangeIndex, applied to the infos.
    /// </summary>
    public void ChangeIndex(LevelObjectInfo target, bool backward)
    {
        int index = LevelObjectList.IndexOf(target);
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

        if (LevelObjectList.IsSafeIndex(destIndex))
        {
            // swap
            LevelObjectList[index] = LevelObjectList[destIndex];
            LevelObjectList[destIndex] = target;
        }
    }

    /// <summary>
    /// Plain sum of ShowRatio over all infos, 0 for an empty group; ratios 0.5 and 0.25 give 0.75.
    /// </summary>
    public float TotalSumedShowRatio()
    {
        float sum = 0.0f;
        foreach (LevelObjectInfo info in LevelObjectList) {
            sum += info.ShowRatio;
        }

        return sum;
    }
}
