/*
 * Forwards main menu button and slider actions to the scene and sound managers. Those managers
 * arrive through SignalFeedManagerUsers after a scene load, so the references stay null until that
 * signal fires.
 */
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
    [Header("Managers")]
    private SceneController sceneController = default;
    private SoundManager soundManager = default;
    [SerializeField] private AudioClip shootClip = default;

    private void OnEnable()
    {
        StaticSignalBus<SignalFeedManagerUsers>.Subscribe(GetManagers);
    }

    private void OnDisable()
    {
        StaticSignalBus<SignalFeedManagerUsers>.Unsubscribe(GetManagers);
    }

    private void GetManagers(SignalFeedManagerUsers sig)
    {
        this.sceneController = sig.sceneController;
        this.soundManager = sig.soundManager;
    }

    public void LoadScene(string sceneName)
    {
        sceneController.FadeAndLoadScene(sceneName);
    }

    public void ChangeMusicVolume(float volume)
    {
        soundManager.ChangeMusicVolume(volume);
    }

    public void ChangeSFXVolume(float volume)
    {
        soundManager.ChangeSFXVolume(volume);
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void ClickSound()
    {
        // The click plays through SoundManager's SFX source.
        soundManager.PlayOneShotSFX(shootClip);
    }
}
