/*
 * A single level object entry with two numeric settings and a ShowRatio weight. The copy
 * constructor copies those four serialized fields but not the editor-only OpenedInEditor flag.
 */
using UnityEngine;

[System.Serializable]
public class LevelObjectInfo
{
    public eLevelObjectType Type;
    public float PropertyValue1;
    public float PropertyValue2;
    public float ShowRatio;

    public bool OpenedInEditor { get; set; }

    public LevelObjectInfo() {}

    public LevelObjectInfo(LevelObjectInfo infoToCopy) {
        this.Type = infoToCopy.Type;
        this.PropertyValue1 = infoToCopy.PropertyValue1;
        this.PropertyValue2 = infoToCopy.PropertyValue2;
        this.ShowRatio = infoToCopy.ShowRatio;
    }
}
