using UnityEngine;

/// <summary>
/// One kind of piece; SpriteIndex picks its look in the piece animator.
/// </summary>
public class Piece : ScriptableObject
{
    public int SpriteIndex;
}
