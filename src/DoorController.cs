using System.Collections;
using UnityEngine;

/// <summary>
/// Door that carries the player to its linked door tpDoor. It locks while its parent room's
/// challenge runs and shows boss sprites when either side is the finish room. A door still without
/// tpDoor after generation ends is disabled.
/// </summary>
public class DoorController : MonoBehaviour
{
    /// <summary>
    /// Puerta a la que esta conectada la puerta
    /// </summary>
    [Header("Door Behaviour")]
    public DoorController tpDoor;
    /// <summary>
    /// Spawner de bloques
    /// </summary>
    public BlockSpawnPointController blockSpawn;
    /// <summary>
    /// Direccion
    /// </summary>
    [SerializeField]
    private Direction dir;
    /// <summary>
    /// Offset de desplazamiento
    /// </summary>
    [SerializeField]
    private float offsetAmount = 0.1f;
    /// <summary>
    /// Duracion de transicion del jugador
    /// </summary>
    [SerializeField]
    private float playerLerpDuration = 0.5f;
    /// <summary>
    /// Posicion de transicion intermedia
    /// </summary>
    [SerializeField]
    private Transform playerLerpTo;
    /// <summary>
    /// Controlador del jugador
    /// </summary>
    private PlayerController playerController;
    /// <summary>
    /// Offset actual
    /// </summary>
    private Vector3 offset;
    /// <summary>
    /// Si el player se encuentra deslizandose
    /// </summary>
    private bool isLerping;

    [Header("Visual Settings")]
    /// <summary>
    /// Renderizador del trasfondo
    /// </summary>
    public SpriteRenderer hallwayRenderer;
    /// <summary>
    /// Renderizador de puerta
    /// </summary>
    [SerializeField]
    private SpriteRenderer doorRenderer;
    /// <summary>
    /// Renderizador de puerta interna
    /// </summary>
    [SerializeField]
    private SpriteRenderer innerDoorRenderer;
    /// <summary>
    /// Sprite de puerta regular
    /// </summary>
    [SerializeField]
    private Sprite regularDoor;
    /// <summary>
    /// Sprite de puerta de jefe
    /// </summary>
    [SerializeField]
    private Sprite bossDoor;
    /// <summary>
    /// Sprite de puerta interna abierta
    /// </summary>
    [SerializeField]
    private Sprite innerOpenDoor;
    /// <summary>
    /// Sprite de puerta interna cerrada
    /// </summary>
    [SerializeField]
    private Sprite innerClosedDoor;
    /// <summary>
    /// Sprite de puerta interna de jefe abierta
    /// </summary>
    [SerializeField]
    private Sprite innerBossOpenDoor;
    /// <summary>
    /// Sprite de puerta interna de jefe cerrada
    /// </summary>
    [SerializeField]
    private Sprite innerBossClosedDoor;

    [Header("Room Coordination")]
    /// <summary>
    /// RoomController de parentRoomController
    /// </summary>
    public RoomController parentRoomController;
    /// <summary>
    /// Collider de puerta
    /// </summary>
    [SerializeField]
    private Collider2D doorCollider;
    /// <summary>
    /// Mirrors the last value sent by the parent room's OnDoorsState. While true, touching the door
    /// does nothing.
    /// </summary>
    [SerializeField]
    private bool isLocked;

    private void Awake()
    {
        // Si no se referencio el padre, busca uno
        if (!parentRoomController)
        {
            // A door with no parent RoomController goes on with a null reference. Code here that
            // reads it, such as OnGenerationEnded and DoorStateChanger, will then throw.
            parentRoomController = GetComponentInParent<RoomController>();
        }

        // Si sigue sin encontrar el padre, entrega un mensaje de error
        if (!parentRoomController)
        {
            // This reads transform.parent.parent, so the door must be at least two levels deep in
            // the hierarchy or the warning itself throws.
            Debug.LogWarningFormat("{0}: No RoomController could be found. If room is not StartingRoom this may cause errors.", transform.parent.parent.name);
            return;
        }
    }

    private void OnEnable()
    {
        // The bus is static, so this subscription must be undone in OnDisable. Otherwise a
        // destroyed door would still receive the signal.
        StaticSignalBus<SignalGenerationEnded>.Subscribe(OnGenerationEnded);

        // Define el offset segun la direccion
        switch (dir)
        {
            // The offset points along the door's own direction, and it is added to the linked
            // door's position. With offsetAmount 0.1 and dir Up, the player lands 0.1 units above
            // tpDoor.
            case Direction.Up:
                offset = Vector3.up * offsetAmount;
                break;
            case Direction.Down:
                offset = Vector3.down * offsetAmount;
                break;
            case Direction.Right:
                offset = Vector3.right * offsetAmount;
                break;
            case Direction.Left:
                offset = Vector3.left * offsetAmount;
                break;
            // Forward, Back and any other value fall back to Up.
            default:
                offset = Vector3.up * offsetAmount;
                break;
        }

        // Asocia el metodo a la puerta
        if (parentRoomController)
        {
            // If Awake found no parent, the door never hears lock changes and stays in its
            // serialized lock state.
            parentRoomController.OnDoorsState += DoorLocker;
        }
    }

