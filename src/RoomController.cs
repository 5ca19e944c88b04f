using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;

/// <summary>
/// One generated room. It sets its type from its number, spawns enemy waves or the boss, locks its
/// doors through OnDoorsState while fighting, fades in and out, and may hold a piece reward.
/// </summary>
public class RoomController : MonoBehaviour
{
    /// <summary>
    /// Numero de la habitacion
    /// </summary>
    [SerializeField]
    private int roomNumber;
    /// <summary>
    /// Renderizador del modelo frontal
    /// </summary>
    public SpriteRenderer[] modelRenderers;
    /// <summary>
    /// Mapa del fondo de la sala
    /// </summary>
    [SerializeField]
    private Tilemap floorTilemap;
    /// <summary>
    /// Mapa de la decoracion de la sala
    /// </summary>
    [SerializeField]
    private Tilemap decorTilemap;

    /// <summary>
    /// Objeto asociado con el tutorial
    /// </summary>
    [SerializeField]
    private GameObject tutorial;
    public Transform preBossPlayerPos;
    /// <summary>
    /// Only one fade runs at a time; FadeRoom stops the previous one.
    /// </summary>
    private Coroutine lerpCor;

    /// <summary>
    /// Tipo de sala
    /// </summary>
    [Header("Room Display")]
    public BlockType blockType = BlockType.RegularRoom;

    /// <summary>
    /// Duracion del fadeIn y fadeOut
    /// </summary>
    [SerializeField]
    private float lerpDuration = 0.5f;
    /// <summary>
    /// Tiempo de actualizacion de deteccion de player
    /// </summary>
    [Header("Player Detection Settings")]
    [SerializeField]
    private float playerDetectionUpdateTime = 0.1f;
    /// <summary>
    /// Medidas del box de deteccion
    /// </summary>
    [SerializeField]
    private Vector3 playerDetectionCheckBoxSize = new Vector3(1, 1, 1);
    /// <summary>
    /// Seguridad para detener procesos de deteccion
    /// </summary>
    [SerializeField]
    private bool securityFlag = true;
    /// <summary>
    /// Resultados de deteccion del player
    /// </summary>
    private Collider2D[] detectionResults = new Collider2D[1];

    /// <summary>
    /// Recompensas disponibles
    /// </summary>
    [Header("Reward Settings")]
    [SerializeField]
    private Piece[] piecesAvailables;
    private PiecePool piecePool;
    private PieceController selectedPiece;
    /// <summary>
    /// Punto en el cual spawnear la recomepnza
    /// </summary>
    [SerializeField]
    private Transform rewardSpawnPoint;

    /// <summary>
    /// Si la sala se encuentra habilitada
    /// </summary>
    private bool isRoomEnabled;
    /// <summary>
    /// Si la sala ha sido terminada
    /// </summary>
    private bool isRoomFinished;

    /// <summary>
    /// Objeto compartido respecto a al maximo de partes
    /// </summary>
    [Header("Shared References")]
    [SerializeField]
    private SharedReactiveInt maxPartsOnLevel;

    /// <summary>
    /// Listado de pool de enemigo
    /// </summary>
    [Header("Enemy Settings")]
    public List<EnemyPool> enemyPools;
    /// <summary>
    /// Jefe del juego
    /// </summary>
    public FinalBoss bossPrefab;
    /// <summary>
    /// Punto en el cual spawnea el jefe del juego
    /// </summary>
    public Transform bossSpawnPoint;
    /// <summary>
    /// Offset de posicionamiento de puntos de spawn
    /// </summary>
    [SerializeField]
    private int spawnPointOffset;
    /// <summary>
    /// Listado de puntos validos para spawneo de enemigos
    /// </summary>
    [SerializeField]
    private List<Vector2> enemySpawnPoints;
    /// <summary>
    /// Cantidad de enemigos que spawnearan al iniciar
    /// </summary>
    [SerializeField]
    private int enemiesToSpawn = 2;
    /// <summary>
    /// Tiempo de espera entre la transicion y el spawn
    /// </summary>
    [SerializeField]
    private float enemySpawnDelay = 0.5f;
    /// <summary>
    /// Cantidad de enemigos en pantalla
    /// </summary>
    private int enemiesOnRoom;
    /// <summary>
    /// Booleano que determina si el spawneo termino
    /// </summary>
    private bool spawnEnded;
    /// <summary>
    /// Layer de deteccion de player
    /// </summary>
    [SerializeField]
    private LayerMask playerDetectionLayers;
    /// <summary>
    /// The parameter is true to lock the doors and false to release them.
    /// </summary>
    public event Action<bool> OnDoorsState;

