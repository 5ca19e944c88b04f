using UnityEngine;

/// <summary>
/// A generated block. Its doors are ordered Up, Right, Down, Left. Once placed, each free door asks
/// for a neighbour block after a random number of spawn wait steps; on SignalReRandomizeDoors the
/// doors still unlinked ask again.
/// </summary>
public class BlockController : MonoBehaviour
{
    public DoorController[] doors;
    /// <summary>
    /// Direction of the door this block was spawned from.
    /// </summary>
    public Direction fromDirection;

    private void OnEnable()
    {
        StaticSignalBus<SignalReRandomizeDoors>.Subscribe(ReRandomizeDoors);
    }

    private void OnDisable()
    {
        StaticSignalBus<SignalReRandomizeDoors>.Unsubscribe(ReRandomizeDoors);
    }

    private void Start()
    {
        SpawnFreeDoors();
    }

    private void ReRandomizeDoors(SignalReRandomizeDoors sig)
    {
        SpawnFreeDoors();
    }

    private void SpawnFreeDoors()
    {
        foreach (DoorController door in doors)
        {
            if (!door.tpDoor)
            {
                door.SpawnRoom(Random.Range(1, doors.Length + 1));
            }
        }
    }
}
