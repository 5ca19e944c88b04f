/*
 * Shared game vocabulary: enums for room layouts, room roles, rewards and directions, the pooling
 * contract, tag and limit constants, and the payload structs that rooms receive through
 * StaticSignalBus to get their enemy and piece pools.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public enum BlockSubType
{
    Room_1Entrance,
    Room_2Entrance_Cornered,
    Room_2Entrance_Splitted,
    Room_3Entrance,
    Room_4Entrance,
    Hallway_2Entrance_Cornered,
    Hallway_2Entrance_Splitted,
    Hallway_3Entrance,
    Hallway_4Entrance,
    SecretRoom
}
/// <summary>
/// RoomController.PrepareRoom sets FinishRoom for room number 0 and StartingRoom for the last
/// index, while PieceRoom is set only by the piece-pool signal.
/// </summary>
public enum BlockType
{
    StartingRoom,
    FinishRoom,
    RegularRoom,
    PieceRoom,
}
public interface IPoolObject<T> where T : Component
{
    public ObjectPool<T> PoolRef { get; set; }
    public void OnObjectPooled();
    public void OnObjectDePooled();
}
public enum RewardType
{
    Key,
    Heal,
    Modifier,
    Equippable,
    UltLoad
}
public static class KeywordsDictionary
{
    public const string TG_ROOM = "Room";
    public const string TG_PLAYER = "Player";
    public const string TG_ENEMY = "Enemy";
    public const string TG_PLAYERBULLET = "PlayerBullet";
    public const string TG_ENEMYBULLET = "EnemyBullet";
    public const string TG_TEDDY = "Teddy";

    /// <summary>
    /// DoorController keeps the player out of a FinishRoom while they hold fewer pieces than this.
    /// </summary>
    public const int NUM_MIN_PARTS_TO_BOSS = 5;
    public const int NUM_MAX_ROOMS_ON_LEVEL = 30;
}
[Serializable]
public struct SignalFeedEnemyPoolUsers
{
    public EnemyPool slimeRabbitPool;
    public EnemyPool slimeTomatoePool;
    public EnemyPool ghostPool;
    public EnemyPool sentryPool;
}
[Serializable]
public struct SignalFeedPiecePoolUsers
{
    public PiecePool pool;
    /// <summary>
    /// Room numbers that RoomController turns into a PieceRoom when this list contains them.
    /// </summary>
    public List<int> selectedIndexes; 
}
public enum Direction
{
    Up,
    Down,
    Right,
    Left,
    Forward,
    Back,
}
