/*
 * One portrait button in a character selection list: Set takes a character type and a sprite
 * atlas, asks the parent UI whether that character is owned and cleared, and picks a colored or
 * gray portrait, the lock overlay and the medal from those answers. Pressing the button reports
 * its type back to the parent UI through OnSelect. The two lookup methods map each type to a fixed
 * sprite name in the atlas.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

public class CharacterSelectButton : MonoBehaviour
{
    /// <summary>
    /// Set overwrites this, so the inspector value only matters until Set is first called.
    /// </summary>
    public eCharacterType       Type;

    public CharacterSelectUI    ParentUI;
    public Image                FrameOnDefault;
    public Image                FrameOnSelect;
    public Image                Potrait;
    public GameObject           MedalObject;    //현재 캐릭터 골드 메달
    public GameObject           LockObject;

    public void Set(eCharacterType type, SpriteAtlas atlas)
    {
        this.Type = type;
        // Owned characters get the colored portrait with the lock hidden; others get the gray
        // portrait with the lock shown.
        if(ParentUI.HasCharacter(this.Type))
        {
            Potrait.sprite = GetSpriteByCharacterType(atlas, Type);
            LockObject.SetActive(false);
        }
        else
        {
            Potrait.sprite = GetGraySpriteByCharacterType(atlas, Type);            
            LockObject.SetActive(true);
        }

        // The medal is only switched on here; for a character that is not cleared it keeps
        // whatever active state it already had.
        if (ParentUI.IsClearedCharacter(this.Type))
        {
            MedalObject.SetActive(true);
        }        
    }

    /// <summary>
    /// Selection handling lives in the parent UI; the button only passes its current Type.
    /// </summary>
    public void OnSelect()
    {
        ParentUI.OnSelect(Type);
    }

    /// <summary>
    /// Maps a character type to its colored sprite name; several names differ from the enum name
    /// (Cowboy is "Cow", Dracula is "Qura", Knight is "Armor"), so renaming an atlas sprite means
    /// changing the string here too.
    /// </summary>
    public Sprite GetSpriteByCharacterType(SpriteAtlas atlas, eCharacterType type)
    {
        Sprite characterSprite = null;

        switch (type)
        {
            case eCharacterType.Edge:             
                characterSprite = atlas.GetSprite("Edge"); 
                break;
            case eCharacterType.Black: 
                characterSprite = atlas.GetSprite("Black"); 
                break;
            case eCharacterType.BlackGirl:
                characterSprite = atlas.GetSprite("BlackGirl");
                break;
            case eCharacterType.White:
                characterSprite = atlas.GetSprite("White");
                break;
            case eCharacterType.WhiteGirl:
                characterSprite = atlas.GetSprite("WhiteGirl");
                break;
            case eCharacterType.Hitter:
                characterSprite = atlas.GetSprite("Hitter");
                break;
            case eCharacterType.Pierrot:
                characterSprite = atlas.GetSprite("Pierrot");
                break;
            // Sprite names are exact atlas keys and need not match the enum member.
            case eCharacterType.Cowboy:
                characterSprite = atlas.GetSprite("Cow");
                break;
            case eCharacterType.Dracula:
                characterSprite = atlas.GetSprite("Qura");
                break;
            case eCharacterType.Indian:
                characterSprite = atlas.GetSprite("Indiworm");
                break;
            case eCharacterType.Knight:
                characterSprite = atlas.GetSprite("Armor");
                break;
            case eCharacterType.Mummy:
                characterSprite = atlas.GetSprite("Mummy");
                break;
            case eCharacterType.Nacho:
                characterSprite = atlas.GetSprite("Sancho");
                break;
            case eCharacterType.Ninja:
                characterSprite = atlas.GetSprite("Shinobi");
                break;
            case eCharacterType.Pig:
                characterSprite = atlas.GetSprite("Pig");
                break;
            case eCharacterType.Thai:
                characterSprite = atlas.GetSprite("Thai");
                break;
            case eCharacterType.Viking:
                characterSprite = atlas.GetSprite("Viking");
                break;
            case eCharacterType.Zombie:
                characterSprite = atlas.GetSprite("Zombie");
                break;
        }

        // Null comes back for any type without a case, and the portrait Image then has no sprite.
        return characterSprite;
    }

    /// <summary>
    /// Gray counterpart of the lookup above: most names add "_GRAY" to the colored name, Black uses
    /// "_Gray", and Edge uses the same sprite as its colored form, so Edge looks the same locked or
    /// unlocked.
    /// </summary>
    public Sprite GetGraySpriteByCharacterType(SpriteAtlas atlas, eCharacterType type)
    {
        Sprite characterSprite = null;

        switch (type)
        {
            case eCharacterType.Edge:               
                characterSprite = atlas.GetSprite("Edge"); break;
            case eCharacterType.Black:              
                // This suffix is spelled differently from the rest; the atlas key must match it as
                // written.
                characterSprite = atlas.GetSprite("Black_Gray"); break;
            case eCharacterType.BlackGirl:              
                characterSprite = atlas.GetSprite("BlackGirl_GRAY"); break;
            case eCharacterType.White:              
                characterSprite = atlas.GetSprite("White_GRAY"); break;
            case eCharacterType.WhiteGirl:              
                characterSprite = atlas.GetSprite("WhiteGirl_GRAY"); break;
            case eCharacterType.Hitter:             
                characterSprite = atlas.GetSprite("Hitter_GRAY"); break;
            case eCharacterType.Pierrot:               
                characterSprite = atlas.GetSprite("Pierrot_GRAY"); break;
            case eCharacterType.Cowboy:              
                characterSprite = atlas.GetSprite("Cow_GRAY"); break;
            case eCharacterType.Dracula:              
                characterSprite = atlas.GetSprite("Qura_GRAY"); break;
            case eCharacterType.Indian:             
                characterSprite = atlas.GetSprite("Indiworm_GRAY"); break;
            case eCharacterType.Knight:             
                characterSprite = atlas.GetSprite("Armor_GRAY"); break;
            case eCharacterType.Mummy:              
                characterSprite = atlas.GetSprite("Mummy_GRAY"); break;
            case eCharacterType.Nacho:             
                characterSprite = atlas.GetSprite("Sancho_GRAY"); break;
            case eCharacterType.Ninja:              
                characterSprite = atlas.GetSprite("Shinobi_GRAY"); break;
            case eCharacterType.Pig:                
                characterSprite = atlas.GetSprite("Pig_GRAY"); break;
            case eCharacterType.Thai:                
                characterSprite = atlas.GetSprite("Thai_GRAY"); break;
            case eCharacterType.Viking:              
                characterSprite = atlas.GetSprite("Viking_GRAY"); break;
            case eCharacterType.Zombie:                
                characterSprite = atlas.GetSprite("Zombie_GRAY"); break;
        }

        return characterSprite;
    }
}
