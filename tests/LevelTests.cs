/*
 * Drives level generation through scripted game sessions and checks the result by finding the live
 * components afterwards. The seed tests cover the menu's clamping, the built-seed text that
 * SeedGenerator writes and parses (final seed, A, minimum parts, B, parts, R, rooms), and that one
 * base seed rebuilds one layout. The layout tests check room counts and types, paired doors, spawn
 * limits and recovery from a stalled build. The rest covers pausing with escape, the pause spinner
 * and the camera. Results are read from the screen text that Session.Do returns, or from fields of
 * the objects found.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// Looked up anew on every use, so after each Play.Level call it reaches the manager of the
    /// newest build, not one found earlier.
    /// </summary>
    private static LevelGenerationManager Level => Play.Find<LevelGenerationManager>();
    private static RoomController[] Rooms => Play.FindAll<RoomController>();
    /// <summary>
    /// Rooms are sorted by name before joining, so two builds compare equal whatever order the find
    /// returns them in. Each entry is the name, the position in Vector3's text form and the block
    /// type, and entries are joined with semicolons.
    /// </summary>
    private static string Layout() => string.Join(";", Rooms.OrderBy(r => r.name).Select(r => r.name + r.transform.position + r.blockType));

    [Fact]
    public void SeedMenuKeepsTheBaseSeedInRange()
    {
        Session session = Play.Game();
        // Stepping 10 down from 0 keeps 0, so the base seed clamps at its lower end instead of
        // wrapping.
        Assert.Contains("\"Seed - 0\"", session.Do("click -10"));
        session.Do("slide seed 99995");
        // 99995 plus 10 would be 100005, which is shown as 99999, the upper end.
        Assert.Contains("\"Seed - 99999\"", session.Do("click +10"));
        // The clamped value is the start of the next step: 99999 - 1000 = 98999.
        Assert.Contains("\"Seed - 98999\"", session.Do("click -1000"));

        session.Do("click random seed");
        Play.Generate(session);
        // A random build has one to five digits of final seed, a minimum of exactly 5 parts, 6 to
        // 10 parts and any room count.
        Assert.Matches(@"^\d{1,5}A5B([6-9]|10)R\d+$", Level.builtSeed);
        Assert.Contains("level: seed " + Level.builtSeed, session.Screen());
    }

    [Fact]
    public void SameBaseSeedBuildsTheSameLevel()
    {
        Play.Level(777);
        string first = Layout();
        // The typed base seed becomes the final seed, with 5 as the minimum. The equal layouts
        // below then show that parts, rooms and placement are drawn the same way on every build
        // from that seed.
        Assert.StartsWith("777A5B", Level.builtSeed);
        Play.Level(777);
        Assert.Equal(first, Layout());
        Play.Level(778);
        // A base seed one higher must change at least one room's name, position or type.
        Assert.NotEqual(first, Layout());
    }

    [Fact]
    public void GenerationPlacesLinkedRoomsAndStartsTheRun()
    {
        Session session = Play.Level(4321);
        // Part and room counts are read back from the built seed text, so the checks below hold
        // for whatever this seed drew.
        SeedGenerator.GetValuesFromBuiltSeed(Level.builtSeed, out _, out _, out int parts, out int rooms);
        Assert.Equal(rooms, Rooms.Length);
        // As many distinct positions as rooms means no two rooms share a spot.
        Assert.Equal(rooms, Rooms.Select(r => r.transform.position).Distinct().Count());
        Assert.Equal(parts, Rooms.Count(r => r.blockType == BlockType.PieceRoom));
        // Block[0] is the finish room, and the highest index, rooms - 1, is the starting room that
        // Session.Room reports.
        Assert.Equal(BlockType.FinishRoom, Rooms.Single(r => r.name == "Block[0]").blockType);
        RoomController start = Rooms.Single(r => r.name == "Block[" + (rooms - 1) + "]");
        Assert.Equal(BlockType.StartingRoom, start.blockType);
        Assert.Same(start, Session.Room());

        foreach (DoorController door in Play.FindAll<DoorController>())
        {
            // Each visible door's partner points back to it, and the two rooms sit exactly
            // RoomSpacing apart (to three decimals), so doors join only neighbours.
            Assert.Same(door, door.tpDoor.tpDoor);
            Assert.Equal(Scenes.RoomSpacing, (door.tpDoor.parentRoomController.transform.position - door.parentRoomController.transform.position).magnitude, 3);
            bool toBoss = door.tpDoor.parentRoomController.blockType == BlockType.FinishRoom || door.parentRoomController.blockType == BlockType.FinishRoom;
            // The sprite in the private doorRenderer field is bossDoor when either side of the
            // pair is the finish room, and regularDoor otherwise.
            Assert.Equal(toBoss ? "bossDoor" : "regularDoor", Session.Field<SpriteRenderer>(door, "doorRenderer").sprite.name);
        }
        // Every room carries four doors. The doors found active plus the inactive ones must
        // therefore total rooms × 4; for example, 8 rooms with 20 active doors need 12 inactive
        // ones.
        Assert.Equal(rooms * 4 - Play.FindAll<DoorController>().Length, Rooms.Sum(r => r.GetComponent<BlockController>().doors.Count(d => !d.gameObject.activeSelf)));
        Assert.All(Rooms, r => Assert.Equal(4, r.enemyPools.Count));
        // Only the start room's first model renderer is opaque; every other room starts at alpha
        // 0.
        Assert.All(Rooms, r => Assert.Equal(r == start ? 1 : 0, r.modelRenderers[0].color.a));

        string screen = session.Screen();
        // Once the build is done the loading screen is gone, and the start room shows its piece
        // text and its active Tutorial child.
        Assert.DoesNotContain("[LoadingScreen]", screen);
        Assert.Contains("a piece lies here", screen);
        Assert.True(start.transform.Cast<Transform>().Single(t => t.name == "Tutorial").gameObject.activeSelf);
        // The death screen's seed text shows only the base seed, 4321, not the whole built text.
        Assert.Equal("Seed - 4321", Session.Field<Text>(Level, "txtDeathSeed").text);
        Assert.Equal(new Vector3(0, 0, -8), Play.Find<CameraController>().transform.position);
    }

    [Fact]
    public void GenerationEndsWhenRoomsBarelyOutnumberParts()
    {
        Session session = Play.Game();
        // The out arguments write straight into the manager's fields, forcing 10 parts with only
        // 11 rooms. That is one spare room fewer than the randomizer ever makes, since it keeps
        // parts at most rooms - 2.
        SeedGenerator.GetValuesFromBuiltSeed("0A5B10R11", out Level.finalSeed, out Level.minPartToBoss, out Level.maxPartsOnLevel, out Level.roomsOnLevel);
        // Running in a task with a 60 s wait turns a generation that never ends into a failed
        // assert instead of a hung test run.
        Assert.True(Task.Run(() => { Level.GenerateLevel(); Play.Generate(session); }).Wait(60000));
        Assert.Equal(10, Rooms.Count(r => r.blockType == BlockType.PieceRoom));
    }

    [Fact]
    public void StalledGenerationIsRestartedByReRandomizedDoors()
    {
        Session session = Play.Game();
        session.Do("click selected seed");
        while (Play.FindAll<BlockController>().Length == 0) session.Do("wait 0.1");
        Host.Frame();
        // Clearing the host's pending MonoBehaviour.Invoke calls stops the build from going on by
        // itself, so after 50 s only one room stands.
        Host.invokes.Clear();
        session.Do("wait 50");
        Assert.Single(Rooms);
        session.Do("wait 15");
        // By 65 s in total the full room count and a player exist, so something restarts the build
        // between 50 and 65 s after the stall.
        Assert.Equal(Level.roomsOnLevel, Rooms.Length);
        Assert.NotNull(Session.Player());
    }

    [Fact]
    public void SpawnPointsStopAtTheCountAndNeverStack()
    {
        Play.Level(4321);
        DoorController linked = Play.FindAll<DoorController>().First();
        // Picks a hidden door whose spawn point lies where no room stands, so spawning there can
        // succeed.
        DoorController hidden = Rooms.SelectMany(r => r.GetComponent<BlockController>().doors)
            .First(d => !d.gameObject.activeSelf && Rooms.All(r => !r.transform.position.Equals(d.blockSpawn.transform.position)));
        Assert.Equal(0, Level.blocksToSpawn.Value);
        // With the count at 0, a spawn point gives null.
        Assert.Null(hidden.blockSpawn.Spawn());

        Level.blocksToSpawn.Value = 2;
        // A linked door's spawn point gives null and spends none of the 2 blocks, which keeps
        // rooms from stacking.
        Assert.Null(linked.blockSpawn.Spawn());
        Assert.Equal(2, Level.blocksToSpawn.Value);
        // A free point spends one block and places a regular room at the point's own position,
        // under blocksContainer.
        GameObject placed = hidden.blockSpawn.Spawn();
        Assert.Equal(1, Level.blocksToSpawn.Value);
        Assert.Equal(BlockType.RegularRoom, placed.GetComponent<RoomController>().blockType);
        Assert.Equal(hidden.blockSpawn.transform.position, placed.transform.position);
        Assert.Same(Level.blocksContainer, placed.transform.parent);
    }

    [Fact]
    public void SeedTextsRoundTripAndKeepGenerationFinite()
    {
        // Seeds 0 to 199 each go through the randomizer, with the last final seed set first.
        for (int seed = 0; seed < 200; seed++)
        {
            SeedGenerator.lastGenerated_finalSeed = seed;
            string built = SeedGenerator.RandomizeSeedWithoutFinal();
            // Two calls in a row give the same text, so the result rests on
            // lastGenerated_finalSeed and on nothing that changes between calls.
            Assert.Equal(built, SeedGenerator.RandomizeSeedWithoutFinal());
            SeedGenerator.GetValuesFromBuiltSeed(built, out int finalSeed, out int minParts, out int parts, out int rooms);
            // Parsing and rejoining must rebuild the exact text; for example, 12A5B7R10 splits
            // into 12, 5, 7 and 10.
            Assert.Equal(built, finalSeed + "A" + minParts + "B" + parts + "R" + rooms);
            Assert.Equal(seed, finalSeed);
            // Parts exceed the minimum to the boss and leave at least two rooms that hold no part,
            // and rooms stay within the level maximum.
            Assert.InRange(parts, KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS + 1, rooms - 2);
            Assert.InRange(rooms, parts + 1, KeywordsDictionary.NUM_MAX_ROOMS_ON_LEVEL);
        }
    }

    [Fact]
    public void EscapePausesOnlyOnceTheLevelStands()
    {
        Session session = Play.Game();
        // Before any level exists, escape shows no pause menu.
        Assert.DoesNotContain("[PauseMenu]", session.Do("press <Keyboard>/escape"));
        session.Do("click selected seed");
        Play.Generate(session);
        // Once the level stands, escape freezes time and shows the pause menu with score and seed,
        // and a second press closes the menu and restores a time scale of 1.
        Assert.Contains("time frozen\n[PauseMenu] \"Score - 0\" \"Seed - 0\"", session.Do("press <Keyboard>/escape"));
        Assert.Equal(0, Time.timeScale);
        Assert.DoesNotContain("[PauseMenu]", session.Do("press <Keyboard>/escape"));
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void PauseMenuSpinnerTurnsWhileTimeIsFrozen()
    {
        Session session = Play.Level(1);
        session.Do("press <Keyboard>/escape");
        Transform spinner = Play.Find<TransformRotateAround>().transform;
        // The spinner's offset from its parent is compared before and after one second of frozen
        // time.
        Vector3 before = spinner.position - spinner.parent.position;
        session.Do("wait 1");
        Vector3 after = spinner.position - spinner.parent.position;
        // after.x = -before.y and after.y = before.x is a quarter turn in the x–y plane; for
        // example, (1, 0) becomes (0, 1). Time.deltaTime is 0 while timeScale is 0, so this turn
        // does not come from scaled time.
        Assert.Equal(-before.y, after.x, 3);
        Assert.Equal(before.x, after.y, 3);
    }

    [Fact]
    public void CameraLerpsToRoomsAndOtherwiseFollowsThePlayer()
    {
        Session session = Play.Level(4321);
        Transform camera = Play.Find<CameraController>().transform;
        // Escape pauses first, so the camera move below runs while timeScale is 0.
        session.Do("press <Keyboard>/escape");
        StaticSignalBus<SignalSwapCameraToCurrentRoom>.Fire(new SignalSwapCameraToCurrentRoom(new Vector3(20, 0, 0), new Vector2(6, 4)));
        session.Do("wait 0.5");
        // Half a second in, the camera is about halfway from x 0 to x 20, and by 1.1 s it rests on
        // the room with z at -8.
        Assert.InRange(camera.position.x, 9, 11);
        session.Do("wait 0.6");
        Assert.Equal(new Vector3(20, 0, -8), camera.position);

        // The player is placed 3 right and 2 up from the room's center, which is half of the 6 by
        // 4 passed in the signal. For 2 s after escape unpauses, the camera stays on the room.
        Session.Player().transform.position = new Vector3(23, 2, 0);
        session.Do("press <Keyboard>/escape");
        session.Do("wait 2");
        Assert.Equal(new Vector3(20, 0, -8), camera.position);
        Session.Player().transform.position = new Vector3(40, 0, 0);
        session.Do("wait 3");
        // With the player at x 40, the camera is near x 35 after 3 s, so it trails the player
        // instead of jumping to it.
        Assert.InRange(camera.position.x, 34.9f, 35.1f);
    }
}