    private void OnEnable()
    {
        StaticSignalBus<SignalFeedEnemyPoolUsers>.Subscribe(FeedEnemyPool);
        StaticSignalBus<SignalFeedPiecePoolUsers>.Subscribe(FeedPiecePool);
    }

    private void OnDisable()
    {
        StaticSignalBus<SignalFeedEnemyPoolUsers>.Unsubscribe(FeedEnemyPool);
        StaticSignalBus<SignalFeedPiecePoolUsers>.Unsubscribe(FeedPiecePool);
    }

    /// <summary>
    /// Dibujo del gizmos
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!enabled)
        {
            return;
        }

        Gizmos.color = Color.red;
        // Drawn at the full size that DetectPlayer passes to OverlapBox.
        Gizmos.DrawWireCube(transform.position, playerDetectionCheckBoxSize);
    }

    /// <summary>
    /// Called during generation, before the pool signals arrive. It sets blockType, which
    /// FeedPiecePool may later override to PieceRoom.
    /// </summary>
    public void PrepareRoom(int roomNumber, int totalBlocks, Vector2 playerDetectionCheckBoxSize)
    {
        // Medidas de la caja de deteccion
        this.playerDetectionCheckBoxSize = new Vector3(playerDetectionCheckBoxSize.x, playerDetectionCheckBoxSize.y, 1);
        // Referencia al numero de sala
        this.roomNumber = roomNumber;
        // Define cuantos enemigos spawneara segun los bordes
        enemiesToSpawn = (int)Math.Min(modelRenderers[0].size.x, modelRenderers[0].size.y) - spawnPointOffset;

        // Si el RoomNumber es 0, entonces es la ultima sala
        if (roomNumber == 0)
        {
            // Room 0 is the boss room, and the highest number, totalBlocks - 1, is the start room.
            blockType = BlockType.FinishRoom;
        }
        // Sino, si esta en la ultima posiciones, es la starting room
        else if (roomNumber == totalBlocks - 1)
        {
            blockType = BlockType.StartingRoom;
        }
        // Sino, es una sala regular
        else
        {
            blockType = BlockType.RegularRoom;
        }

        // ---- Dibujado de puntos de spawn de enemigos ----

        // Obtiene el renderizador trasero
        SpriteRenderer backRenderer = modelRenderers[1];

        // Dibuja puntos de spawn en la imagen
        // En el eje x
        for (int i = (int)-backRenderer.bounds.size.x + spawnPointOffset; i < backRenderer.bounds.size.x - spawnPointOffset; i++)
        {
            // En el eje y
            for (int j = (int)-backRenderer.bounds.size.y + spawnPointOffset; j < backRenderer.bounds.size.y - spawnPointOffset; j++)
            {
                // Cada punto se agrega a la lista de spawns
                enemySpawnPoints.Add(floorTilemap.layoutGrid.CellToWorld(new Vector3Int(i, j, 0)));
            }
        }
    }

    /// <summary>
    /// Habilita la sala
    /// </summary>
    /// <param name="sig"></param>
    private void EnableRoom(SignalEnableRooms sig)
    {
        EnableRoom();
    }

    /// <summary>
    /// Metodo para habilitar las habitaciones
    /// </summary>
    private void EnableRoom()
    {
        // Si la sala ha sido activada, no hace nada    
        if (isRoomEnabled)
            return;
        
        // Define la sala como habilitada y no terminada
        isRoomEnabled = true;
        // isRoomFinished is cleared here, so enabling a room again would let its challenge start
        // again.
        isRoomFinished = false;

        // Dependiendo de su tipo
        switch (blockType)
        {
            case BlockType.StartingRoom:

                tutorial.SetActive(true);
                StaticSignalBus<SignalSwapCameraToCurrentRoom>.Fire(new SignalSwapCameraToCurrentRoom(transform.position, modelRenderers[0].bounds.extents));

                // The start room's piece is placed right away. Every other room's piece stays
                // hidden until FinishRoom.
                selectedPiece = piecePool.GetObjectFromPool();
                selectedPiece.roomFrom = this;
                selectedPiece.Piece = piecesAvailables[UnityEngine.Random.Range(0, piecesAvailables.Length)];
                selectedPiece.transform.position = rewardSpawnPoint.position;
                selectedPiece.transform.rotation = rewardSpawnPoint.rotation;
                break;
            case BlockType.PieceRoom:
                SetUpReward();
                break;
            default:
                break;
        }

        // La sala inicial se mantiene visible
        if (blockType == BlockType.StartingRoom)
        {
            // The start room returns before the alpha reset below, so only it begins the run
            // visible.
            return;
        }

        // Las demas salas comienzan invisibles
        for (int i = 0; i < modelRenderers.Length; i++)
        {
            modelRenderers[i].color = new Color(modelRenderers[i].color.r, modelRenderers[i].color.g, modelRenderers[i].color.b, 0);
        }
        floorTilemap.color = new Color(floorTilemap.color.r, floorTilemap.color.g, floorTilemap.color.b, 0);
        decorTilemap.color = new Color(decorTilemap.color.r, decorTilemap.color.g, decorTilemap.color.b, 0);
    }

    /// <summary>
    /// Detecta si el player se enuentra dentro de la sala la cual esta dentro
    /// </summary>
    /// <returns></returns>
    private IEnumerator DetectPlayer()
    {
        // Instancia una espera
        WaitForSeconds wfs = new WaitForSeconds(playerDetectionUpdateTime);
        // Condicion de deteccion para romper el ciclo
        bool isFound = false;
        // Mientras la sala no se termine, el seguro este roto, y no se haya detectado
        while (securityFlag && !isFound)
        {
            // Crea un nuevo resultado de overlap
            detectionResults = new Collider2D[1];

            // Si encontro objetos dentro de la caja
            if (Physics2D.OverlapBoxNonAlloc(transform.position, playerDetectionCheckBoxSize, 0, detectionResults, playerDetectionLayers) == 1)
            {
                // Quiere decir que se encontro el player
                isFound = true;
                // Y entonces comienza a hacer su enfrentamiento
                StartRoomChallenge();
            }

            // Espera un tiempo antes de continuar
            yield return wfs;
        }
    }

    /// <summary>
    /// Inica la misión de la sala
    /// </summary>
    public void StartRoomChallenge()
    {
        // Finished rooms and the start room never lock their doors or spawn enemies.
        if (isRoomFinished || blockType == BlockType.StartingRoom)
            return;

        OnDoorsState?.Invoke(true);
        Debug.Log($"{name}: Sala iniciada");
        StartCoroutine(SpawnEnemies());
    }

    /// <summary>
    /// Spawneo de enemigos
    /// </summary>
    /// <returns></returns>
    private IEnumerator SpawnEnemies()
    {
        // Contador
        int counter = 0;

        // Reinicia el contador de enemigos al tener 0
        enemiesOnRoom = 0;

        // Define la espera inicial antes de hacer un spawneo
        WaitForSeconds wfs = new WaitForSeconds(enemySpawnDelay);
        // The spawn waits enemySpawnDelay first, so the door slide and fade can play before
        // enemies appear.
        yield return wfs;
        // Reinicia el timer de invulnerabilidad
        StaticSignalBus<SignalResetInvulnerabilityTimer>.Fire();
        // Si es la sala de jefe, solo spawnea el jefe y no a los otros enemigos
        if (blockType == BlockType.FinishRoom)
        {
            // Setting this to 0 skips the regular wave loop below, leaving the boss as the only
            // enemy the room counts.
            enemiesToSpawn = 0;
            FinalBoss boss = Instantiate(bossPrefab, bossSpawnPoint.position, Quaternion.identity, bossSpawnPoint);
            boss.GetComponent<EnemyHealth>().OnDeath += OnEnemyDeath;
            enemiesOnRoom = 1;
        }

        // Mientras el talle del spawn sea menor que el total a spawnear
        while (counter < enemiesToSpawn)
        {
            // Selecciona un pool al azar y pide un enemigo
            EnemyHealth eh = enemyPools[UnityEngine.Random.Range(0, enemyPools.Count)].GetObjectFromPool();
            // Le suscribe el metodo de: Enemigo muerto
            eh.OnDeath += OnEnemyDeath;
            // Su posicion sera la posicion de un punto random dentro de la lista de posiciones validas
            eh.transform.position = enemySpawnPoints[UnityEngine.Random.Range(0, enemySpawnPoints.Count)];

            // Aumenta el contador de spawn y tambien el de enemigos en pantalla
            counter++;
            // OnEnemyDeath is added each time a pooled enemy is handed out, and is never removed
            // in code shown here.
            enemiesOnRoom++;
        }

        // Spawneo terminado
        spawnEnded = true;
    }

    /// <summary>
    /// Para enfrentarse a los siguientes enemigos del spawn
    /// </summary>
    private void OnEnemyDeath()
    {
        // Resta el enemigo que se ha matado
        enemiesOnRoom--;

        // Si ya no hay enemigos vivos y el spawneo ha terminado
        if (enemiesOnRoom <= 0 && spawnEnded)
        {
            // FinishRoom needs spawnEnded as well, so deaths that happen while the wave is still
            // spawning can't end the room early.
            FinishRoom();
        }
    }

    /// <summary>
    /// Termino de misión
    /// </summary>
    [ContextMenu("FinishRoom")]
    private void FinishRoom()
    {
        // Libera las puertas
        OnDoorsState?.Invoke(false);

        // Activa la recompensa
        ActivateReward();

        // Termina la sala
        isRoomFinished = true;
    }

    /// <summary>
    /// Define la recompensa
    /// </summary>
    private void SetUpReward()
    {
        // Si no hay elementos disponibles, retorna
        if (piecesAvailables.Length == 0)
        {
            // With no pieces listed, a PieceRoom gets no reward object.
            return;
        }
        
        // Selecciona al azar una pieza de las disponibles y la spawnea
        selectedPiece = piecePool.GetObjectFromPool();
        selectedPiece.Piece = piecesAvailables[UnityEngine.Random.Range(0, piecesAvailables.Length)];
        selectedPiece.roomFrom = this;
        // Kept inactive until ActivateReward shows it at rewardSpawnPoint.
        selectedPiece.gameObject.SetActive(false);
    }

    /// <summary>
    /// Activa la recompensa
    /// </summary>
    private void ActivateReward()
    {
        // The boss room's reward is winning the run, and it spawns no piece.
        if(blockType == BlockType.FinishRoom)
        {
            StaticSignalBus<SignalWinRun>.Fire();
            Debug.Log("Victoria");
            return;
        }

        // Si es sala de componente
        if (blockType == BlockType.PieceRoom && selectedPiece)
        {
            // Activa la pieza
            Debug.Log("Recompensa spawneada");
            selectedPiece.transform.position = rewardSpawnPoint.position;
            selectedPiece.transform.rotation = rewardSpawnPoint.rotation;
            selectedPiece.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hace que la sala se desvanesca
    /// </summary>
    /// <param name="isVisible"></param>
    public void FadeRoom(bool isVisible)
    {
        // Si hay una transicion en marcha
        if (lerpCor is not null)
        {
            // La detiene
            StopCoroutine(lerpCor);
            // The next fade starts from whatever alpha the stopped one reached, not from the
            // fade's end value.
            lerpCor = null;
        }

        // Comienza un lerpAlpha
        lerpCor = StartCoroutine(LerpAlpha(isVisible ? 1 : 0));
    }

    /// <summary>
    /// Transcision de alpha
    /// </summary>
    /// <param name="finalAlpha"></param>
    /// <returns></returns>
    private IEnumerator LerpAlpha(float finalAlpha)
    {
        // Duracion y variable de seguimiento de tiempo
        float duration = lerpDuration;
        // Scaled time is used here, so unlike the door slide this fade pauses when timeScale is 0.
        float timeCounter = duration;

        // Espera del final del frame
        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

        // Color al que se asignara
        Color[] targetColor = new Color[modelRenderers.Length];
        // Color de inicio de la transocion
        Color[] startColor = new Color[modelRenderers.Length];
        Color startTilemapColor = floorTilemap.color;
        Color targetTilemapColor = new Color(floorTilemap.color.r, floorTilemap.color.g, floorTilemap.color.b, finalAlpha);
        Color startTilemapColorDecor = decorTilemap.color;
        Color targetTilemapColorDecor = new Color(decorTilemap.color.r, decorTilemap.color.g, decorTilemap.color.b, finalAlpha);

        // Establece los colores iniciales y finales
        for(int i = 0; i < modelRenderers.Length; i++)
        {
            targetColor[i] = new Color(modelRenderers[i].color.r, modelRenderers[i].color.g, modelRenderers[i].color.b, finalAlpha);
            startColor[i] = modelRenderers[i].color;
        }

        // Mientras le quede tiempo al counter
        while (timeCounter > 0)
        {
            // Transicion de color
            for (int i = 0; i < modelRenderers.Length; i++)
            {
                modelRenderers[i].color = Color.Lerp(startColor[i], targetColor[i], 1 - (timeCounter / duration));
            }
            floorTilemap.color = Color.Lerp(startTilemapColor, targetTilemapColor, 1 - (timeCounter / duration));
            decorTilemap.color = Color.Lerp(startTilemapColorDecor, targetTilemapColorDecor, 1 - (timeCounter / duration));

            // Acorta el tiempo del contador
            timeCounter -= Time.deltaTime;

            // Espera al final del frame antes de continuar
            yield return wfeof;
        }

        // Ya terminado o interrumpido el counter restante, el color queda igual al final
        for (int i = 0; i < modelRenderers.Length; i++)
        {
            modelRenderers[i].color = targetColor[i];
        }
        floorTilemap.color = targetTilemapColor;
        decorTilemap.color = targetTilemapColorDecor;
    }

    /// <summary>
    /// Recibe los pools de enemigos
    /// </summary>
    /// <param name="sig"></param>
    private void FeedEnemyPool(SignalFeedEnemyPoolUsers sig)
    {
        // Each signal appends all four pools, so a second signal doubles every pool's share. Pools
        // that are null would be picked at random and throw.
        enemyPools.Add(sig.slimeRabbitPool);
        enemyPools.Add(sig.slimeTomatoePool);
        enemyPools.Add(sig.ghostPool);
        enemyPools.Add(sig.sentryPool);
    }

    /// <summary>
    /// Metodo para activar habitacion
    /// </summary>
    /// <param name="sig"></param>
    private void FeedPiecePool(SignalFeedPiecePoolUsers sig)
    {
        // Rooms whose number is listed become PieceRooms before EnableRoom runs, so SetUpReward
        // applies to them.
        piecePool = sig.pool;
        // This overrides any type PrepareRoom set, including the start room or the boss room.
        if (sig.selectedIndexes.Contains(roomNumber))
        {
            blockType = BlockType.PieceRoom;
        }
        EnableRoom();
    }
}
