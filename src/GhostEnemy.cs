/*
 * Moves a ghost toward the player through its Rigidbody2D and fires a pooled bullet at the player
 * after a random wait between minAttackRatio and maxAttackRatio seconds. Player and pool
 * references left empty in the Inspector are looked up on enable. Start gives each ghost a random
 * animator controller from colors.
 */
using UnityEngine;

public class GhostEnemy : MonoBehaviour {
    [Header("Configuration")]
    [SerializeField] float speed;
    [SerializeField] float maxAttackRatio = 2, minAttackRatio = 1;
    float attackRatio;
    float attackTimer;

    bool dead;

    [Header("Elements")]
    [SerializeField] Transform shootPoint;
    [SerializeField] BulletPool poolRef;
    [SerializeField] Transform playerPos;
    Rigidbody2D rb;
    [SerializeField] RuntimeAnimatorController[] colors;
    Animator anim;

    private void OnEnable() {
        //Si no esta asignado cualquiera de los objetos
        if(!playerPos) {
            PlayerController tmp = FindObjectOfType<PlayerController>();

            if(tmp)
                playerPos = tmp.transform;
        }

        if(!poolRef)
            poolRef = GameObject.Find("EnemyBulletPool").GetComponent<BulletPool>();
    }

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        anim = GetComponent<Animator>();

        // The integer Random.Range excludes its upper bound, so the index always falls within
        // colors.
        anim.runtimeAnimatorController = colors[Random.Range(0, colors.Length)];

        attackRatio = Random.Range(minAttackRatio, maxAttackRatio);
    }

    void Update()
    {
        Vector2 dest = playerPos.position - transform.position;

        // On the frame it fires, velocity is not updated and the timer resets. A new random wait
        // is then drawn, so each shot comes at a different interval.
        if(attackTimer > attackRatio) {
            Attack();
            attackRatio = Random.Range(minAttackRatio, maxAttackRatio);
            attackTimer = 0;
        } else {
            rb.velocity = dead ? Vector2.zero : dest.normalized * speed;
            
            attackTimer += Time.deltaTime;
        }

        // The animator receives the raw, unnormalized offset to the player, so its magnitude grows
        // with distance.
        anim.SetFloat("MovX", dest.x);
        anim.SetFloat("MovY", dest.y);
    }

    private void Attack() {
        BulletController bullet = poolRef.GetObjectFromPool();
        bullet.transform.position = shootPoint.position;
        bullet.direction = (playerPos.position - transform.position).normalized;
    }
}
