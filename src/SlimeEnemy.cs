/*
 * Makes a slime hop with one-off forces after random waits between minAttackRatio and
 * maxAttackRatio seconds. It hops toward the player when within minDistanceAttack, and otherwise
 * in a random direction. Start faces the animation toward the player. Each later hop sets the
 * facing from its own push direction.
 */
using UnityEngine;

public class SlimeEnemy : MonoBehaviour {
    [Header("Configuration")]
    [SerializeField] float forceAttack;
    [SerializeField] float minDistanceAttack;
    [SerializeField] float maxAttackRatio = 2, minAttackRatio = 1;
    float attackRatio;
    float attackTimer;

    [Header("Elements")]
    [SerializeField] Transform playerPos;
    Rigidbody2D rb;
    Animator anim;
    [SerializeField] AudioClip attackClip;
    AudioSource audioSource;

    private void OnEnable() {
        //Si no esta asignado cualquiera de los objetos
        if(!playerPos) {
            PlayerController tmp = FindObjectOfType<PlayerController>();

            if(tmp)
                playerPos = tmp.transform;
        }
    }

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        anim = GetComponent<Animator>();

        audioSource = GetComponent<AudioSource>();

        // The float Random.Range includes both ends, so with the defaults the first wait falls
        // between 1 and 2 seconds.
        attackRatio = Random.Range(minAttackRatio, maxAttackRatio);

        Vector2 dest = playerPos.position - transform.position;
        anim.SetFloat("MovX", dest.x);
        anim.SetFloat("MovY", dest.y);
    }

    void Update()
    {
        
        if(attackTimer > attackRatio) {
            Attack();
            attackRatio = Random.Range(minAttackRatio, maxAttackRatio);
            attackTimer = 0;
        } else {
            attackTimer += Time.deltaTime;
        }
    }

    void Attack() {
        Vector2 dest = playerPos.position - transform.position;

        // For example, with minDistanceAttack 3 and the player 5 units away, the slime hops in a
        // random direction instead of toward the player.
        if(dest.magnitude > minDistanceAttack) {
            // Int Random.Range excludes the upper bound, giving -2..2 on each axis; (0,0)
            // normalizes to zero, so that hop adds no force.
            dest.x = Random.Range(-2, 3);
            dest.y = Random.Range(-2, 3);
        }

        // Normalizing gives every hop the same strength, forceAttack, whatever the distance.
        rb.AddForce(dest.normalized * forceAttack);

        anim.SetFloat("MovX", dest.x);
        anim.SetFloat("MovY", dest.y);

        audioSource.PlayOneShot(attackClip);
    }
}
