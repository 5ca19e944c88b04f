/*
 * Runs a play session: it sets the seed from the pre-run menu, generates the level, and handles
 * the pause, victory and death menus. GenerateLevel seeds Random and starts a coroutine. That
 * coroutine clears old blocks, normalises the room and part counts, spawns the origin spawn point
 * and starts a watchdog, which re-randomises doors while blocks remain. When SignalGenerationEnded
 * arrives, GenerationEnded picks distinct room indexes for the parts, shows the player and fires
 * the pool feed signals. Manager references arrive later through SignalFeedManagerUsers, so the
 * score and scene calls depend on that signal having fired.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class LevelGenerationManager : MonoBehaviour
{
    [Header("Generation Settings")]
    public float waitTimeToRespawn = 60f;

    [Header("Seed Settings")]
    public bool randomizeSeedOnStart;
    /// <summary>
    /// These counts are overwritten when a built seed is parsed, and normalised again inside
    /// GenerateByAdjacentBlock.
    /// </summary>
    public int roomsOnLevel = 15, maxPartsOnLevel = 15, minPartToBoss = 50;
    public int finalSeed;
    public string builtSeed;

    public GameObject spawnPointPrefab;
    public Transform blocksContainer;

    private Coroutine waitCor;

    [Header("Shared References")]
    public SharedReactiveInt blocksToSpawn;
    [SerializeField] private SharedReactiveInt maxPartsOnLevelSO;

    [Header("End And Start Settings")]
    public GameObject player;
    public GameObject doorBossPanel;
    /// <summary>
    /// Stays false until GenerationEnded runs, which blocks pausing during loading.
    /// </summary>
    private bool isGenerationFinished = false;
    

    [Header("Manager & Signals")]
    [SerializeField] private SignalFeedEnemyPoolUsers signalFeedEnemyPoolUsers = default;
    [SerializeField] private SignalFeedPiecePoolUsers signalFeedPiecePoolUsers = default;
    private InputMaster inputs;
    private DataManager dataManager = default;
    private SceneController sceneController;

    [Header("UI Settings")]
    [SerializeField] private GameObject preRunMenu, loadingScreen, pauseMenu, victoryMenu, deathMenu;
    [SerializeField] private Slider sldBaseSeed = default;
    [SerializeField] Text txtBaseSeedTitle = default, txtPauseScore = default, txtPauseSeed = default;
    [SerializeField] Text txtVictoryScore = default, txtVictorySeed = default, txtDeathScore = default, txtDeathSeed = default;
    private bool isPaused = false;

    private void OnEnable()
    {
        StaticSignalBus<SignalFeedManagerUsers>.Subscribe(GetManagers);
        StaticSignalBus<SignalGenerationEnded>.Subscribe(GenerationEnded);
        StaticSignalBus<SignalActivateBossDoorPanel>.Subscribe(ActivateDoorBossPanel);
        StaticSignalBus<SignalWinRun>.Subscribe(WinGame);
        StaticSignalBus<SignalLoseRun>.Subscribe(LoseGame);

        if (randomizeSeedOnStart)
        {
            RandomizeSeed();
        }
        // This runs after the optional randomisation, so finalSeed ends up as the base value 0
        // shown on the slider and title.
        SetBaseSeedValue(0);
        sldBaseSeed.value = 0;
        
        inputs = new InputMaster();
        inputs.Player.Pause.performed += ctx => PauseGame(!isPaused);
        inputs.Enable();
    }

    private void OnDisable()
    {
        StaticSignalBus<SignalFeedManagerUsers>.Unsubscribe(GetManagers);
        StaticSignalBus<SignalGenerationEnded>.Unsubscribe(GenerationEnded);
        StaticSignalBus<SignalActivateBossDoorPanel>.Unsubscribe(ActivateDoorBossPanel);
        StaticSignalBus<SignalWinRun>.Unsubscribe(WinGame);
        StaticSignalBus<SignalLoseRun>.Unsubscribe(LoseGame);

        inputs.Player.Pause.performed -= ctx => PauseGame(!isPaused);
        inputs.Disable();
    }

    public void WinGame(SignalWinRun sig)
    {
        victoryMenu.SetActive(true);
        txtVictoryScore.text = "Score - " + dataManager.points;
        // Freezing time here stops gameplay. The menu stays up until a scene load resets timeScale
        // to 1.
        Time.timeScale = 0f;
    }

    public void LoseGame(SignalLoseRun sig)
    {
        deathMenu.SetActive(true);
        txtDeathScore.text = "Score - " + dataManager.points;
        Time.timeScale = 0f;
    }

    public void PauseGame(bool isPaused)
    {
        // Pausing is ignored before generation ends and while a victory or death menu is open, so
        // the pause key cannot unfreeze a finished run.
        if (!isGenerationFinished || victoryMenu.activeSelf || deathMenu.activeSelf) { return; }

        this.isPaused = isPaused;
        pauseMenu.SetActive(isPaused);
        txtPauseScore.text = "Score - " + dataManager.points;
        Time.timeScale = isPaused ? 0f : 1f;
    }

    private void GetManagers(SignalFeedManagerUsers sig)
    {
        this.dataManager = sig.dataManager;
        this.sceneController = sig.sceneController;
    }

    public void RandomizeSeed()
    {
        builtSeed = SeedGenerator.RandomizeAllSeed();
        SeedGenerator.GetValuesFromBuiltSeed(builtSeed, out finalSeed, out minPartToBoss, out maxPartsOnLevel, out roomsOnLevel);
    }

    public void GenerateLevel()
    {
        // Seeding here, before the coroutine, makes every Random call during generation start from
        // the same state for the same finalSeed.
        Random.InitState(finalSeed);
        StartCoroutine(GenerateByAdjacentBlock());
    }

    private IEnumerator GenerateByAdjacentBlock()
    {
        // Old blocks are removed one per frame first. The one-second wait then runs on scaled
        // time.
        yield return StartCoroutine(DestroyOldGeneration());
        yield return new WaitForSeconds(1);
        
        // The parsed minimum is replaced by the constant. If the maximum does not exceed it, the
        // maximum becomes double; for example, a minimum of 5 and a maximum of 4 give 10.
        minPartToBoss = KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS;
        if (maxPartsOnLevel <= minPartToBoss)
        {
            maxPartsOnLevel = minPartToBoss * 2;
        }

        // Parts go to rooms 1 to rooms - 2, so the rooms must outnumber the parts by at least two.
        if (roomsOnLevel < maxPartsOnLevel + 2)
        {
            // Random.Range with ints excludes the upper bound, so this adds 5 to 15. For example,
            // 10 parts give 15 to 25 rooms.
            roomsOnLevel = maxPartsOnLevel + Random.Range(5, 16);
        }

        roomsOnLevel = roomsOnLevel > KeywordsDictionary.NUM_MAX_ROOMS_ON_LEVEL ? KeywordsDictionary.NUM_MAX_ROOMS_ON_LEVEL : roomsOnLevel;

        // The built seed is rebuilt from the normalised values, so it describes the level actually
        // generated.
        UpdateEditorSeedValues();

        blocksToSpawn.Value = roomsOnLevel;
        maxPartsOnLevelSO.Value = maxPartsOnLevel;
        maxPartsOnLevelSO.preservedValue = maxPartsOnLevelSO.Value; 
        
        // The piece pool gets three more objects than the part count.
        signalFeedPiecePoolUsers.pool.InitPool(maxPartsOnLevel + 3);
        blocksToSpawn.preservedValue = blocksToSpawn.Value;

        Debug.Log("Generation Started with Seed: " + finalSeed + " minPartToBoss: " + minPartToBoss + " maxPartsOnLevel: " + maxPartsOnLevel + " roomsOnLevel: " + roomsOnLevel);

        StringBuilder nameBuilder = new StringBuilder();
        nameBuilder.AppendFormat("SpawnPoint_Origin[{0}]",blocksToSpawn.Value);
        // The origin spawn point sits at this manager's position under blocksContainer, so
        // DestroyOldGeneration removes it with the rest on the next run.
        GameObject room = Instantiate(spawnPointPrefab, transform.position, Quaternion.identity, blocksContainer);
        room.name = nameBuilder.ToString();
        room.GetComponent<BlockSpawnPointController>().Spawn();

        // Any earlier watchdog is stopped, so only one timer chain runs per generation.
        if (waitCor != null)
        {
            StopCoroutine(waitCor);
            waitCor = null;
        }

        waitCor = StartCoroutine(WaitCor());
    }

    IEnumerator WaitCor()
    {
        // Real time is used, so the timer runs even at timeScale 0. Each time it expires with
        // blocks left, it fires SignalReRandomizeDoors and reschedules itself.
        yield return new WaitForSecondsRealtime(waitTimeToRespawn);
        if (blocksToSpawn.Value > 0)
        {
            StaticSignalBus<SignalReRandomizeDoors>.Fire();
            waitCor = StartCoroutine(WaitCor());
        }
    }

    public void UpdateEditorSeedValues()
    {
        StringBuilder builder = new StringBuilder();
        // Example: seed 123, minimum 5, maximum 10 and 20 rooms give "123A5B10R20".
        builder.AppendFormat("{0}{1}{2}{3}{4}{5}{6}", finalSeed, 'A', minPartToBoss, 'B', maxPartsOnLevel, 'R', roomsOnLevel);
        builtSeed = builder.ToString();
        SeedGenerator.LastGeneratedBuiltSeed = builtSeed;
    }

    public IEnumerator DestroyOldGeneration()
    {
        // The children are copied into a list first, so the loop walks a fixed set while it
        // destroys one object per frame.
        foreach (Transform child in blocksContainer.Cast<Transform>().ToList())
        {
            Destroy(child.gameObject);

            yield return new WaitForEndOfFrame();
        }
    }

    private void ActivateDoorBossPanel(SignalActivateBossDoorPanel sig)
    {
        doorBossPanel.SetActive(sig.isActive);
    }

    public void GenerationEnded(SignalGenerationEnded sig)
    {
        signalFeedPiecePoolUsers.selectedIndexes = new List<int>();

        // Indexes fall between 1 and preservedValue-2, so the first and last rooms never hold a
        // part; for example, 20 rooms give 1 to 18. The while loop keeps redrawing until the index
        // is new, and it needs the range to hold at least maxPartsOnLevel values.
        int selectedIndex = Random.Range(1, blocksToSpawn.preservedValue - 1);

        for (int i = 0; i < maxPartsOnLevel; i++)
        {
            while (signalFeedPiecePoolUsers.selectedIndexes.Contains(selectedIndex))
            {
                selectedIndex = Random.Range(1, blocksToSpawn.preservedValue - 1);
            }
            signalFeedPiecePoolUsers.selectedIndexes.Add(selectedIndex);
        }

        player.SetActive(true);

        loadingScreen.SetActive(false);

        isGenerationFinished = true;

        txtDeathSeed.text = "Seed - " + finalSeed;
        txtPauseSeed.text = "Seed - " + finalSeed;
        txtVictorySeed.text = "Seed - " + finalSeed;

        // The enemy and piece feeds are fired only after the indexes and player are ready, so
        // their subscribers read complete data.
        StaticSignalBus<SignalFeedEnemyPoolUsers>.Fire(signalFeedEnemyPoolUsers);

        StaticSignalBus<SignalFeedPiecePoolUsers>.Fire(signalFeedPiecePoolUsers);
    }

    public void LoadScene(string sceneName)
    {
        sceneController.FadeAndLoadScene(sceneName);
    }

    public void UseRandomSeed()
    {
        // Reseeding from the tick count makes RandomizeSeed give a different seed on each press.
        // GenerateLevel then reseeds with the resulting finalSeed.
        Random.InitState(Environment.TickCount);
        RandomizeSeed();
        preRunMenu.SetActive(false);
        GenerateLevel();
    }

    public void UseSelectedSeed()
    {
        // Builds the seed around the base seed chosen with the slider and buttons, and parses it.
        builtSeed = SeedGenerator.RandomizeSeedWithoutFinal();
        SeedGenerator.GetValuesFromBuiltSeed(builtSeed, out finalSeed, out minPartToBoss, out maxPartsOnLevel, out roomsOnLevel);
        preRunMenu.SetActive(false);
        GenerateLevel();
    }

    public void SetBaseSeedValue(float value)
    {
        // The base value is also written to SeedGenerator, so the seed-building calls there can
        // read it.
        SeedGenerator.lastGenerated_finalSeed = (int)value;
        finalSeed = (int)value;
        txtBaseSeedTitle.text = "Seed - " + value;
    }

    public void ModifySeed(int modifier)
    {
        finalSeed += modifier;
        // The seed is clamped to 0 through 99999. For example, 99995 plus 10 becomes 99999, and 3
        // minus 10 becomes 0.
        if (finalSeed > 99999)
        {
            finalSeed = 99999;
        }
        if (finalSeed < 0)
        {
            finalSeed = 0;
        }
        SeedGenerator.lastGenerated_finalSeed = finalSeed;
        txtBaseSeedTitle.text = "Seed - " + finalSeed;
    }
}
