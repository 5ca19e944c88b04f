/*
 * Plays music, sound effects and voice on three AudioSources taken in component order, and stores
 * mixer volumes in DataManager settings. Volume changes go straight to the exposed mixer
 * parameters and are saved, and the saved levels are reapplied one second after Start. Music fades
 * use unscaled time, so they keep running during the frozen scene switch. Other objects can also
 * request sound effects through SignalPlayOneShotSFX.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    [Header("Managers Settings")]
    [SerializeField] private DataManager dataManager; 

    [Header("Audio Settings")]
    [SerializeField] private AudioMixer audioMixer;

    private AudioSource musicAudioSource;
    private AudioSource sfxAudioSource;
    private AudioSource voiceAudioSource;

    [Header("Audio Clips")]
    [SerializeField] private AudioClip testAudio;
    [SerializeField] private AudioClip voiceTest;

    void Start()
    {
        // The object needs at least three AudioSource components. Their order sets which one
        // handles music, sound effects and voice.
        AudioSource[] sources = GetComponents<AudioSource>();
        
        musicAudioSource = sources[0];
        sfxAudioSource = sources[1];
        voiceAudioSource = sources[2];

        // The saved volumes are applied after a one-second Invoke, which runs on scaled time.
        Invoke(nameof(LoadSoundVolume), 1);

        StaticSignalBus<SignalPlayOneShotSFX>.Subscribe(PlayOneShotSFX);
    }

    private void OnDisable()
    {
        StaticSignalBus<SignalPlayOneShotSFX>.Unsubscribe(PlayOneShotSFX);
    }

    public void PlayOneShotMusic(AudioClip clip) 
    {
        musicAudioSource.PlayOneShot(clip);
    }

    public void PlayOneShotSFX(AudioClip clip)
    {
        // A clip is skipped only when it equals the clip assigned to the source. PlayOneShot never
        // changes that field, so repeated one-shots of the same clip still play.
        if(clip != sfxAudioSource.clip)
        {
            sfxAudioSource.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// This overload lets the method serve as the SignalPlayOneShotSFX handler.
    /// </summary>
    public void PlayOneShotSFX(SignalPlayOneShotSFX sig)
    {
        PlayOneShotSFX(sig.audioClip);
    }

    /// <summary>
    /// This plays without the clip comparison, so any clip plays on top of whatever is sounding.
    /// </summary>
    public void PlayOneShotSFXAndDontStopLast(AudioClip clip) 
    {
        sfxAudioSource.PlayOneShot(clip);
    }

    public void PlayOneShotVoice(AudioClip clip)
    {
        if(clip != voiceAudioSource.clip)
        {
            // The voice source is stopped before the new line plays, so lines do not overlap.
            voiceAudioSource.Stop();
            voiceAudioSource.PlayOneShot(clip);
        }
    }

    public void PlayOnLoopMusic(AudioClip clip)
    {
        // The looping music clip replaces the one assigned before.
        musicAudioSource.loop = true;
        musicAudioSource.clip = clip;
        musicAudioSource.Play();
    }

    public void StopLastClipMusic()
    {
        if(musicAudioSource.isPlaying)
        {
            musicAudioSource.Stop();
        }
    }

    public void StopLastClipVoice()
    {
        if(voiceAudioSource.isPlaying)
        {
            voiceAudioSource.Stop();
        }
    }

    public void PlayTestAudio()
    {
        PlayOneShotSFX(testAudio);
    }

    public void PlayTestVoice()
    {
        PlayOneShotVoice(voiceTest);
    }

    public void ChangeMusicVolume(float volume)
    {
        // The value goes to the mixer unchanged, so the slider has to supply the mixer's own
        // units. Every call also saves the settings.
        audioMixer.SetFloat("MusicVolume", volume);

        dataManager.settingsData.musicLevel = volume;
        dataManager.SaveSettings();
    }

    public void ChangeVoiceVolume(float volume)
    {
        audioMixer.SetFloat("VoicesVolume", volume);

        dataManager.settingsData.voiceLevel = volume;
        dataManager.SaveSettings();
    }

    public void ChangeSFXVolume(float volume)
    {
        audioMixer.SetFloat("SFXVolume", volume);

        dataManager.settingsData.sfxLevel = volume;
        dataManager.SaveSettings();
    }

    /// <summary>
    /// The saved music, sound effect and voice levels are written back to the mixer.
    /// </summary>
    public void LoadSoundVolume()
    {
        audioMixer.SetFloat("MusicVolume",dataManager.settingsData.musicLevel);
        audioMixer.SetFloat("SFXVolume", dataManager.settingsData.sfxLevel);
        audioMixer.SetFloat("VoicesVolume", dataManager.settingsData.voiceLevel);
    }

    private IEnumerator MusicExchange(AudioClip newClip)
    {
        // The music fades out over one second and pauses. It then resumes if the clip is the same,
        // or loops the new clip, and fades back in.
        yield return StartCoroutine(FadeMusic(0, 1));

        if (musicAudioSource.isPlaying)
        {
            musicAudioSource.Pause();
        }

        if(newClip == musicAudioSource.clip)
        {
            musicAudioSource.Play();
        }
        else
        {
            PlayOnLoopMusic(newClip);
        }

        StartCoroutine(FadeMusic(1, 1));

        yield return null;
    }

    private IEnumerator FadeMusic(float newVolume, float time)
    {
        float timeCounter = time;
        float initialVolume = musicAudioSource.volume;

        while (timeCounter > 0)
        {
            // Example: over 1 s from volume 1 to 0, the volume is 0.5 after 0.5 s. A time of 0
            // skips the loop and sets the volume at once.
            musicAudioSource.volume = Mathf.Lerp(initialVolume, newVolume, 1 - (timeCounter / time));
            timeCounter -= Time.unscaledDeltaTime;
            yield return new WaitForEndOfFrame();
        }

        musicAudioSource.volume = newVolume;
    }

    public void ExchangeMusicClip(AudioClip newClip)
    {
        StartCoroutine(MusicExchange(newClip));
    }

    public void FadeMusicClip(float newVolume, float time)
    {
        StartCoroutine(FadeMusic(newVolume, time));
    }

    public void SetMusicVolume(float volume)
    {
        // This sets the source volume directly, not the mixer level, so the next fade starts from
        // this value.
        musicAudioSource.volume = volume;
    }


}
