/*
 * Singleton component created from a prefab on first access and kept across scene loads, playing
 * background music and effect sounds. Each frame, background music alternates between a playing
 * track and an eight-second pause before a random next track. Effect sounds go to two sources
 * chosen by level. Common clips load on demand and are cached by type name. War effect types must
 * be registered before ResetWarEffectSounds loads their clip lists from a JSON table, after which
 * Play_WarEffectSound cycles through them. Pause and resume touch only the effect sources.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class E2AudioController : MonoBehaviour {
    private const float BG_SLEEP_DURATION = 8f;
    private static string PREF_PATH = "Prefabs/E2AudioSource";
    private static string WAR_EFFECT_SOUNDS_DATA_PATH = "DB/WarEffectSounds";
    private static string AUDIO_CLIP_PATH = "Sounds/";
    public AudioSource BgAudioSource;
    public AudioSource EffectAudioSource_1;
    public AudioSource EffectAudioSource_2;
    public AudioClip[] BgMusicArray;
    /// <summary>
    /// 背景音乐是否在休眠
    /// </summary>
    private bool isBgSleeping;
    /// <summary>
    /// 下一次播放背景音乐的时间
    /// </summary>
    private float nextPlayBgTime;
    /// <summary>
    /// A clip that fails to load is cached as null, so later requests skip it without reloading.
    /// </summary>
    private Dictionary<E2AudioType, AudioClip> commonACDict;
    /// <summary>
    /// Filled only by ResetWarEffectSounds; Play_WarEffectSound silently ignores types missing
    /// here.
    /// </summary>
    private Dictionary<E2AudioType, MFList<AudioClip>> warEffectSoundACDict;
    /// <summary>
    /// Pending registrations, consumed and cleared by ResetWarEffectSounds.
    /// </summary>
    private MFList<E2AudioType> warEffectE2AudioTypeList;
    /// <summary>
    /// One round-robin index shared by all war effect types rather than kept per type.
    /// </summary>
    private int warEffectSoundIndex;
    private static E2AudioController instance;

    public static E2AudioController Instance {
        get {
            if (instance == null) {
                // Awake runs during Instantiate, so the dictionaries exist before the property
                // returns; the prefab must carry this component.
                GameObject obj = Object.Instantiate<GameObject>(Resources.Load<GameObject>(PREF_PATH));
                Object.DontDestroyOnLoad(obj);
                instance = obj.GetComponent<E2AudioController>();
            }
            return instance;
        }
    }

    void Awake() {
        commonACDict = new Dictionary<E2AudioType, AudioClip>();
        warEffectSoundACDict = new Dictionary<E2AudioType, MFList<AudioClip>>();
        warEffectE2AudioTypeList = new MFList<E2AudioType>();
    }

    void Update() {
        UpdateBgMusic();
    }

    /// <summary>
    /// 更新背景音乐
    /// </summary>
    private void UpdateBgMusic() {
        // 正在播放背景音乐
        if (BgAudioSource.isPlaying) {
            // While a track plays, the sleep timer is neither started nor checked.
            return;
        }

        // 如果背景音乐正在休眠
        if (isBgSleeping) {
            // 播放下一首背景音乐的时间到了
            if (Time.time >= nextPlayBgTime) {
                // After the current track ends the music waits BG_SLEEP_DURATION (8) seconds,
                // then plays a random track; BgMusicArray must not be empty.
                BgAudioSource.PlayOneShot(BgMusicArray[Random.Range(0, BgMusicArray.Length)]);
                isBgSleeping = false;
            }
            return;
        }

        // 背景音乐进入休眠
        nextPlayBgTime = Time.time + BG_SLEEP_DURATION;
        // Reached on the first frame after a track ends, which starts the pause.
        isBgSleeping = true;
    }

    /// <summary>
    /// 加载声音剪辑文件
    /// </summary>
    /// <returns>声音剪辑.</returns>
    /// <param name="clipName">Clip name.</param>
    private AudioClip LoadAudioClip(string clipName) {
        // The path is the sound folder followed by the clip name, which for common sounds is the
        // enum value's name.
        return Resources.Load<AudioClip>(string.Format("{0}{1}", AUDIO_CLIP_PATH, clipName));
    }

    /// <summary>
    /// 播放常用的音效
    /// </summary>
    /// <param name="e2AudioType">音频类型.</param>
    private void PlayCommonSound(E2AudioType e2AudioType, AudioSource source) {
        AudioClip clip = null;

        if (!commonACDict.ContainsKey(e2AudioType)) {
            commonACDict.Add(e2AudioType, LoadAudioClip(e2AudioType.ToString()));
        }
        
        clip = commonACDict[e2AudioType];
        if (clip == null) {
            return;
        }
        
        // Resets pan that a previous war effect may have left on the same source.
        source.panStereo = 0f;
        source.PlayOneShot(clip);
    }

    private AudioSource GetEffectSoundAudioSource(int level) {
        AudioSource source = null;
        // EFFECT_LEVEL_1 may only use the first source, EFFECT_LEVEL_2 only the second, and any
        // other level, such as 0, takes whichever is free first; null means the allowed sources
        // are busy and the sound is dropped.
        if (level != WarConstant.EFFECT_LEVEL_2
                && !EffectAudioSource_1.isPlaying) {
            source = EffectAudioSource_1;
        } else if (level != WarConstant.EFFECT_LEVEL_1 
                   && !EffectAudioSource_2.isPlaying) {
            source = EffectAudioSource_2;
        }
        return source;
    }

    public void StartToPlayBgMusic() {
        // Marks the music as sleeping with a due time of now, so the next Update starts a track at
        // once if none is playing.
        nextPlayBgTime = Time.time;
        isBgSleeping = true;
    }

    /// <summary>
    /// 播放基础的音效
    /// </summary>
    /// <param name="e2AudioType">音效类型.</param>
    public void Play_EffectSound(E2AudioType e2AudioType) {
        if (e2AudioType == E2AudioType.NONE) {
            return;
        }

        AudioSource source = GetEffectSoundAudioSource(0);
        if (source == null) {
            return;
        }

        PlayCommonSound(e2AudioType, source);
    }

    /// <summary>
    /// 播放战斗时的音效
    /// </summary>
    /// <param name="e2AudioType">音效类型.</param>
    /// <param name="level">音效级别.</param>
    /// <param name="stereo">音效左右声道.</param>
    public void Play_WarEffectSound(E2AudioType e2AudioType, int level, float stereo) {
        if (!warEffectSoundACDict.ContainsKey(e2AudioType)) {
            return;
        }

        AudioSource source = GetEffectSoundAudioSource(level);
        if (source == null) {
            return;
        }

        source.panStereo = stereo;
        MFList<AudioClip> clipList = warEffectSoundACDict[e2AudioType];
        // Because the index is shared, a value left at 5 by another type wraps to 0 for a
        // three-clip list.
        if (warEffectSoundIndex >= clipList.size) {
            warEffectSoundIndex = 0;
        }
        source.PlayOneShot(clipList[warEffectSoundIndex]);
        warEffectSoundIndex ++;
    }

    /// <summary>
    /// 注册要加载的音效
    /// </summary>
    /// <param name="e2AudioType">音效类型.</param>
    public void RegisterWarEffectSounds(E2AudioType e2AudioType) {
        if (e2AudioType == E2AudioType.NONE) {
            return;
        }
        
        if (!warEffectE2AudioTypeList.Contains(e2AudioType)) {
            warEffectE2AudioTypeList.Add(e2AudioType);
        }
    }

    /// <summary>
    /// 刷新战斗时需要的音效(只加载战斗开始初始化时登记的音效)
    /// </summary>
    public void ResetWarEffectSounds() {
        // The table maps each type name to an array of clip names; every registered type needs an
        // entry, since a missing one leaves clipNames null.
        Hashtable hashtable = MiniJSON.JsonDecode(Resources.Load<TextAsset>(WAR_EFFECT_SOUNDS_DATA_PATH).text) as Hashtable;
        warEffectSoundACDict.Clear();
        ArrayList clipNames = null;
        MFList<AudioClip> clipList = null;
        E2AudioType audioType;
        for (int i = 0; i < warEffectE2AudioTypeList.size; i++) {
            audioType = warEffectE2AudioTypeList[i];

            clipNames = hashtable[audioType.ToString()] as ArrayList;
            clipList = new MFList<AudioClip>();
            for (int j = 0; j < clipNames.Count; j++) {
                clipList.Add(LoadAudioClip(clipNames[j] as string));
            }
            warEffectSoundACDict.Add(audioType, clipList);
        }
        // Registrations are consumed here, so the next war must register its types again.
        warEffectE2AudioTypeList.Clear();
        warEffectSoundIndex = 0;
    }

    /// <summary>
    /// 清除缓存的战斗中音效
    /// </summary>
    public void ClearWarEffectSounds() {
        warEffectSoundACDict.Clear();
        warEffectE2AudioTypeList.Clear();
    }

    public void PostWarPause() {
        if (EffectAudioSource_1.isPlaying) {
            EffectAudioSource_1.Pause();
        }
        if (EffectAudioSource_2.isPlaying) {
            EffectAudioSource_2.Pause();
        }
    }

    public void PostWarResume() {
        EffectAudioSource_1.UnPause();
        EffectAudioSource_2.UnPause();
    }
}
