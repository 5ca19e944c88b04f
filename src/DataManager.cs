/*
 * Keeps player progress and settings as JSON files under Application.persistentDataPath, switches
 * the cursor texture on click input, and totals points sent as SignalAddPoints signals. Awake
 * builds the three file paths and saves the Inspector's playerData as the default snapshot. It
 * then loads any saved settings. LoadData falls back to that default snapshot when no save file
 * exists. Points collected during play build up in the points field until AddLastPoints pushes
 * them onto the front of the playerData.points history.
 */
using UnityEngine;
using System.IO;
using UnityEngine.InputSystem;

public class DataManager : MonoBehaviour {
    public SettingsData settingsData;
    public PlayerData playerData;
    public string fileName = "playerData.dat";
    public string defaultDataFileName = "default.dat";
    public string settingsFileName = "settings.dat";

    private string dataPath;
    private string defaultDataPath;
    private string settingsDataPath;

    [Header("Cursor Settings")]
    public Texture2D cursorPressed;
    public Texture2D cursorIdle;

    InputMaster inputs;

    [Header("Game Info")]
    [HideInInspector]
    public string lastScene;
    public int points;

    private void OnEnable()
    {
        inputs = new InputMaster();
        inputs.Enable();

        // Press and release are separate input actions, so the cursor shows cursorPressed for as
        // long as the button is held.
        inputs.Player.ClickDown.performed += ctx =>
        {
            Cursor.SetCursor(cursorPressed, Vector2.zero, CursorMode.Auto);
            
            return;
        };

        inputs.Player.ClickUp.performed += ctx =>
        {
            Cursor.SetCursor(cursorIdle, Vector2.zero, CursorMode.Auto);
            
            return;
        };

        // Each SignalAddPoints published on the static bus goes to AddPoints, which adds its value
        // to the running points total.
        StaticSignalBus<SignalAddPoints>.Subscribe(AddPoints);
    }

    private void OnDisable()
    {
        inputs.Disable();

        inputs.Player.ClickDown.performed -= ctx =>
        {
            Cursor.SetCursor(cursorPressed, Vector2.zero, CursorMode.Auto);

            return;
        };

        inputs.Player.ClickUp.performed -= ctx =>
        {
            Cursor.SetCursor(cursorIdle, Vector2.zero, CursorMode.Auto);

            return;
        };

        StaticSignalBus<SignalAddPoints>.Unsubscribe(AddPoints);
    }

    void Awake () {
		// All the save and load methods read these paths, so they hold usable values only after
		// Awake has run.
		dataPath = Application.persistentDataPath + "/" + fileName;
        defaultDataPath = Application.persistentDataPath + "/" + defaultDataFileName;
        settingsDataPath = Application.persistentDataPath + "/" + settingsFileName;
        
        // This runs before anything is loaded, so default.dat holds the playerData values
        // serialized on the component rather than a loaded save, and it is overwritten on every
        // start.
        SaveDefaultData(); //Guardar valores default del playerData
        LoadSettings(); //Recuperar los settings del jugador
        
        // LoadData replaces the whole playerData object, so a later load overwrites this value
        // with whatever the save file holds.
        playerData.currentScene = "MainMenu";
    }

    void Update () {
    }

    private void MouseTextureControl() {
        if(Input.GetKeyDown(KeyCode.Mouse0)) {
			Cursor.SetCursor(cursorPressed, Vector2.zero, CursorMode.Auto);
        }

        if(Input.GetKeyUp(KeyCode.Mouse0)) {
            Cursor.SetCursor(cursorIdle, Vector2.zero, CursorMode.Auto);
        }
    }

    public void SaveData () {
        // WriteAllText replaces any existing save, so only the latest playerData survives.
        File.WriteAllText (dataPath, JsonUtility.ToJson (playerData));
    }

    public void SaveSettings () {
        File.WriteAllText (settingsDataPath, JsonUtility.ToJson (settingsData));
    }

    private void SaveDefaultData () {
        File.WriteAllText (defaultDataPath, JsonUtility.ToJson (playerData));
    }

    public void LoadData () {
        if (File.Exists (dataPath)) {
            Debug.Log ("Loading File found in " + dataPath);
            // The loaded object replaces the playerData reference entirely, so any changes made to
            // the previous object before loading are dropped.
            playerData = JsonUtility.FromJson<PlayerData> (File.ReadAllText (dataPath));
        }
        else
        {
            Debug.LogWarning("File not found in " + dataPath);
            LoadDefaultData();
        }
    }

    public void LoadSettings () {
        if (File.Exists (settingsDataPath)) {
            Debug.Log ("Loading Settings file found in " + settingsDataPath);
            // When no settings file exists, the values already in settingsData are kept.
            settingsData = JsonUtility.FromJson<SettingsData> (File.ReadAllText (settingsDataPath));
        }
        else
        {
            Debug.LogWarning("Settings file not found in " + settingsDataPath + ". Now using Default settings.");
        }
    }

    public void LoadDefaultData() {
        // If the default file is missing too, playerData is left as it is, and this method logs
        // nothing.
        if(File.Exists(defaultDataPath)) {
            Debug.LogWarning("Now using default data in " + defaultDataPath);
            playerData = JsonUtility.FromJson<PlayerData> (File.ReadAllText (defaultDataPath));
        }

        return;
    }

    /// <summary>
    /// This checks only that the file exists, not that it holds valid JSON.
    /// </summary>
    public bool ExistsData () {
        if (File.Exists (dataPath))
            return true;
        else
            return false;
    }

    [ContextMenu("Delete Saved State")]
    public void DeleteSavedState() {
        if(File.Exists(dataPath)) {
            File.Delete(dataPath);
        }
    }

    public void AddLastPoints() {
        // Shifts the history one slot toward the end. For example, {a, b, c} becomes {a, a, b},
        // and then slot 0 takes the new value, so the oldest entry c is dropped. An empty array
        // makes the write to index 0 throw.
        for(int i = playerData.points.Length - 1; i > 0; i--) {
            playerData.points[i] = playerData.points[i - 1];
        }

        playerData.points[0] = points;

        // This is reset so the next round's points start counting from zero.
        points = 0;
    }

    void AddPoints(SignalAddPoints sig) {
        points += sig.points;
    }
}

/// <summary>
/// Payload for the static signal bus, carrying the number of points to add.
/// </summary>
public struct SignalAddPoints {
    public int points;

    public SignalAddPoints(int points) {
        this.points = points;
    }
}
