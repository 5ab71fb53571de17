using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds on channels, each with its own AudioSources: looping music and
/// ambience replace what their channel played, while sound effects and jingles overlap. Mute and
/// volume are settings; RestoreMute brings back the saved mute after something muted the game
/// for a while.
/// </summary>
public class AudioController : MonoBehaviour
{
    public enum Channel
    {
        Music,
        Ambience,
        SoundEffect,
        Jingle
    }

    private static AudioController _instance;

    readonly Dictionary<Channel, List<AudioSource>> sources = new Dictionary<Channel, List<AudioSource>>();
    readonly Dictionary<string, AudioClip> cachedSounds = new Dictionary<string, AudioClip>();

    bool _mute;
    bool savedMute;

    public float soundVolume = 1f;

    public static AudioController GetInstance()
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("AudioController");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<AudioController>();
        }
        return _instance;
    }

    public bool mute
    {
        get { return _mute; }
        set
        {
            _mute = value;
            foreach (List<AudioSource> list in sources.Values)
                foreach (AudioSource source in list)
                    source.mute = value;
        }
    }

    /// <summary>
    /// Loads a sound from its asset bundle ("Bundle/file.wav") and keeps it for PlayCachedSound.
    /// </summary>
    public void CacheSound(string path)
    {
        StartCoroutine(AssetBundleController.GetInstance().LoadAsset(path, (Object asset) => {
            cachedSounds[path] = (AudioClip)asset;
        }));
    }

    /// <summary>
    /// Plays a sound that CacheSound has loaded; one still loading is not played.
    /// </summary>
    public void PlayCachedSound(string path)
    {
        AudioClip clip;
        if (cachedSounds.TryGetValue(path, out clip))
            PlaySound(clip);
    }

    public void PlaySound(AudioClip clip)
    {
        PlaySound(Channel.SoundEffect, clip, false, 1f);
    }

    /// <summary>
    /// A looping sound takes over its channel; a looping clip that already plays there keeps
    /// playing with the new volume. Other sounds play on a free source of the channel.
    /// </summary>
    public void PlaySound(Channel channel, AudioClip clip, bool loop, float volume)
    {
        AudioSource source;
        if (loop)
        {
            source = GetSources(channel).Count > 0 ? GetSources(channel)[0] : AddSource(channel);
            source.volume = volume * soundVolume;
            if (source.loop && source.clip == clip && source.isPlaying)
                return;
        }
        else
        {
            source = GetSources(channel).Find(s => !s.isPlaying && !s.loop) ?? AddSource(channel);
            source.volume = volume * soundVolume;
        }
        source.clip = clip;
        source.loop = loop;
        source.Play();
    }

    public void PlayMusic(AudioClip clip)
    {
        PlaySound(Channel.Music, clip, true, 1f);
    }

    /// <summary>
    /// A short piece over the music; with stopMusic the music channel falls silent for it.
    /// </summary>
    public void PlayJingle(AudioClip clip, bool stopMusic)
    {
        if (stopMusic)
            Stop(Channel.Music);
        PlaySound(Channel.Jingle, clip, false, 1f);
    }

    public void Stop(Channel channel)
    {
        foreach (AudioSource source in GetSources(channel))
            source.Stop();
    }

    public void LoadSettings()
    {
        ConfigController cc = ConfigController.GetInstance();
        savedMute = cc.LoadBool("AC_MUTE", false);
        soundVolume = cc.LoadFloat("AC_VOLUME", 1f);
        mute = savedMute;
    }

    public void SaveSettings()
    {
        ConfigController cc = ConfigController.GetInstance();
        savedMute = mute;
        cc.SaveBool("AC_MUTE", mute);
        cc.SaveFloat("AC_VOLUME", soundVolume);
    }

    public void RestoreMute()
    {
        mute = savedMute;
    }

    List<AudioSource> GetSources(Channel channel)
    {
        List<AudioSource> list;
        if (!sources.TryGetValue(channel, out list))
        {
            list = new List<AudioSource>();
            sources[channel] = list;
        }
        return list;
    }

    AudioSource AddSource(Channel channel)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.mute = _mute;
        GetSources(channel).Add(source);
        return source;
    }
}
