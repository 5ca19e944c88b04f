/*
 * Plays seeded levels through Play's helpers and Session commands and checks the run's rules: door
 * travel, the piece count the boss door needs, rooms that lock until their enemies die, enemy
 * behaviour and pooling, following pieces, the boss fight, death and a whole run. Private fields
 * are read through Session.Field. The tests rely on seed 4321 always giving the same layout, such
 * as an Up door out of the starting room into a room that spawns two enemies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RunTests
{
    private static DoorController[] Doors(RoomController room) => room.GetComponent<BlockController>().doors;
    private static bool Locked(DoorController door) => Session.Field<bool>(door, "isLocked");
    private static RoomController BossRoom => Play.FindAll<RoomController>().Single(r => r.blockType == BlockType.FinishRoom);
    private static Transform Player => Session.Player().transform;

    /// <summary>Walks next to the boss room, leaving the pieces, and returns the door into it.</summary>
    private static string ToBossDoor(Session session)
    {
        // Path leaves out the player's room and ends at the boss room, so the entry before last is
        // its neighbour; with a one-room path the player already stands beside it and nothing is
        // walked.
        List<RoomController> path = Play.Path(BossRoom);
        if (path.Count > 1) Play.GoTo(session, path[path.Count - 2], false);
        return Play.DoorTo(BossRoom);
    }

    private static void GivePieces(int count)
    {
        while (Session.Player().GetPiecesAmount() < count) Session.Player().AddPiece(Play.Find<PiecePool>().GetObjectFromPool());
    }

    [Fact]
    public void DoorSlidesThePlayerIntoTheLinkedRoom()
    {
        Session session = Play.Level(4321);
        RoomController start = Session.Room();
        DoorController door = Doors(start)[0];
        // Widening the target room to 20 sets up the camera check below, whose follow limit spans
        // half that width, 10, on each side of the player.
        door.tpDoor.parentRoomController.modelRenderers[0].size = new Vector2(20, 10);
        session.Do("touch door Up");
        // The player is disabled while sliding through the door and enabled again within 0.6
        // seconds, landing 1.5 units above the linked door.
        Assert.False(Session.Player().enabled);
        session.Do("wait 0.6");
        Assert.True(Session.Player().enabled);
        Assert.Same(door.tpDoor.parentRoomController, Session.Room());
        Assert.Equal(0, (door.tpDoor.transform.position + Vector3.up * 1.5f - Player.position).magnitude, 3);
        Assert.Equal(new Vector2(Player.position.x - 10, Player.position.x + 10), Session.Field<Vector2>(Play.Find<CameraController>(), "xCameraFollowLimit"));
        session.Do("wait 1");
        // A second later the new room has faded fully in and the old one fully out, and the camera
        // sits on the player at depth -8.
        Assert.Equal(1, Session.Room().modelRenderers[0].color.a);
        Assert.Equal(0, start.modelRenderers[0].color.a);
        Assert.Equal(new Vector3(Player.position.x, Player.position.y, -8), Play.Find<CameraController>().transform.position);
    }

    [Fact]
    public void BossDoorOpensOnlyWithFivePieces()
    {
        Session session = Play.Level(4321);
        string door = ToBossDoor(session);
        RoomController before = Session.Room();
        // One piece short of NUM_MIN_PARTS_TO_BOSS, touching the boss door only shows its panel
        // and the player stays put; leaving the door hides the panel.
        GivePieces(KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS - 1);
        Assert.Contains("[BossDoorPanel]", session.Do("touch door " + door));
        session.Do("wait 1");
        Assert.Same(before, Session.Room());
        Assert.DoesNotContain("[BossDoorPanel]", session.Do("leave door " + door));

        // At exactly the minimum the touch passes without the panel, and the player ends 1.5 units
        // from the boss room's preBossPlayerPos.
        GivePieces(KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS);
        Assert.DoesNotContain("[BossDoorPanel]", session.Do("touch door " + door));
        session.Do("wait 0.6");
        Assert.Same(BossRoom, Session.Room());
        Assert.Equal(1.5f, (BossRoom.preBossPlayerPos.position - Player.position).magnitude, 3);
    }

    [Fact]
    public void RoomLocksUntilItsSpawnedEnemiesDie()
    {
        Session session = Play.Level(4321);
        session.Do("touch door Up");
        session.Do("wait 0.6");
        RoomController room = Session.Room();
        DoorController[] doors = Doors(room).Where(d => d.gameObject.activeSelf).ToArray();
        // On entry every active door is locked, with its collider off and the closed sprite
        // showing, before any enemy exists, so trying the Down door keeps the player inside.
        Assert.All(doors, d => Assert.True(Locked(d) && !Session.Field<Collider2D>(d, "doorCollider").enabled));
        Assert.All(doors, d => Assert.Equal("innerClosedDoor", Session.Field<SpriteRenderer>(d, "innerDoorRenderer").sprite.name));
        Assert.Empty(Play.FindAll<EnemyHealth>());
        session.Do("touch door Down");
        session.Do("wait 0.6");
        Assert.Same(room, Session.Room());

        EnemyHealth[] enemies = Play.FindAll<EnemyHealth>();
        Assert.Equal(2, enemies.Length);
        Assert.All(enemies, e => Assert.InRange((e.transform.position - room.transform.position).magnitude, 0, 8));
        Collider2D bullet = session.PlayerBullet();
        // Each enemy gets four bullet hits: the doors stay locked while the second enemy lives,
        // and all unlock with colliders back on after it has taken its four.
        for (int i = 0; i < 4; i++) enemies[0].SendMessage("OnCollisionEnter2D", new Collision2D(bullet));
        Assert.True(Locked(doors[0]));
        for (int i = 0; i < 4; i++) enemies[1].SendMessage("OnCollisionEnter2D", new Collision2D(bullet));
        Assert.All(doors, d => Assert.True(!Locked(d) && Session.Field<Collider2D>(d, "doorCollider").enabled));
        Assert.Equal(BlockType.PieceRoom, room.blockType);
        Assert.Contains("a piece lies here", session.Do("wait 0.1"));

        session.Do("touch door Up");
        session.Do("wait 0.6");
        // Calling the private OnEnemyDeath right after entering, while the room's enemies are not
        // yet dead, must leave its doors locked.
        typeof(RoomController).GetMethod("OnEnemyDeath", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Session.Room(), null);
        Assert.All(Doors(Session.Room()).Where(d => d.gameObject.activeSelf), d => Assert.True(Locked(d)));

        // The hit loop clears this room before walking back down twice to the starting room, which
        // is expected never to lock or spawn enemies.
        session.Do("wait 1");
        while (Play.Find<EnemyHealth>()) session.Do("hit");
        Play.Enter(session, "Down");
        Play.Enter(session, "Down");
        Assert.Equal(BlockType.StartingRoom, Session.Room().blockType);
        Assert.DoesNotContain("locked", session.Do("wait 2"));
        Assert.Empty(Play.FindAll<EnemyHealth>());
    }

    [Fact]
    public void EnemiesHuntShootAndGoBackToTheirPools()
    {
        Session session = Play.Level(4321);
        EnemyHealth Take(string pool, Vector3 offset)
        {
            EnemyHealth enemy = Play.FindAll<EnemyPool>().Single(p => p.name == pool).GetObjectFromPool();
            enemy.transform.position = Player.position + offset;
            return enemy;
        }
        EnemyHealth slime = Take("SlimeRabbitPool", new Vector3(4, 0, 0));
        EnemyHealth ghost = Take("GhostPool", new Vector3(-4, 3, 0));
        EnemyHealth sentry = Take("SentryPool", new Vector3(0, -3, 0));
        // The slime starts 4 units from the player and the ghost 5 (a 4 by 3 offset), so both have
        // closed in after 2.1 seconds; the sentry below the player fires straight up.
        session.Do("wait 2.1");
        Assert.InRange((slime.transform.position - Player.position).magnitude, 0, 3.7f);
        Assert.InRange((ghost.transform.position - Player.position).magnitude, 0, 3);
        BulletController[] bullets = Play.FindAll<BulletController>();
        Assert.Contains(bullets, b => b.direction.x == 0 && b.direction.y == 1 && b.transform.position.y > sentry.transform.position.y);
        Assert.Contains(bullets, b => b.direction.x > 0 && b.direction.y < 0);

        DataManager data = Play.Find<DataManager>();
        int heard = 0, score = data.points;
        slime.OnDeath += () => heard++;
        Collider2D bullet = session.PlayerBullet();
        // Three player-bullet hits kill the slime: OnDeath fires once, ten points are added and
        // the slime goes inactive.
        for (int i = 0; i < 3; i++) slime.SendMessage("OnCollisionEnter2D", new Collision2D(bullet));
        Assert.Equal(1, heard);
        Assert.Equal(score + 10, data.points);
        Assert.False(slime.gameObject.activeSelf);

        EnemyPool pool = Play.FindAll<EnemyPool>().Single(p => p.name == "SlimeRabbitPool");
        // The first request hands out the pool's other idle copy, so the second returns the killed
        // slime, back at full health.
        pool.GetObjectFromPool();
        Assert.Same(slime, pool.GetObjectFromPool());
        Assert.Equal(slime.totalHealth, slime.currentHealth);
        for (int i = 0; i < 3; i++) slime.SendMessage("OnCollisionEnter2D", new Collision2D(bullet));
        // The handler added before the slime went back to the pool is not called again for the
        // reused copy.
        Assert.Equal(1, heard);
    }

    [Fact]
    public void TouchedPieceFollowsThePlayer()
    {
        Session session = Play.Level(4321);
        // Single means the level starts with exactly one piece; once touched it has the player as
        // owner and follows them to about 1.5 units after a 10-unit jump.
        PieceController piece = Play.FindAll<PieceController>().Single();
        Assert.Contains("pieces 1", session.Do("touch piece"));
        Assert.Same(Player, piece.Owner);
        Player.position = new Vector3(10, 0, 0);
        session.Do("wait 3");
        Assert.Equal(1.5f, (piece.transform.position - Player.position).magnitude, 1);
    }

    [Fact]
    public void BossAttacksUntilItsDeathWinsTheRun()
    {
        Session session = Play.Level(4321);
        string door = ToBossDoor(session);
        GivePieces(KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS);
        session.Do("touch door " + door);
        session.Do("wait 1.2");
        FinalBoss boss = Play.Find<FinalBoss>();
        Assert.Equal(BossRoom.bossSpawnPoint.position, boss.transform.position);
        Assert.Equal("bossStart", boss.GetComponent<AudioSource>().played.Single().name);

        PawController[] paws = Play.FindAll<PawController>();
        float farthest = 0;
        // Twelve seconds of half-second samples keep the largest paw distance from its initial
        // position; above 1 shows the paws attacked, and a straight-down bullet shows the boss
        // firing.
        for (int i = 0; i < 24; i++)
        {
            session.Do("wait 0.5");
            farthest = System.Math.Max(farthest, paws.Max(p => (p.transform.position - Session.Field<Transform>(p, "initialPosition").position).magnitude));
        }
        Assert.True(farthest > 1);
        Assert.Contains(Play.FindAll<BulletController>(), b => b.direction.x == 0 && b.direction.y == -1);

        session.Do("hit 3");
        // Three hits leave the bar at 0.7, a tenth per hit, so seven more empty it, freeze time
        // and show victory with score and seed.
        Assert.Equal(0.7f, Session.Field<Image>(boss.GetComponent<EnemyHealth>(), "healthBar").fillAmount, 3);
        string screen = session.Do("hit 7");
        Assert.Contains("time frozen\n[VictoryMenu] \"Score - " + Play.Find<DataManager>().points + "\" \"Seed - 4321\"", screen);
        Assert.All(paws, p => Assert.Equal("Death", p.GetComponent<Animator>().triggers.Last()));
        Assert.False(Session.Field<bool>(boss, "stillAlive"));

        session.Do("click main menu");
        Assert.StartsWith("scene: MainMenu", session.Do("wait 3"));
    }

    [Fact]
    public void EnemyBulletsTakeHealthUntilTheRunIsLost()
    {
        Session session = Play.Level(4321);
        BulletPool pool = Play.Find<BulletPool>();
        // The first shot leaves health at 4 and an immediate second shot leaves it there too; the
        // four later shots, 1.1 seconds apart, take it through 3, 2 and 1 to 0 and lose the run.
        session.Do("wait 1");
        pool.GetObjectFromPool();
        Assert.Contains("player health 4", session.Do("shot"));
        pool.GetObjectFromPool();
        Assert.Contains("player health 4", session.Do("shot"));
        string screen = "";
        for (int i = 0; i < 4; i++)
        {
            session.Do("wait 1.1");
            pool.GetObjectFromPool();
            screen = session.Do("shot");
        }
        Assert.Contains("time frozen\n[DeathMenu] \"Score - 0\" \"Seed - 4321\"", screen);
        session.Do("press <Keyboard>/escape");
        session.Do("release <Keyboard>/escape");
        Assert.Contains("time frozen\n[DeathMenu]", session.Do("press <Keyboard>/escape"));
        session.Do("click play again");
        screen = session.Do("wait 3");
        Assert.StartsWith("scene: Game", screen);
        Assert.Contains("[PreRunMenu]", screen);
    }

    [Fact]
    public void AWholeRunEndsInVictory()
    {
        Session session = Play.Level(1234);
        session.Do("touch piece");
        // ToList fixes the room list before walking, and rooms are visited only until the piece
        // count, including the starting piece, reaches the boss minimum.
        foreach (RoomController room in Play.FindAll<RoomController>().Where(r => r.blockType == BlockType.PieceRoom).ToList())
        {
            if (Session.Player().GetPiecesAmount() >= KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS) break;
            Play.GoTo(session, room);
        }
        // Entering the boss room runs Enter's hit loop of up to 20 hits, enough for the boss's
        // ten-hit health, so the last screen shows the victory menu.
        string screen = Play.GoTo(session, BossRoom);
        Assert.Contains("[VictoryMenu] \"Score - ", screen);
        Assert.Contains("\"Seed - 1234\"", screen);
    }
}
