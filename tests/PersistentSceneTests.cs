/*
 * Exercises the persistent scene's managers through booted sessions: scene loading with fades,
 * music and effect playback, mixer volumes, saved data and the cursor. Tests read screen text from
 * Session.Do, private fields through Session.Field and the loaded scenes from SceneManager. Save
 * and settings files are read under Play.Saves, and one test restarts with keepSaves so that a
 * second session sees what the first wrote. StaticSignalBus is static, so a handler added in a
 * test has to be removed before the test ends.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

public class PersistentSceneTests
{
    private static SoundManager Sound => Play.Find<SoundManager>();
    /// <summary>
    /// Index 1 is the effects source and index 2 the voice source, as the playback test checks.
    /// </summary>
    private static AudioSource Source(int index) => Sound.GetComponents<AudioSource>()[index];
    private static DataManager Data => Play.Find<DataManager>();

    /// <summary>
    /// Gives null when the mixer reports the parameter as unset, which lets a test tell a volume
    /// not yet applied from a value.
    /// </summary>
    private static float? Mixer(string parameter)
        => Session.Field<AudioMixer>(Sound, "audioMixer").GetFloat(parameter, out float value) ? value : null;

    [Theory]
    [InlineData("PersistentScene")]
    [InlineData("Game")]
    public void BootFadesInTheMainMenuWithItsTheme(string firstScene)
    {
        // Booting from either the persistent scene or the game scene ends on the main menu.
        Session session = Play.Start(firstScene);
        session.Do("wait 0.5");
        // Half a second in, the fader is partway, with alpha between 0.3 and 0.7.
        Assert.InRange(Session.Field<CanvasGroup>(Play.Find<SceneController>(), "faderCanvasGroup").alpha, 0.3f, 0.7f);
        session.Do("click Play");
        string screen = session.Do("wait 1.5");
        Assert.StartsWith("scene: MainMenu | fader 0.00 | music menuTheme (loop)", screen);
        // The persistent scene stays loaded first, with the main menu added beside it.
        Assert.Equal(new[] { "PersistentScene", "MainMenu" }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
        Assert.Equal(1, Time.timeScale);
        // Booting writes default.dat under the saves folder.
        Assert.True(File.Exists(Path.Combine(Play.Saves, "default.dat")));
        Assert.NotNull(Session.Field<SceneController>(Play.Find<MainMenuManager>(), "sceneController"));
    }

    [Fact]
    public void PlayLoadsTheGameBehindFadesAndExitQuits()
    {
        Session session = Play.Boot();
        session.Do("click Exit");
        // Exit only sets the host's quit flag; the session goes on, so Play still responds.
        Assert.True(Host.quitRequested);
        Assert.Contains("last effect click", session.Do("click Play"));
        int loads = 0;
        System.Action<SignalFeedManagerUsers> countLoad = _ => loads++;
        // Counts SignalFeedManagerUsers fires over both Play clicks. The handler is removed before
        // the assert so that it does not outlive the test on the static bus.
        StaticSignalBus<SignalFeedManagerUsers>.Subscribe(countLoad);
        // One second after the first Play, the fader is fully dark and the theme is at volume 0.
        Assert.Contains("scene: MainMenu | fader 1.00 | music menuTheme (loop) volume 0.00", session.Do("wait 1"));
        session.Do("click Play");
        string screen = session.Do("wait 2.1");
        Assert.StartsWith("scene: Game | fader 0.00", screen);
        StaticSignalBus<SignalFeedManagerUsers>.Unsubscribe(countLoad);
        Assert.Equal(1, loads);
        // The game scene opens on the pre-run menu, and the main menu manager is gone.
        Assert.Contains("[PreRunMenu]", screen);
        Assert.Null(Play.Find<MainMenuManager>());
        Assert.Equal("Game", Data.playerData.currentScene);
        // Music is back at full volume one second later.
        Assert.Contains("volume 1.00", session.Do("wait 1"));
    }

    [Fact]
    public void VolumesReachTheMixerAndTheNextStart()
    {
        Session session = Play.Boot();
        session.Do("slide Music -20");
        session.Do("slide SFX -5");
        Sound.ChangeVoiceVolume(-3);
        Assert.Equal(new float?[] { -20, -5, -3 }, new[] { Mixer("MusicVolume"), Mixer("SFXVolume"), Mixer("VoicesVolume") });
        // The music level lands in settings.dat as the JSON-shaped pair "musicLevel":-20.
        Assert.Contains("\"musicLevel\":-20", File.ReadAllText(Path.Combine(Play.Saves, "settings.dat")));

        session = Play.Start(keepSaves: true);
        session.Do("wait 0.9");
        // At 0.9 s the mixer still has no music value, and by 1.1 s all three saved values are
        // back, so they are applied in that window.
        Assert.Null(Mixer("MusicVolume"));
        session.Do("wait 0.2");
        Assert.Equal(new float?[] { -20, -5, -3 }, new[] { Mixer("MusicVolume"), Mixer("SFXVolume"), Mixer("VoicesVolume") });
    }

    [Fact]
    public void SavesLoadsAndKeepsTheScoreHistory()
    {
        Play.Boot();
        DataManager data = Data;
        Assert.False(data.ExistsData());
        // Traced: the history 5, 3, 1, 0, 0 plus a new score of 7 becomes 7, 5, 3, 1, 0, dropping
        // the last entry, and the running points go back to 0.
        data.playerData.points = new[] { 5, 3, 1, 0, 0 };
        StaticSignalBus<SignalAddPoints>.Fire(new SignalAddPoints(7));
        data.AddLastPoints();
        Assert.Equal(new[] { 7, 5, 3, 1, 0 }, data.playerData.points);
        Assert.Equal(0, data.points);

        data.SaveData();
        Assert.True(data.ExistsData());
        data.playerData = new PlayerData();
        data.LoadData();
        Assert.Equal(new[] { 7, 5, 3, 1, 0 }, data.playerData.points);
        // The loaded data also holds MainMenu as the current scene, set during boot before the
        // save.
        Assert.Equal("MainMenu", data.playerData.currentScene);

        // After deletion, loading gives fresh defaults: five zero scores and an empty scene name.
        data.DeleteSavedState();
        Assert.False(data.ExistsData());
        data.LoadData();
        Assert.Equal(new int[5], data.playerData.points);
        Assert.Equal("", data.playerData.currentScene);
    }

    [Fact]
    public void MouseButtonSwapsTheCursor()
    {
        Session session = Play.Boot();
        Assert.Contains("cursor cursorPressed", session.Do("press <Mouse>/leftButton"));
        Assert.Contains("cursor cursorIdle", session.Do("release <Mouse>/leftButton"));
    }

    [Fact]
    public void MusicEffectsAndVoicesPlayOnTheirSources()
    {
        Session session = Play.Boot();
        AudioClip battle = new AudioClip { name = "battle" }, hit = new AudioClip { name = "hit" }, shot = new AudioClip { name = "shot" };
        Sound.ExchangeMusicClip(battle);
        // Half a second after the exchange, the old theme still plays at half volume, and by 2.1 s
        // the new clip loops at full volume.
        Assert.Contains("music menuTheme (loop) volume 0.5", session.Do("wait 0.5"));
        Assert.Contains("music battle (loop) volume 1.00", session.Do("wait 1.6"));

        Sound.PlayOneShotSFX(hit);
        StaticSignalBus<SignalPlayOneShotSFX>.Fire(new SignalPlayOneShotSFX(shot));
        Sound.PlayTestAudio();
        // After the effects source's clip is set to hit, the last PlayOneShotSFX call adds nothing
        // to the played list, so four calls record only hit, shot and testAudio.
        Source(1).clip = hit;
        Sound.PlayOneShotSFX(hit);
        Assert.Equal(new[] { "hit", "shot", "testAudio" }, Source(1).played.Select(c => c.name));

        Sound.PlayTestVoice();
        // The test voice plays once, on the voice source.
        Assert.Equal("voiceTest", Source(2).played.Single().name);
    }
}
