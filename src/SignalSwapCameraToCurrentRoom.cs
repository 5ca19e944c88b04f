/*
 * Signal payload with a room centre and half-extents that tells the camera to move to that room.
 */
using UnityEngine;

public struct SignalSwapCameraToCurrentRoom
{
    public Vector3 pos;
    public Vector2 roomBounds;

    public SignalSwapCameraToCurrentRoom(Vector3 pos, Vector2 roomBounds)
    {
        this.pos = pos;
        this.roomBounds = roomBounds;
    }
}
