/*
 * Moves the camera toward the player only when the player leaves a box around the camera, and
 * glides it to a room position when a SignalSwapCameraToCurrentRoom arrives. Each frame, Update
 * recomputes the box and, unless a room glide is running, calls FollowPlayer and eases toward
 * targetPos. SwapCamera starts the LerpPosition coroutine, and its isLerping flag pauses following
 * until the glide ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [Header("Camera Settings")]
    [SerializeField] private float zOffset = -8;
    [SerializeField] private float lerpDuration = 1;
    [SerializeField] private float speed = 2;
    [SerializeField] private Vector2 xCameraFollowLimit = default;
    [SerializeField] private Vector2 yCameraFollowLimit = default;
    [SerializeField] private Vector3 followPlayerSize = default;
    /// <summary>
    /// Upper corner of the follow box, equal to the camera position plus followPlayerSize. The box
    /// reaches followPlayerSize out on each side, which matches the gizmo drawn at twice that size.
    /// </summary>
    [SerializeField] private Vector3 currentFollowPlayer = default;

    private Vector3 targetPos;
    private bool isLerping = false;
    private Vector3 newPos;

    public PlayerController player;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(transform.position, followPlayerSize * 2f);
    }

    private void OnEnable()
    {
        StaticSignalBus<SignalSwapCameraToCurrentRoom>.Subscribe(SwapCamera);
        targetPos = new Vector3(0, 0, zOffset);
    }

    private void OnDisable()
    {
        StaticSignalBus<SignalSwapCameraToCurrentRoom>.Unsubscribe(SwapCamera);
    }

    private void Update()
    {
        // atualiza qual é a area de deslocamento da cam no player.
        currentFollowPlayer = transform.position + followPlayerSize;

        if (!isLerping)
        {
            FollowPlayer();
            // Each frame covers a deltaTime*speed share of the remaining gap, so the camera slows
            // down as it nears targetPos.
            transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * speed);
        }
    }

    public void SwapCamera(SignalSwapCameraToCurrentRoom sig)
    {
        sig.pos.z = zOffset;

        // Each limit is stored as the room centre plus or minus roomBounds. For example, centre x
        // 20 with bounds x 8 gives (12, 28).
        xCameraFollowLimit = new Vector2(sig.pos.x - sig.roomBounds.x, sig.pos.x + sig.roomBounds.x);
        yCameraFollowLimit = new Vector2(sig.pos.y - sig.roomBounds.y, sig.pos.y + sig.roomBounds.y);

        // se estiver 'em movimento' faz ele parar imediatamente,retorna o lerp anterior, e atualiza o lerp atual.
        if (isLerping)
        {
            // If a glide is still running, it is cut short by snapping to its destination, so the
            // new glide starts from a finished room position.
            StopAllCoroutines();
            transform.position = newPos;
        }
        newPos = sig.pos;

        StartCoroutine(LerpPosition(sig.pos));
    }

    IEnumerator LerpPosition(Vector3 finalPos)
    {
        isLerping = true;

        float timeCounter = lerpDuration;
        Vector3 initialPos = transform.position;

        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

        while (timeCounter > 0)
        {
            // This uses unscaled time, so the glide still moves while Time.timeScale is 0. t rises
            // from 0 toward 1, and the line after the loop snaps to finalPos; a zero lerpDuration
            // snaps at once.
            transform.position = Vector3.Lerp(initialPos, finalPos, 1 - (timeCounter / lerpDuration));
            timeCounter -= Time.unscaledDeltaTime;
            yield return wfeof;
        }

        transform.position = finalPos;

        isLerping = false;
    }

    // faz a camera seguir o jogador quando ele sai da area de deslocamento.
    private void FollowPlayer()
    {
        float modifierX = transform.position.x;
        float modifierY = transform.position.y;

        // Example: size x 3 and camera x 10 give a corner at 13 and a lower edge at 7. A player at
        // x 14 or x 6 moves the target x to the player, and any x in between keeps it.
        if(player.transform.position.x > currentFollowPlayer.x || player.transform.position.x < currentFollowPlayer.x - (followPlayerSize.x * 2f))
        {
            modifierX = player.transform.position.x;
        }

        if(player.transform.position.y > currentFollowPlayer.y || player.transform.position.y < currentFollowPlayer.y - (followPlayerSize.y * 2f))
        {
            modifierY = player.transform.position.y;
        }

        targetPos = new Vector3(modifierX, modifierY, zOffset);
    }
}
