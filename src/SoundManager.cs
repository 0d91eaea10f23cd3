/*
 * Plays background music and sound effects from Resources paths through one persistent object.
 * Instance creates the object on first use, and Awake builds three child AudioSources: current
 * music, reserved music for crossfades, and a non-positional effect source. Fade-in, crossfade and
 * fade-out are requested by setting a play mode and fade rate, and Update advances them each frame
 * through ProcessFadeIn or ProcessFadeOut until the mode returns to Normal. Looping effects each
 * get their own child object, tracked by name in a table.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    private static SoundManager s_instance;
    public static SoundManager Instance
    {
        get
        {
            // AddComponent runs Awake at once, so the audio sources exist before the new instance
            // is returned.
            if(null == s_instance)
            {
                GameObject obj = new GameObject("SoundManager");
                s_instance = obj.AddComponent<SoundManager>();                
            }

            return s_instance;
        }
    }

    public enum EPlayMode
    {        
        Normal,
        StartWithFadeIn,
        StopWithFadeOut        
    }

    private EPlayMode m_playMode = EPlayMode.Normal;
    
    
    private AudioSource m_currentBGM = null;
    private AudioSource m_reservedBGM = null;
    private AudioSource m_effectSoundWithoutPosition = null;    


    /// <summary>
    /// Volume change per second for fades; for example 0.5 takes a full-volume track to silence in
    /// 2 seconds.
    /// </summary>
    private float m_volumeUnitPerSecond = 0.5f;

    /// <summary>
    /// Tracked volume of the current track; the fade code reads and writes this rather than reading
    /// AudioSource.volume.
    /// </summary>
    private float m_currentBgmVolume = 0f;
    private float m_targetBgmVolume = 0f;
    private float m_reserveBgmVolume = 0f;    

    private Dictionary<string, AudioSource> m_loopSoundObjectTable = new Dictionary<string, AudioSource>();

    /// <summary>
    /// Set once the reserved track has started during a crossfade, so its Play is called only once.
    /// </summary>
    private bool m_bPlayStartedReserve = false;    

    private bool m_muteEffect = false;


    public void PlayBGMWithFadeIn(string bgmPath, bool bLoop = true, float targetVolume = 1.0f, float fadeFactor = 0.5f)
    {
        m_playMode = EPlayMode.StartWithFadeIn;
        m_volumeUnitPerSecond = fadeFactor;
        m_targetBgmVolume = targetVolume;
        m_reserveBgmVolume = 0f;

        // With music already playing, the new clip goes into the reserved source and ProcessFadeIn
        // crossfades; otherwise it starts at volume 0 on the current source and fades up to the
        // target.
        if (m_currentBGM.isPlaying == true)
        {
            var audio = Resources.Load(bgmPath, typeof(AudioClip)) as AudioClip;
            if (null == audio)
            {
                Debug.Log("[SoundManager] Sound not found : " + bgmPath);
                // Falling back to Normal stops Update from fading toward a clip that was never
                // loaded.
                m_playMode = EPlayMode.Normal;
                return;
            }

            m_reservedBGM.clip = audio;            
            m_reservedBGM.loop = bLoop;
            m_reservedBGM.ignoreListenerVolume = false;
        }
        else
        {
            PlayBGM(bgmPath, bLoop, 0f);
        }
    }

    public void MuteBGM(bool flag = true)
    {
        m_currentBGM.mute = flag;
        m_reservedBGM.mute = flag;
    }

    public void PlayBGM(string soundPath, bool bLoop = true, float volume = 1.0f)
    {
        string bgmName = System.IO.Path.GetFileName(soundPath);
        // Path.GetFileName keeps the last segment of the Resources path, which is compared with
        // the playing clip's name so the same track is not restarted.
        if (true == m_currentBGM.isPlaying && m_currentBGM.clip.name == bgmName)
        {
            return;
        }
        
        if(m_playMode == EPlayMode.Normal && m_currentBGM.isPlaying == true)
        {
            m_currentBGM.Stop();
        }        

        var audio = Resources.Load(soundPath, typeof(AudioClip)) as AudioClip;
        if(null == audio)
        {
            Debug.Log("[SoundManager] Sound not found : " + soundPath);
            m_playMode = EPlayMode.Normal;
            return;
        }
        
        m_currentBGM.clip = audio;
        m_currentBGM.loop = bLoop;
        m_currentBGM.volume = volume;
        m_currentBGM.ignoreListenerVolume = false;
        m_currentBGM.Play();
        m_currentBgmVolume = volume;
    }

    public void PauseBGM()
    {
        m_currentBGM.Pause();
        m_reservedBGM.Pause();
    }

    public void ResumeBGM()
    {
        m_currentBGM.UnPause();
        m_reservedBGM.UnPause();
    }

    public void StopBGM()
    {
        m_playMode = EPlayMode.Normal;
        m_currentBgmVolume = 0f;
        m_targetBgmVolume = 0f;
        m_reserveBgmVolume = 0f;
        m_bPlayStartedReserve = false;

        m_currentBGM.Stop();
        m_reservedBGM.Stop();
    }

    public void StopBGMWithFadeOut(float fadeFactor = 0.5f)
    {
        m_volumeUnitPerSecond = fadeFactor;
        // Only the mode and rate change; ProcessFadeOut lowers the volume from the tracked value
        // on each Update.
        m_playMode = EPlayMode.StopWithFadeOut;
    }

    public void MuteEffectSound(bool flag = true)
    {
        m_muteEffect = flag;
        if (m_muteEffect == true)
        {
            // Muting works through this source's volume, which is why the non-positional
            // PlayEffectSound needs no flag check.
            m_effectSoundWithoutPosition.volume = 0;
        }
        else
        {
            m_effectSoundWithoutPosition.volume = 1;
        }
    }

    public void LoadEffectSound(string filePath)
    {        
        var audio = Resources.Load<AudioClip>(filePath);
        if (audio != null)
        {
            // Loads the clip's sample data now rather than at its first play.
            audio.LoadAudioData();
        }
        else
        {
            Debug.Log("[SoundManager]Not found audio clip - " + filePath);
        }
    }

    public AudioClip PlayEffectSound(string filePath, Vector3 position)
    {        
        AudioClip audio = Resources.Load(filePath, typeof(AudioClip)) as AudioClip;
        if (null == audio)
        {
            Debug.Log("[SoundManager] Sound not found : " + filePath);
            return null;
        }

        // When muted the clip is still loaded and returned, just not played.
        if (m_muteEffect == true)
        {
            return audio;
        }

        AudioSource.PlayClipAtPoint(audio, position);
        return audio;
    }
    
    public AudioClip PlayEffectSound(string filePath)
    {        
        AudioClip audio = Resources.Load(filePath, typeof(AudioClip)) as AudioClip;
        if (null == audio)
        {
            Debug.Log("[SoundManager] Sound not found : " + filePath);
            return null;
        }

        m_effectSoundWithoutPosition.PlayOneShot(audio);
        return audio;
    }

    public void PlayLoopEffectSound(string soundName, Vector3 position)
    {
        // One loop per name: a second request while that name is in the table is ignored.
        if(true == m_loopSoundObjectTable.ContainsKey(soundName))
        {
            return;
        }

        // Looping effects use a fixed folder prefix, unlike the other play methods, which take a
        // full path.
        string path = "Sound/Effect/" + soundName;
        var audio = Resources.Load(path, typeof(AudioClip)) as AudioClip;
        if (null == audio)
        {
            Debug.Log("[SoundManager] Sound not found : " + path);
            return;
        }

        GameObject obj = new GameObject("LoopSound_" + soundName);
        obj.transform.position = position;
        obj.transform.parent = gameObject.transform;

        AudioSource newSoundSrc = obj.AddComponent<AudioSource>();        
        newSoundSrc.clip = audio;
        newSoundSrc.loop = true;
        newSoundSrc.volume = 1.0f;
        newSoundSrc.ignoreListenerVolume = false;
        newSoundSrc.Play();

        // The table holds the source; OffLoopEffectSound is the only place that removes and
        // destroys it.
        m_loopSoundObjectTable.Add(soundName, newSoundSrc);
    }

    public void OffLoopEffectSound(string soundName)
    {
        if (false == m_loopSoundObjectTable.ContainsKey(soundName))
        {
            return;
        }

        AudioSource soundSrc = m_loopSoundObjectTable[soundName];
        soundSrc.Stop();
        GameObject.Destroy(soundSrc.gameObject);

        m_loopSoundObjectTable.Remove(soundName);
    }

    public void SetAudioListener(AudioListener listener)
    {
       // Moves the non-positional effect source to the listener's current position; later listener
       // moves are not followed.
       m_effectSoundWithoutPosition.transform.position = listener.transform.position;
    }

    void Awake()
    {
        // A second SoundManager destroys its own object at once, leaving the first as the one in
        // use.
        if (FindObjectsOfType(this.GetType()).Length > 1)
        {
            DestroyImmediate(gameObject);
            return;
        }

        // The object and its child audio sources survive scene loads.
        DontDestroyOnLoad(gameObject);

        GameObject curBgmObj = new GameObject("CurrentBGM");
        GameObject rsvBgmObj = new GameObject("ReservedBGM");
        GameObject effObj_World = new GameObject("EffectSoundWithoutPosition");

        m_currentBGM = curBgmObj.AddComponent<AudioSource>();        
        m_reservedBGM = rsvBgmObj.AddComponent<AudioSource>();
        m_effectSoundWithoutPosition = effObj_World.AddComponent<AudioSource>();
        
        m_currentBGM.clip = null;
        m_reservedBGM.clip = null;        

        curBgmObj.transform.parent = gameObject.transform;
        rsvBgmObj.transform.parent = gameObject.transform;
        effObj_World.transform.parent = gameObject.transform;
    }

    void Update()
    {
        switch (m_playMode)
        {
            case EPlayMode.StartWithFadeIn:
                ProcessFadeIn();
                break;

            case EPlayMode.StopWithFadeOut:
                ProcessFadeOut();
                break;
        }
    }

    private void ProcessFadeIn()
    {
        // With no reserved clip this is a plain fade-in of the current track up to the target,
        // after which the mode returns to Normal.
        if(null == m_reservedBGM.clip)
        {
            if(m_currentBgmVolume < m_targetBgmVolume)
            {
                m_currentBgmVolume += Time.deltaTime * m_volumeUnitPerSecond;
                m_currentBGM.volume = m_currentBgmVolume;
            }
            else
            {
                m_playMode = EPlayMode.Normal;
                m_currentBgmVolume = m_targetBgmVolume;
            }
        }
        else
        {
            // The crossfade ends when the old track has reached 0 and the new one the target; the
            // reserved source then becomes current and a fresh empty reserved source is made,
            // keeping the mute setting.
            if (0 >= m_currentBgmVolume && m_reserveBgmVolume >= m_targetBgmVolume)
            {
                m_currentBGM.Stop();
                Destroy(m_currentBGM.gameObject);
                m_currentBGM = m_reservedBGM;
                m_currentBGM.volume = m_targetBgmVolume;
                m_currentBGM.gameObject.name = "CurrentBGM";
                
                GameObject reserveBgmObj = new GameObject("ReservedBGM");
                m_reservedBGM = reserveBgmObj.AddComponent<AudioSource>();
                reserveBgmObj.transform.parent = gameObject.transform;
                m_reservedBGM.clip = null;
                m_reservedBGM.mute = m_currentBGM.mute;                
                m_bPlayStartedReserve = false;
                m_playMode = EPlayMode.Normal;
            }
            else
            {
                // Example with rate 0.5, target 1 and the old track at 1: it drops below 0.5 after
                // about 1 second, the new one starts then and reaches 1 about 2 seconds later,
                // while the old one hits 0 at 2 seconds, so the swap happens near 3 seconds.
                m_currentBgmVolume -= Time.deltaTime * m_volumeUnitPerSecond;
                if (m_currentBgmVolume < 0)
                {
                    m_currentBgmVolume = 0;
                }
                m_currentBGM.volume = m_currentBgmVolume;
                
                if (false == m_bPlayStartedReserve && m_currentBGM.volume < 0.5f)
                {
                    m_bPlayStartedReserve = true;                    
                    m_reservedBGM.Play();
                }

                if (true == m_bPlayStartedReserve)
                {
                    m_reserveBgmVolume += Time.deltaTime * m_volumeUnitPerSecond;
                    if(m_reserveBgmVolume > 1f)
                    {
                        m_reserveBgmVolume = 1f;
                    }
                    m_reservedBGM.volume = m_reserveBgmVolume;
                }
            }
        }
    }

    private void ProcessFadeOut()
    {
        // Once the tracked volume passes below 0 the track stops and the mode returns to Normal;
        // until then the source volume follows it.
        m_currentBgmVolume -= Time.deltaTime * m_volumeUnitPerSecond;
        if(m_currentBgmVolume < 0)
        {
            m_currentBgmVolume = 0f;
            m_currentBGM.Stop();
            m_playMode = EPlayMode.Normal;
        }
        else
        {
            m_currentBGM.volume = m_currentBgmVolume;
        }
    }
}
