/*
 * Moves one boss paw by Rigidbody2D velocity toward a current target transform. FinalBoss switches
 * that target between the paw's start point, the player and wave points. Touching the player
 * outside cooldown and outside follow mode plays the attack and sends the paw back to its start.
 * initialLocated reports whether the paw is within 0.1 units of that start. DestroyPaw freezes the
 * paw and plays its death animation.
 */
using UnityEngine;

public class PawController : MonoBehaviour
{
    public float speed;
    [SerializeField] float cooldownTime;
    float cooldownTimer;
    public bool initialLocated;
    public bool followXPlayer;

    [SerializeField] Transform initialPosition;
    Transform objPosition;
    bool death;

    Transform playerPos;
    Rigidbody2D rb;
    Animator anim;

    [SerializeField] AudioClip attackClip;
    AudioSource audioSource;

    void Start()
    {
        playerPos = FindObjectOfType<PlayerController>().transform;
        rb = GetComponent<Rigidbody2D>();
        anim = GetComponent<Animator>();
        audioSource= GetComponent<AudioSource>();

        // Starting the timer full lets the paw move and attack from the first frame.
        cooldownTimer = cooldownTime;
        objPosition = initialPosition;

        death = false;
    }

    void Update()
    {
        if(death) {
            rb.velocity = Vector2.zero;
            return;
        }
        
        // During cooldown the velocity is left as it was, and the paw does not steer toward its
        // target.
        if(cooldownTimer < cooldownTime) {
            cooldownTimer += Time.deltaTime;
        } else {
            Vector3 dest = (objPosition.position - transform.position).normalized;
            // Zeroing y after normalizing also shrinks the speed. For example, (0.6, 0.8) becomes
            // (0.6, 0), so the paw moves at 0.6 × speed.
            if(followXPlayer) dest.y = 0;
            rb.velocity = dest * speed;
        }

        //Si estoy en la posicion inicial
        if((transform.position - initialPosition.position).magnitude <= 0.1f) {
            initialLocated = true;
        } else {
            initialLocated = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D other) {
        // Contact attacks require a finished cooldown and no follow mode, so a paw that is
        // tracking the player along x never strikes.
        if(other.CompareTag("Player") && cooldownTimer >= cooldownTime && !followXPlayer) {
            Attack();
        }
    }

    private void Attack() {
        audioSource.PlayOneShot(attackClip);
        anim.SetTrigger("Attack");
        // Resetting the timer also stops the paw from steering until cooldownTime has passed
        // again.
        cooldownTimer = 0;

        ChangeObjective(initialPosition);
    }

    //CONTROL DIRECTO
    public void ChangeObjective(Transform t) {
        objPosition = t;
    }

    public void ReturnToInitialPosition() {
        ChangeObjective(initialPosition);
    }

    [ContextMenu("SetPlayerAsObjective")]
    public void SetPlayerAsObjective() {
        ChangeObjective(playerPos);
    }

    [ContextMenu("SetFollowPlayer")]
    public void SetFollowPlayer() {
        followXPlayer = true;
        SetPlayerAsObjective();
    }

    public void DestroyPaw() {
        death = true;
        anim.SetTrigger("Death");
    }

    public void KillMyself() {
        gameObject.SetActive(false);
    }
}
