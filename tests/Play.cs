using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Starts the game as the start does and plays it with the start's actions.</summary>
public static class Play
{
    public static readonly string Saves = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests");

    /// <summary>The start, with a fresh save folder unless told to keep it.</summary>
    public static Session Start(string firstScene = "PersistentScene", bool keepSaves = false)
    {
        if (!keepSaves && Directory.Exists(Saves)) Directory.Delete(Saves, true);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Saves);
        return new Session(firstScene);
    }

    /// <summary>A started game showing the main menu.</summary>
    public static Session Boot(string firstScene = "PersistentScene")
    {
        Session session = Start(firstScene);
        session.Do("wait 2");
        return session;
    }

    /// <summary>The game scene with its pre-run menu.</summary>
    public static Session Game()
    {
        Session session = Boot();
        session.Do("click Play");
        session.Do("wait 3");
        return session;
    }

    /// <summary>Runs frames until the level stands and the player appears.</summary>
    public static void Generate(Session session)
    {
        for (int i = 0; i < 60 && !Session.Player(); i++) session.Do("wait 0.5");
    }

    /// <summary>A level generated from the given base seed, the run started in its first room.</summary>
    public static Session Level(int seed)
    {
        Session session = Game();
        session.Do("slide seed " + seed);
        session.Do("click selected seed");
        Generate(session);
        return session;
    }

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    public static T[] FindAll<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    /// <summary>Goes through a door and clears the room behind it: its enemies are shot and its piece taken.</summary>
    public static string Enter(Session session, string door, bool takePiece = true)
    {
        session.Do("touch door " + door);
        string screen = session.Do("wait 1.2");
        for (int i = 0; i < 20 && Find<EnemyHealth>(); i++) screen = session.Do("hit");
        if (takePiece && screen.Contains("a piece lies here")) screen = session.Do("touch piece");
        return screen;
    }

    /// <summary>The door of the player's room that leads to the given room.</summary>
    public static string DoorTo(RoomController target)
    {
        DoorController[] doors = Session.Room().GetComponent<BlockController>().doors;
        return Session.DoorNames[Array.FindIndex(doors, d => d.gameObject.activeSelf && d.tpDoor && d.tpDoor.parentRoomController == target)];
    }

    /// <summary>The rooms from the player's room to the target, along linked doors.</summary>
    public static List<RoomController> Path(RoomController target)
    {
        Dictionary<RoomController, RoomController> from = new Dictionary<RoomController, RoomController> { [Session.Room()] = null };
        Queue<RoomController> open = new Queue<RoomController>(from.Keys);
        while (open.Count > 0)
        {
            RoomController room = open.Dequeue();
            foreach (DoorController door in room.GetComponent<BlockController>().doors)
            {
                if (!door.gameObject.activeSelf || !door.tpDoor || from.ContainsKey(door.tpDoor.parentRoomController)) continue;
                from[door.tpDoor.parentRoomController] = room;
                open.Enqueue(door.tpDoor.parentRoomController);
            }
        }
        List<RoomController> path = new List<RoomController>();
        for (RoomController room = target; from[room] != null; room = from[room]) path.Insert(0, room);
        return path;
    }

    /// <summary>Walks to the target room, clearing the rooms on the way.</summary>
    public static string GoTo(Session session, RoomController target, bool takePieces = true)
    {
        string screen = "";
        foreach (RoomController room in Path(target)) screen = Enter(session, DoorTo(room), takePieces);
        return screen;
    }
}