    private void OnDisable()
    {
        StaticSignalBus<SignalGenerationEnded>.Unsubscribe(OnGenerationEnded);

        // Si tiene referencia, desasocia el evento de la puerta de la habitacion
        if (parentRoomController)
        {
            parentRoomController.OnDoorsState -= DoorLocker;
        }
    }

    /// <summary>
    /// Trigger activado al ingresar un objeto
    /// </summary>
    /// <param name="collision"></param>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Si el objeto que toco el trigger es el jugaador
        if (collision.CompareTag("Player"))
        {
            // Si tiene door a la cual tp
            if (tpDoor && !isLocked)
            {
                /// Si no se ha referenciado al playerController, lo busca
                if (!playerController)
                {
                    // Cached from the first player that touches the door. Later touches reuse it.
                    playerController = collision.GetComponent<PlayerController>();
                }
                
                // La posicion final del jugador sera la posicion de la puerta extrema conectada + offset
                Vector3 playerFinalPosition = tpDoor.transform.position + offset;

                // Si la siguiente puerta conecta con una sala de jefe
                if (tpDoor.parentRoomController.blockType == BlockType.FinishRoom)
                {
                    // Si no tenia suficientes pieces
                    if (playerController.GetPiecesAmount() < KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS)
                    {
                        // The player is kept out of the boss room below the required piece count;
                        // only the warning panel is shown.
                        Debug.Log("La puerta hacia el jefe jejejejeje");
                        StaticSignalBus<SignalActivateBossDoorPanel>.Fire(new SignalActivateBossDoorPanel(true));
                        return;
                    }
                    else
                    {
                        // Sino, activa el boss
                        playerFinalPosition = tpDoor.parentRoomController.preBossPlayerPos.position + offset;
                    }
                }

                // Si ya se esta operando el lerp
                if (isLerping)
                {
                    // Para que se detenga
                    StopAllCoroutines();
                }

                // Comienza a hacer el traslado del player
                StartCoroutine(LerpPlayerPosition(playerFinalPosition, playerLerpTo.position));
            }
        }
    }

    /// <summary>
    /// Para salida del trigger
    /// </summary>
    /// <param name="collision"></param>
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            // Si se esta hablando de la puerta principal
            // Y la siguiente conecta con una sala de jefe
            if (tpDoor && !isLocked && tpDoor.parentRoomController.blockType == BlockType.FinishRoom)
            {
                // Deshabilita el aviso de jefe
                StaticSignalBus<SignalActivateBossDoorPanel>.Fire(new SignalActivateBossDoorPanel(false));
            }
        }
    }

    /// <summary>
    /// Invoca el spawn de bloque con un delay
    /// </summary>
    /// <param name="delay"></param>
    public void SpawnRoom(int delay)
    {
        // The delay is a count of spawner wait steps, not seconds. For example, delay 3 with
        // initalSpawnWaitTime 0.2 calls Spawn after 0.6 s. Invoke finds Spawn by name, so renaming
        // that method breaks this call without a compile error.
        Invoke("Spawn", delay * blockSpawn.initalSpawnWaitTime);
    }
    
    /// <summary>
    /// Activado al finalizar la generacion procedural
    /// </summary>
    /// <param name="sig"></param>
    private void OnGenerationEnded(SignalGenerationEnded sig)
    {
        // The sprite is reset first, so only doors touching the finish room keep the boss look.
        doorRenderer.sprite = regularDoor;

        // Si es la puerta hacia una sala de jefe
        // Le cambia el sprite
        if (parentRoomController.blockType == BlockType.FinishRoom || tpDoor && tpDoor.parentRoomController.blockType == BlockType.FinishRoom)
        {
            hallwayRenderer.color = Color.red;
            doorRenderer.sprite = bossDoor;
        }
        
        // Si la puerta no tiene puerta secundaria
        if (tpDoor == null)
        {
            // La desactiva
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Cambia los sprites de la puerta segun si esta bloqueda o no
    /// </summary>
    /// <param name="isLocked"></param>
    private void DoorLocker(bool isLocked)
    {
        this.isLocked = isLocked;

        // Activa o desactiva el collider
        doorCollider.enabled = !isLocked;
        // Textura segun el estado
        DoorStateChanger(!isLocked);
    }
  
    /// <summary>
    /// Refresca los sprites entre puertas cerradas y abiertas
    /// </summary>
    /// <param name="isOpen"></param>
    private void DoorStateChanger(bool isOpen)
    {
        // Si la puerta conecta a una sala de jefe
        bool isBossDoor = tpDoor && tpDoor.parentRoomController.blockType == BlockType.FinishRoom || parentRoomController.blockType == BlockType.FinishRoom;

        // Le cambia el sprite segun si es una puerta abierta, cerrada
        // y asimismo le agrega si es puerta de jefe o no
        innerDoorRenderer.sprite = isOpen ? isBossDoor ? innerBossOpenDoor : innerOpenDoor : isBossDoor ? innerBossClosedDoor : innerClosedDoor;
    }

    /// <summary>
    /// Crea un nuevo bloque
    /// </summary>
    private void Spawn()
    {
        // Si no se ha asignado el spawner de bloques, retorna
        if (!blockSpawn)
        {
            return;
        }
        
        // Pide un bloque al spawner
        GameObject blockInstance = blockSpawn.Spawn();
        BlockController blockController;
        
        // Si no es posible conseguir el blockController, retorna
        if (!blockInstance || !blockInstance.TryGetComponent(out blockController))
        {
            return;
        }

        // The new block's door on the opposite side gets picked: Up maps to index 2 and Down to 0,
        // Right to 3 and Left to 1. This assumes every block orders its doors array the same way.
        int doorIndex = 0;
        
        switch (dir)
        {
            case Direction.Up:
                doorIndex = 2;
                break;
            case Direction.Down:
                doorIndex = 0;
                break;
            case Direction.Right:
                doorIndex = 3;
                break;
            case Direction.Left:
                doorIndex = 1;
                break;
            default:
                doorIndex = 2;
                break;

        }

        // Activa su puerta
        gameObject.SetActive(true);
        // The two doors are linked both ways, so each one carries the player back through the
        // other.
        blockController.doors[doorIndex].gameObject.SetActive(true);
        // Le asigna esta puerta como su puerta de referencia
        blockController.doors[doorIndex].tpDoor = this;
        blockController.fromDirection = dir;
        tpDoor = blockController.doors[doorIndex];
    }

    /// <summary>
    /// Desplaza el player de un lado a otro
    /// </summary>
    /// <param name="finalPos"></param>
    /// <param name="intermediatePos"></param>
    /// <returns></returns>
    private IEnumerator LerpPlayerPosition(Vector3 finalPos, Vector3 intermediatePos)
    {
        // Inicia la transicion y desactiva al player
        isLerping = true;
        // Player input stays off for the whole slide. If the coroutine is stopped midway, for
        // example by StopAllCoroutines in OnTriggerEnter2D or by the door being disabled,
        // playerController stays disabled.
        playerController.enabled = false;

        // Variable de tiempo de lerp
        float timeCounter = playerLerpDuration;

        // Captura la posicion inicial del jugador
        Vector3 initialPos = playerController.transform.position;

        // Time.unscaledDeltaTime drives the slide, so it still finishes when timeScale is 0. With
        // duration 0.5, a frame at 0.2 s has moved the player 40% of the way to intermediatePos.
        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

        // Mientras le quede tiempo al conteo
        while(timeCounter > 0)
        {
            // Define la posicion del player segun la funcion Lerp
            playerController.transform.position = Vector3.Lerp(initialPos, intermediatePos, 1 - (timeCounter / playerLerpDuration));

            // Reduce el tiempo del contador
            timeCounter -= Time.unscaledDeltaTime;

            // Espera al fin del frame
            yield return wfeof;
        }

        // Una vez termina el contador, le asigna la posicion del player
        playerController.transform.position = finalPos;

        // Activa la habitacion 
        tpDoor.parentRoomController.StartRoomChallenge();

        // Aparece la habitacion a la que entro y desaparece la de la que salio
        tpDoor.parentRoomController.FadeRoom(true);
        parentRoomController.FadeRoom(false);

        // Hace un swap hacia la camara de la sala que siguce
        StaticSignalBus<SignalSwapCameraToCurrentRoom>.Fire(new SignalSwapCameraToCurrentRoom(finalPos, tpDoor.parentRoomController.modelRenderers[0].bounds.extents));

        // Reactiva el playerController
        playerController.enabled = true;
        // Termina lerpPlayer
        isLerping = false;
    }
}
