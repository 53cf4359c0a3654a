/*
 * Pools twenty effect AudioSources and two looping background-music sources on one GameObject,
 * creating them in Awake, and gives each play request to the first source that is idle. Start,
 * which runs after Awake, restores the saved music and sound switches, adds an AudioListener,
 * builds the type-to-clip lookup from the serialized array and may start the global music. Effect
 * requests arrive as clips, as enum types resolved through the lookup, or as random or indexed
 * picks from clip arrays, and all end in PlayAudio(AudioClip). The two switch properties save
 * their state and apply it to every pooled source of their kind.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioManager : SingletonMonoBehaviour<AudioManager>
{
    #region param
    [System.Serializable]
    public class ACData
    {
        public GlobalDefine.AudioType m_Type;
        public AudioClip m_AC;
    }

    public AudioClip m_GlobaBGM;
    public bool m_IfPlayBGM = true;

    public ACData[] m_ACDataArray = new ACData[] { };
    public AudioClip[] m_BladeSliceArray = new AudioClip[] { };
    public AudioClip[] m_MonsterNoiseMaleArray = new AudioClip[] { };
    public AudioClip[] m_MonsterNoiseFemaleArray = new AudioClip[] { };

    [Range(0, 100)]
    public int m_AudioPlayPercent;

    /// <summary>
    /// Filled in Start from m_ACDataArray; a type listed twice makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<GlobalDefine.AudioType, AudioClip> m_ACDictionary = new Dictionary<GlobalDefine.AudioType, AudioClip>();

    private bool m_IsEnabled = true;
    private bool m_IsEnabledMusic = true;
    public bool isEnabledMusic
    {
        get
        {
            return m_IsEnabledMusic;
        }
        set
        {
            // Only a real change re-applies and saves; music is switched by enabling or disabling
            // the BGM sources rather than stopping them.
            if (m_IsEnabledMusic != value)
            {
                m_IsEnabledMusic = value;
                m_BGMSourceList.ForEach(x => x.enabled = m_IsEnabledMusic);
                Utils.WriteToLocal("BGMONOFF", m_IsEnabledMusic);
            }
        }
    }
    public bool isEnabled
    {
        get
        {
            return m_IsEnabled;
        }
        set
        {
            if (m_IsEnabled != value)
            {
                m_IsEnabled = value;
                // Sound is muted through volume 0 rather than by disabling, and PlayAudio also
                // refuses new clips while this is off.
                m_AudioSourceList.ForEach(x => x.volume = m_IsEnabled ? 1 : 0);
                UIPlaySound.isEnabledAudio = m_IsEnabled;
                Utils.WriteToLocal("SOUNDONOFF", m_IsEnabled);
            }
        }
    }

    private List<AudioSource> m_AudioSourceList = new List<AudioSource>();
    public AudioListener audioListener;
    private List<AudioSource> m_BGMSourceList = new List<AudioSource>();
    #endregion

    /// <summary>
    /// Saves both switches as off and applies that to the sources without updating m_IsEnabled or
    /// m_IsEnabledMusic, so a later property set to false counts as no change.
    /// </summary>
    private void _SetEnterSoundEnabled()
    {
        bool isOn = false;
        m_BGMSourceList.ForEach(x => x.enabled = isOn);
        Utils.WriteToLocal("BGMONOFF", isOn);
        m_AudioSourceList.ForEach(x => x.volume = isOn ? 1 : 0);
        UIPlaySound.isEnabledAudio = isOn;
        Utils.WriteToLocal("SOUNDONOFF", isOn);
    }

    void Start()
    {
        // The source lists already exist here because Awake ran first; with nothing saved, the
        // field default true is assigned, which changes nothing.
        isEnabledMusic = Utils.ExistLocal("BGMONOFF") ? Utils.ReadBooolFromLocal("BGMONOFF") : m_IsEnabledMusic;
        isEnabled = Utils.ExistLocal("SOUNDONOFF") ? Utils.ReadBooolFromLocal("SOUNDONOFF") : m_IsEnabled;
        audioListener = gameObject.AddComponent<AudioListener>();

        m_ACDictionary.Clear();
        for (int i = 0; i < m_ACDataArray.Length; ++i)
            m_ACDictionary.Add(m_ACDataArray[i].m_Type, m_ACDataArray[i].m_AC);

        if (null != m_GlobaBGM && m_IfPlayBGM)
            PlayBGM(m_GlobaBGM);
    }

    protected override void Awake()
    {
        base.Awake();
        // At most twenty effects overlap; a request while all twenty are playing is dropped by
        // PlayAudio.
        for (int i = 0; i < 20; i++)
        {
            var newSource = gameObject.AddComponent<AudioSource>();
            m_AudioSourceList.Add(newSource);
        }

        m_BGMSourceList.Add(gameObject.AddComponent<AudioSource>());
        m_BGMSourceList.Add(gameObject.AddComponent<AudioSource>());

    }

    public void PlayBGM(AudioClip clip)
    {
        if (null == clip)
            return;

        // The first source not playing takes the clip; with both busy the clip is ignored, and
        // enabled is then set to match the music switch.
        for (int i = 0; i < m_BGMSourceList.Count; i++)
        {
            AudioSource source = m_BGMSourceList[i];
            if (null != source.clip && source.isPlaying == true) // Skip if this source's clip is playing
                continue;

            source.clip = clip;
            source.loop = true;
            source.Play();
            source.enabled = isEnabledMusic;
            break;
        }
    }

    public void StopBGM()
    {
        for (int i = 0; i < m_BGMSourceList.Count; i++)
        {
            AudioSource source = m_BGMSourceList[i];
            // Only playing sources are stopped and disabled.
            if (null != source.clip && source.isPlaying == true) // Skip if this source's clip is playing
            {
                source.Stop();
                source.enabled = false;
            }
        }
    }
    public void AllowBGMToPlay()
    {
        for (int i = 0; i < m_BGMSourceList.Count; i++)
        {
            AudioSource source = m_BGMSourceList[i];
            source.enabled = true;
            // Enables and restarts both sources whatever their clip, without checking
            // isEnabledMusic.
            source.Play();
        }
    }

    public void PlayAudio(AudioClip audioClip)
    {
        if (null == audioClip || !isEnabled) return;

        for (int i = 0; i < m_AudioSourceList.Count; i++)
        {
            AudioSource source = m_AudioSourceList[i];
            if (null != source.clip && source.isPlaying == true) // Skip if this source's clip is playing
                continue;

            source.clip = audioClip;
            source.Play();
            break;
        }
    }

    public void StopAudio()
    {
        // Disables every effect source; PlayAudio does not re-enable them, AllowAudioToPlay does.
        for (int i = 0; i < m_AudioSourceList.Count; i++)
        {
            AudioSource source = m_AudioSourceList[i];
            source.Stop();
            source.enabled = false;
        }
    }

    public void AllowAudioToPlay()
    {
        for (int i = 0; i < m_AudioSourceList.Count; i++)
        {
            m_AudioSourceList[i].enabled = true;
        }
    }

    public void PlayMonsterNoise(GlobalDefine.eMonsterAudioType type = GlobalDefine.eMonsterAudioType.Male)
    {
        // Integer Range(1, 101) gives 1 to 100, so with m_AudioPlayPercent 30 rolls 1 to 30 play,
        // 0 never plays and 100 always does.
        int rand = UnityEngine.Random.Range(1, 101);
        if (rand > m_AudioPlayPercent) return;

        // Types other than Male and Female play nothing after the roll.
        if (type == GlobalDefine.eMonsterAudioType.Male)
        {
            PlayAudio(m_MonsterNoiseMaleArray[UnityEngine.Random.Range(0, m_MonsterNoiseMaleArray.Length)]);
        }
        else if (type == GlobalDefine.eMonsterAudioType.Female)
        {
            PlayAudio(m_MonsterNoiseFemaleArray[UnityEngine.Random.Range(0, m_MonsterNoiseFemaleArray.Length)]);
        }
    }

    public void PlayBladeSlice(int index)
    {
        // Indexes past the end use the last clip: with three clips, index 5 plays clip 2.
        PlayAudio(m_BladeSliceArray[Mathf.Min(index, m_BladeSliceArray.Length - 1)]);
    }

    public void PlayAudio(GlobalDefine.AudioType type)
    {
        // Types missing from the lookup only log a message.
        if (m_ACDictionary.ContainsKey(type))
            PlayAudio(m_ACDictionary[type]);
        else
            ZMDebug.Log("Audio Does not exist!");
    }
}
