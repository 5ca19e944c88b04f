using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests
{
    [Fact]
    public void AWholeRunEndsInVictory()
    {
        Session session = Play.Level(1234);
        session.Do("touch piece");
        foreach (RoomController room in Play.FindAll<RoomController>().Where(r => r.blockType == BlockType.PieceRoom).ToList())
        {
            if (Session.Player().GetPiecesAmount() >= 5) break;
            Play.GoTo(session, room);
        }
        RoomController boss = Play.FindAll<RoomController>().Single(r => r.blockType == BlockType.FinishRoom);
        string screen = Play.GoTo(session, boss);
        Assert.Contains("[VictoryMenu] \"Score - ", screen);
        Assert.Contains("\"Seed - 1234\"", screen);
        Assert.Contains("time frozen", screen);
    }
}
