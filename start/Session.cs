/*
 * Turns typed commands into game input and reads the game state back as text. The constructor
 * clears the Host, registers the scenes, loads the first one and runs one frame. After that, each
 * call to Do takes one line and applies it through a UI callback, the input system or a
 * SendMessage contact. It then advances the frame loop and returns what Screen reports. Screen
 * finds live objects by type on every call and reads private inspector fields through Field. The
 * only state kept between calls is the player-bullet collider, built on the first hit and reused
 * afterwards.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// What a person does on screen, one typed line at a time, and what the screen then shows.
/// Clicks and slider moves call what the UI element's OnClick or OnValueChanged calls; contacts are
/// delivered as the physics engine would, with SendMessage.
/// </summary>
public class Session
{
    /// <summary>The doors of a block, in their order.</summary>
    public static readonly string[] DoorNames = { "Up", "Right", "Down", "Left" };
    /// <summary>
    /// Created lazily by PlayerBullet and shared by every hit; it is rebuilt only once the engine
    /// treats it as destroyed.
    /// </summary>
    private Collider2D playerBullet;

    /// <summary>Registers the scenes, loads the first one and runs the frame that loads it.</summary>
    public Session(string firstScene = "PersistentScene")
    {
        // Reset also forgets the registered scenes, so Register has to come after it, not before.
        Host.Reset();
        Scenes.Register();
        SceneManager.LoadScene(firstScene);
        Host.Frame();
    }

    public string Do(string line)
    {
        // Splitting with empty entries removed tolerates repeated spaces, and rest is everything
        // after the action word, so "click  Start Game" gives the action click and rest "Start
        // Game".
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = string.Join(" ", words.Skip(1));
        // An empty or blank line gives a null action and falls through to the unknown-action
        // reply.
        switch (words.FirstOrDefault())
        {
            // wait runs its own frames through Host.Seconds and skips the single closing frame;
            // "wait 0.5" gives ceil(30 - 0.0001) = 30 frames.
            case "wait":
                Host.Seconds(Number(rest));
                return Screen();
            case "click":
                // Only a button whose object is active in the hierarchy counts, matched by object
                // name; a miss shows up as a null onClick on what FirstOrDefault returns.
                var button = Scenes.buttons.FirstOrDefault(b => b.button && b.button.activeInHierarchy && b.button.name == rest);
                if (button.onClick == null) return "no button '" + rest + "' on screen\n" + Screen();
                button.onClick();
                break;
            case "slide":
                // The label is every word between the action and the last word, which is the
                // value: "slide Music Volume 0.5" looks for a slider named "Music Volume" and sets
                // 0.5.
                string label = string.Join(" ", words.Skip(1).SkipLast(1));
                var slider = Scenes.sliders.FirstOrDefault(s => s.slider && s.slider.gameObject.activeInHierarchy && s.slider.name == label);
                if (slider.slider == null) return "no slider '" + label + "' on screen\n" + Screen();
                // The value is clamped into the slider's range before the handler sees it, so with
                // minValue 0 and maxValue 1, "slide X 3" sets 1.
                slider.slider.value = Math.Clamp(Number(words.Last()), slider.slider.minValue, slider.slider.maxValue);
                slider.onValueChanged(slider.slider.value);
                break;
            case "press":
                InputSystem.Press(rest);
                break;
            case "release":
                InputSystem.Release(rest);
                break;
            case "touch":
            case "leave":
                // touch and leave differ only in the trigger message. "touch piece" targets the
                // unheld piece in the player's room; any other second word makes the third word a
                // door direction, so "leave door Up" sends OnTriggerExit2D to the Up door.
                string message = words[0] == "touch" ? "OnTriggerEnter2D" : "OnTriggerExit2D";
                Component touched = words.ElementAtOrDefault(1) == "piece" ? FreePiece() : Door(words.ElementAtOrDefault(2));
                // Unity's object truth test treats destroyed objects as missing, so a destroyed
                // target or player also ends here.
                if (!touched || !Player()) return "nothing to " + line + "\n" + Screen();
                touched.SendMessage(message, Player().GetComponent<Collider2D>());
                break;
            case "hit":
                // The count comes from the second word and defaults to 1. "hit 3" makes three
                // hits, each followed by a frame so that damage and queued destroys settle before
                // the next lookup.
                for (int i = 0; i < (words.Length > 1 ? (int)Number(words[1]) : 1); i++)
                {
                    // The enemy is looked up afresh for every hit, so hits after a kill go to
                    // whichever enemy is still found.
                    EnemyHealth enemy = UnityEngine.Object.FindObjectOfType<EnemyHealth>();
                    if (!enemy) return "no enemy to hit\n" + Screen();
                    enemy.SendMessage("OnCollisionEnter2D", new Collision2D(PlayerBullet()));
                    Host.Frame();
                }
                // Returns at once because every hit already ran its own frame.
                return Screen();
            case "shot":
                BulletController bullet = UnityEngine.Object.FindObjectsOfType<BulletController>().FirstOrDefault(b => b.CompareTag(KeywordsDictionary.TG_ENEMYBULLET));
                if (!bullet || !Player()) return "no enemy bullet flies\n" + Screen();
                // The contact reaches both bodies: the player gets the bullet's collider, then the
                // bullet gets the player's.
                Player().SendMessage("OnCollisionEnter2D", new Collision2D(bullet.col));
                bullet.SendMessage("OnCollisionEnter2D", new Collision2D(Player().GetComponent<Collider2D>()));
                break;
            default:
                return "unknown action: " + line;
        }
        // Every action that breaks out of the switch gets exactly one frame, so Update, coroutines
        // and queued destroys react before the screen is read.
        Host.Frame();
        return Screen();
    }

    /// <summary>The active scene, the menus on screen with their texts, and in a run the player's room.</summary>
    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        SceneController scenes = UnityEngine.Object.FindObjectOfType<SceneController>();
        screen.Append("scene: " + SceneManager.GetActiveScene().name);
        // The fader alpha comes from a private field of the SceneController, printed to two
        // decimals and only when such a controller exists.
        if (scenes) screen.AppendFormat(CultureInfo.InvariantCulture, " | fader {0:0.00}", Field<CanvasGroup>(scenes, "faderCanvasGroup").alpha);
        SoundManager sound = UnityEngine.Object.FindObjectOfType<SoundManager>();
        AudioSource music = sound ? sound.GetComponent<AudioSource>() : null;
        // GetComponent gives the SoundManager's first AudioSource, which is read as the music
        // channel and listed only while it plays.
        if (music && music.isPlaying) screen.AppendFormat(CultureInfo.InvariantCulture, " | music {0}{1} volume {2:0.00}", music.clip, music.loop ? " (loop)" : "", music.volume);
        if (sound)
        {
            AudioMixer mixer = Field<AudioMixer>(sound, "audioMixer");
            // A parameter for which GetFloat returns false is left out of the line.
            foreach (string parameter in new[] { "MusicVolume", "SFXVolume", "VoicesVolume" })
                if (mixer.GetFloat(parameter, out float value)) screen.AppendFormat(CultureInfo.InvariantCulture, " | {0} {1}", parameter, value);
            AudioSource[] sources = sound.GetComponents<AudioSource>();
            // The second and third AudioSource on the SoundManager are read as the effects and
            // voices channels, each showing the latest clip it played.
            if (sources[1].played.Count > 0) screen.Append(" | last effect " + sources[1].played.Last());
            if (sources[2].played.Count > 0) screen.Append(" | last voice " + sources[2].played.Last());
        }
        if (Cursor.current) screen.Append(" | cursor " + Cursor.current);
        if (Time.timeScale == 0) screen.Append(" | time frozen");
        // Each active panel gets its own line listing its direct active children: texts in quotes,
        // sliders as <name: value> and registered buttons in square brackets.
        foreach (GameObject panel in Scenes.panels.Where(p => p && p.activeInHierarchy))
        {
            screen.Append("\n[" + panel.name + "]");
            foreach (Transform child in panel.transform)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                if (child.GetComponent<Text>() is Text text) screen.Append(" \"" + text.text + "\"");
                else if (child.GetComponent<Slider>() is Slider slider) screen.AppendFormat(CultureInfo.InvariantCulture, " <{0}: {1}>", child.name, slider.value);
                else if (Scenes.buttons.Any(b => b.button == child.gameObject)) screen.Append(" [" + child.name + "]");
                // A child carrying TransformRotateAround is reported by its offset from the
                // element, so the reading does not depend on where the panel sits.
                foreach (Transform spinner in child.Cast<Transform>().Where(t => t.GetComponent<TransformRotateAround>()))
                    screen.Append(" spinner at " + (spinner.position - child.position));
            }
        }
        PlayerController player = Player();
        RoomController room = Room();
        // Outside a run, with no player or no room, the report stops after the menus.
        if (!player || !room) return screen.ToString();
        LevelGenerationManager level = UnityEngine.Object.FindObjectOfType<LevelGenerationManager>();
        screen.AppendFormat("\nlevel: seed {0}, {1} rooms; camera at {2}", level.builtSeed, level.blocksToSpawn.preservedValue,
            (Vector2)UnityEngine.Object.FindObjectOfType<CameraController>().transform.position);
        screen.AppendFormat("\nroom {0} ({1}); doors:", room.name, room.blockType);
        BlockController block = room.GetComponent<BlockController>();
        // The four doors follow DoorNames order. An inactive door reads none, a linked one names
        // the room of its tpDoor, and any other door reads unlinked.
        for (int i = 0; i < 4; i++)
        {
            DoorController door = block.doors[i];
            string state = !door.gameObject.activeSelf ? "none" : door.tpDoor ? "to " + door.tpDoor.parentRoomController.name : "unlinked";
            // A linked door counts as a boss door while its renderer shows the bossDoor sprite;
            // "locked" comes from the private isLocked flag.
            if (door.tpDoor && Field<SpriteRenderer>(door, "doorRenderer").sprite == Field<Sprite>(door, "bossDoor")) state += " (boss door)";
            if (Field<bool>(door, "isLocked")) state += " locked";
            screen.Append(" " + DoorNames[i] + " " + state + ";");
        }
        foreach (EnemyHealth enemy in UnityEngine.Object.FindObjectsOfType<EnemyHealth>())
            screen.AppendFormat("\nenemy {0} health {1}/{2}", enemy.name, enemy.currentHealth, enemy.totalHealth);
        foreach (PawController paw in UnityEngine.Object.FindObjectsOfType<PawController>())
            screen.AppendFormat("\nboss paw {0} at {1}", paw.name, (Vector2)(paw.transform.position - room.transform.position));
        // Counts every BulletController, whatever its tag.
        int bullets = UnityEngine.Object.FindObjectsOfType<BulletController>().Length;
        if (bullets > 0) screen.Append("\nenemy bullets flying: " + bullets);
        if (FreePiece()) screen.Append("\na piece lies here");
        screen.AppendFormat("\nplayer health {0}, pieces {1}", player.health, player.GetPiecesAmount());
        return screen.ToString();
    }

    public static PlayerController Player() => UnityEngine.Object.FindObjectOfType<PlayerController>();

    /// <summary>The room nearest the player.</summary>
    public static RoomController Room()
    {
        PlayerController player = Player();
        return player ? UnityEngine.Object.FindObjectsOfType<RoomController>()
            .OrderBy(r => (r.transform.position - player.transform.position).magnitude).FirstOrDefault() : null;
    }

    private static DoorController Door(string direction)
    {
        // An unknown or missing direction gives index -1 and so no door, which Do reports as
        // nothing to touch.
        int index = Array.IndexOf(DoorNames, direction);
        RoomController room = Room();
        return room && index >= 0 ? room.GetComponent<BlockController>().doors[index] : null;
    }

    /// <summary>The piece in the player's room that nobody holds.</summary>
    private static PieceController FreePiece()
    {
        RoomController room = Room();
        return UnityEngine.Object.FindObjectsOfType<PieceController>()
            .FirstOrDefault(p => p.Owner == null && p.roomFrom == room);
    }

    /// <summary>The collider of the player's bullets, as enemies are hit by it.</summary>
    public Collider2D PlayerBullet()
    {
        // The truth test is Unity's, so a destroyed collider is replaced as well. The tag is what
        // marks contacts from it as player bullets.
        if (!playerBullet)
        {
            playerBullet = new GameObject("PlayerBullet") { tag = KeywordsDictionary.TG_PLAYERBULLET }.AddComponent<Collider2D>();
        }
        return playerBullet;
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same under any system locale; text that is not a
    /// number throws FormatException out of Do.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>Reads a serialized field, as the inspector shows it.</summary>
    public static T Field<T>(object target, string name) => (T)Scenes.SerializedField(target, name).GetValue(target);
}
