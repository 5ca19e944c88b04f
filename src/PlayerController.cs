using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player: holds the pieces it picks up and loses health to enemy bullets; with none left the
/// run is lost.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public int health = 5;
    /// <summary>
    /// Seconds after a hit, or after a room's enemies appear, in which bullets do no harm.
    /// </summary>
    [SerializeField] private float invulnerabilityTime = 1;
    private float invulnerabilityTimer;
    private List<PieceController> pieces = new List<PieceController>();

    private void OnEnable()
    {
        StaticSignalBus<SignalResetInvulnerabilityTimer>.Subscribe(ResetInvulnerabilityTimer);
    }

    private void OnDisable()
    {
        StaticSignalBus<SignalResetInvulnerabilityTimer>.Unsubscribe(ResetInvulnerabilityTimer);
    }

    private void Update()
    {
        invulnerabilityTimer += Time.deltaTime;
    }

    /// <summary>
    /// The piece follows the player from now on.
    /// </summary>
    public void AddPiece(PieceController piece)
    {
        piece.Owner = transform;
        pieces.Add(piece);
    }

    public int GetPiecesAmount()
    {
        return pieces.Count;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag(KeywordsDictionary.TG_ENEMYBULLET) && invulnerabilityTimer >= invulnerabilityTime && health > 0)
        {
            health--;
            invulnerabilityTimer = 0;

            if (health == 0)
            {
                StaticSignalBus<SignalLoseRun>.Fire();
            }
        }
    }

    private void ResetInvulnerabilityTimer(SignalResetInvulnerabilityTimer sig)
    {
        invulnerabilityTimer = 0;
    }
}
