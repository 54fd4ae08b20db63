/*
 * Plays music, one-shot sounds and a single looping sound through three AudioSources on one
 * GameObject. Init must run first: the music and loop calls use those sources without a null
 * check. Clips load from Resources by name, after the set prefix. Polling CheckTrackComplete
 * starts the next track once one ends.
 */
using UnityEngine;

// Music tracks one after another, one-shot sounds, and one looping sound, from Resources/<prefix><name>.
public class NBSoundManager
{
    public static int _numTracks = 1;
    public static bool isMusicMuted;
    public static bool isSFXMuted;

    static string _prefix = string.Empty;
    static AudioSource _music, _loop, _sfx;
    static int _track = -1;
    // a track was started and not stopped: when it ends, the next one plays
    static bool _musicOn;

    public static void SetResourcePrefix(string p)
    {
        _prefix = p;
    }

    public static void Init()
    {
        GameObject go = new GameObject("NBSoundManager");
        _music = go.AddComponent<AudioSource>();
        _loop = go.AddComponent<AudioSource>();
        _loop.loop = true;
        _sfx = go.AddComponent<AudioSource>();
    }

    static AudioClip Clip(string name)
    {
        return Resources.Load(_prefix + name) as AudioClip;
    }

    // -1: the next track
    public static void PlayMusicTrack(int track = -1)
    {
        // While muted nothing changes, including _musicOn.
        if (isMusicMuted) return;
        // Tracks count from 0 but clip names from 1. With 3 tracks and _track 2, the next is (2 +
        // 1) % 3 = 0, which loads music1.
        _track = (track >= 0) ? track % _numTracks : (_track + 1) % _numTracks;
        _music.clip = Clip("music" + (_track + 1));
        _music.Play();
        _musicOn = true;
    }

    public static void PlayMusic()
    {
        // Replays the last track, or the first when none has played yet (_track is -1).
        PlayMusicTrack(Mathf.Max(_track, 0));
    }

    public static void StopMusic()
    {
        _music.Stop();
        _musicOn = false;
    }

    public static void CheckTrackComplete()
    {
        // A track that finished on its own moves on. StopMusic clears _musicOn, so a stopped track
        // stays stopped.
        if (_musicOn && !_music.isPlaying) PlayMusicTrack();
    }

    public static void PlaySound(string name, float volume = 1)
    {
        // Before Init, _sfx is null and the call is silently skipped.
        if (!isSFXMuted && _sfx != null) _sfx.PlayOneShot(Clip(name), volume);
    }

    public static void PlayLoop(string name, float volume = 1)
    {
        if (isSFXMuted) return;
        _loop.clip = Clip(name);
        _loop.volume = volume;
        // Clears any speed left by an earlier SetLoopSpeed.
        _loop.pitch = 1;
        _loop.Play();
    }

    public static bool IsPlayingLoop()
    {
        return _loop.isPlaying;
    }

    public static void StopLoop()
    {
        _loop.Stop();
    }

    public static void SetLoopSpeed(float s)
    {
        _loop.pitch = s;
    }
}
