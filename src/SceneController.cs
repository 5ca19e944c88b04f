/*
 * Loads scenes additively beneath a fading CanvasGroup and passes manager references to each new
 * scene through SignalFeedManagerUsers. Start opens the saved scene, or the starting scene, behind
 * a full black screen and then fades in. FadeAndLoadScene freezes time, fades music and screen
 * out, unloads the active scene, loads the next one, and fades both back in. The isFading flag
 * stops a second switch from starting while one is in progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneController : MonoBehaviour
{
    [Header("Fade Settings")]
    [SerializeField] private CanvasGroup faderCanvasGroup = default;
    [SerializeField] private float fadeDuration = 1f;
    [SerializeField] private bool isFading;

    [Header("Managers Settings")]
    [SerializeField] private DataManager dataManager;
    [SerializeField] private SoundManager soundManager;
    [SerializeField] private string startingScene = "MainMenu";

    private SignalFeedManagerUsers signalFeedManagerUsers;

    [Header("Audio Clips")]
    [SerializeField] private AudioClip menuTheme = default;

    private void Awake()
    {
        // This toggles the current fullscreen state each time Awake runs, rather than setting a
        // fixed mode.
        Screen.fullScreen = !Screen.fullScreen;
        // The signal is built once and fired again after every scene load.
        signalFeedManagerUsers = new SignalFeedManagerUsers(dataManager,soundManager,this);
    }
    private IEnumerator Start()
    {
        faderCanvasGroup.alpha = 1;
        // An empty saved scene name falls back to the serialized startingScene.
        startingScene = dataManager.playerData.currentScene != "" ? dataManager.playerData.currentScene : startingScene;
        yield return StartCoroutine(LoadSceneAndSetActive(startingScene));
        StartCoroutine(Fade(0));
    }

    private IEnumerator Fade(float finalAlpha)
    {
        isFading = true;

        faderCanvasGroup.blocksRaycasts = true;

        float timeCounter = fadeDuration;
        float initialAlpha = faderCanvasGroup.alpha;

        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

        while(timeCounter > 0)
        {
            // Unscaled time keeps the fade moving while timeScale is 0. Example: a duration of 1
            // and a fade from 1 to 0 give alpha 0.75 after 0.25 s.
            faderCanvasGroup.alpha = Mathf.Lerp(initialAlpha,finalAlpha, 1 -(timeCounter / fadeDuration));
            timeCounter -= Time.unscaledDeltaTime;
            yield return wfeof;
        }

        faderCanvasGroup.alpha = finalAlpha;

        // A black screen stays fading and blocking until the next scene fades in.
        isFading = finalAlpha > 0;

        faderCanvasGroup.blocksRaycasts = finalAlpha > 0;
    }

    private IEnumerator LoadSceneAndSetActive(string sceneName)
    {
        // Additive loading keeps this controller's scene loaded. The new scene is the last one in
        // the list and is made active, so the next switch unloads it by its build index.
        yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

        Scene newLoadedScene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);

        SceneManager.SetActiveScene(newLoadedScene);

        // Time is restored here because FadeAndLoadScene, pause, win and lose all set it to 0.
        Time.timeScale = 1;

        // This fires only after loading, so objects in the new scene have already subscribed in
        // OnEnable and receive the managers.
        StaticSignalBus<SignalFeedManagerUsers>.Fire(signalFeedManagerUsers);

        if (sceneName == "MainMenu")
        {
           soundManager.PlayOnLoopMusic(menuTheme);
        }
    }

    private IEnumerator FadeAndSwitchScenes(string sceneName)
    {
        // The music fade is started without waiting for it, so it runs alongside the screen fade.
        soundManager.FadeMusicClip(0,1);

        yield return StartCoroutine(Fade(1));

        yield return SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene().buildIndex);

        yield return StartCoroutine(LoadSceneAndSetActive(sceneName));

        yield return StartCoroutine(Fade(0));

        soundManager.FadeMusicClip(1, 1);
    }

    /// <summary>
    /// Stores the target scene in the player data so Start can reopen it; if a fade is running the
    /// switch is skipped and time left as it is, but the name is still stored.
    /// </summary>
    public void FadeAndLoadScene(string sceneName)
    {
        dataManager.playerData.currentScene = sceneName;

        if (!isFading)
        {
            Time.timeScale = 0;
            StartCoroutine(FadeAndSwitchScenes(sceneName));
        }
    }

    /// <summary>
    /// This does the same switch as FadeAndLoadScene but leaves the saved scene name unchanged, so
    /// Start will not reopen this scene.
    /// </summary>
    public void FadeAndLoadSceneNoSaveName(string sceneName)
    {
        if (!isFading)
        {
            Time.timeScale = 0;
            StartCoroutine(FadeAndSwitchScenes(sceneName));
        }
    }
}
