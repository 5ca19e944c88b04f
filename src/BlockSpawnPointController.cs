using UnityEngine;

/// <summary>
/// A point where a block (room) may be placed. Each Spawn places one block while blocksToSpawn
/// counts down; the first block is the start room, the one placed when the count reaches 0 is the
/// boss room, and with it generation ends.
/// </summary>
public class BlockSpawnPointController : MonoBehaviour
{
    /// <summary>
    /// Seconds of one spawn wait step; doors wait a whole number of steps before spawning.
    /// </summary>
    public float initalSpawnWaitTime = 0.1f;
    [SerializeField] private GameObject[] blockPrefabs;
    [SerializeField] private SharedReactiveInt blocksToSpawn;

    /// <summary>
    /// Places a block here under the level's blocks container, or returns null when no block is
    /// left to spawn or one already stands here.
    /// </summary>
    public GameObject Spawn()
    {
        Transform container = BlocksContainer();

        if (blocksToSpawn.Value <= 0 || IsTaken(container))
        {
            return null;
        }

        GameObject block = Instantiate(blockPrefabs[Random.Range(0, blockPrefabs.Length)], transform.position, Quaternion.identity, container);
        blocksToSpawn.Value--;
        block.name = "Block[" + blocksToSpawn.Value + "]";

        RoomController room = block.GetComponent<RoomController>();
        room.PrepareRoom(blocksToSpawn.Value, blocksToSpawn.preservedValue, room.modelRenderers[0].size);

        if (blocksToSpawn.Value == 0)
        {
            // Ended on the next frame, once the door that asked for this block has linked to it.
            Invoke(nameof(EndGeneration), 0);
        }

        return block;
    }

    private void EndGeneration()
    {
        StaticSignalBus<SignalGenerationEnded>.Fire();
    }

    /// <summary>
    /// The parent of the block this point belongs to, or of the origin point itself.
    /// </summary>
    private Transform BlocksContainer()
    {
        BlockController block = GetComponentInParent<BlockController>();
        return block ? block.transform.parent : transform.parent;
    }

    private bool IsTaken(Transform container)
    {
        foreach (Transform child in container)
        {
            if (child.CompareTag(KeywordsDictionary.TG_ROOM) && (child.position - transform.position).magnitude < 0.5f)
            {
                return true;
            }
        }
        return false;
    }
}
