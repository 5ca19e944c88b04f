/*
 * A pooled collectible piece that hands itself to the player on touch and otherwise trails
 * whatever Owner transform is set. Start caches the animator and collider, and Update pushes the
 * piece's sprite index into the animator and then calls Follow, which does nothing while Owner is
 * null.
 */
using UnityEngine;

public class PieceController : MonoBehaviour, IPoolObject<PieceController>
{
    [SerializeField]
    private Piece _piece;
    [SerializeField]
    private float _speed;
    [SerializeField]
    private float _distance;
    [SerializeField]
    private Transform _owner;

    private Animator _animator;
    private Collider2D _collider;

    [Header("General Info")]
    public RoomController roomFrom;

    [Header("Pool Settings")]
    [SerializeField]
    private PiecePool poolRef;

    public Piece Piece { get => _piece; set => _piece = value; }
    public Transform Owner { get => _owner; set => _owner = value; }
    public float Distance { get => _distance; set => _distance = value; }
    /// <summary>
    /// The setter casts to PiecePool, so assigning any other ObjectPool subtype throws
    /// InvalidCastException.
    /// </summary>
    public ObjectPool<PieceController> PoolRef { get => poolRef; set => poolRef = (PiecePool)value; }

    // Start is called before the first frame update
    void Start()
    {
        _animator = GetComponent<Animator>();
        _collider = GetComponent<Collider2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if (_piece)
        {
            _animator.SetFloat("Index", _piece.SpriteIndex);
        }
        Follow();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            Debug.Log("Player got piece");
            PlayerController player = collision.GetComponent<PlayerController>();
            if (player)
            {
                // Disabling the collider before AddPiece keeps a second trigger contact from
                // adding the same piece again.
                _collider.enabled = false;
                player.AddPiece(this);
            }
        }
    }

    private void Follow()
    {
        if (_owner == null)
            return;
        // The target is the point at Distance from the owner along the owner-to-piece line, so the
        // piece keeps its bearing and eases toward that ring, and z becomes 0 through the Vector2
        // conversion; with deltaTime 0.02 and speed 5 it closes 10% of the gap per frame.
        transform.position = Vector2.Lerp(transform.position, _owner.position + (transform.position - _owner.position).normalized * _distance, Time.deltaTime * _speed);
    }

    public void OnObjectDePooled()
    {
        
    }

    public void OnObjectPooled()
    {
        
    }
}
