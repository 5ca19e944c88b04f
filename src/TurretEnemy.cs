/*
 * Fires a pooled bullet along a fixed Inspector direction every attackRatio seconds. Subclasses
 * override Update and Shoot to change the aim and add effects.
 */
using UnityEngine;

public class TurretEnemy : MonoBehaviour
{
    [Header("AttackSettings")]
    [SerializeField] Vector2 direction;
    [SerializeField] float attackRatio = 1;
    float attackTimer;

    [Header("References")]
    [SerializeField] protected Transform shootPoint;
    [SerializeField] protected BulletPool poolRef;
    protected Animator anim;
    [SerializeField] protected EnemyHealth enemyHealth;

    [SerializeField] protected AudioClip attackClip;
    protected AudioSource audioSource;

    protected virtual void OnEnable() {
        if(!poolRef)
            poolRef = GameObject.Find("EnemyBulletPool").GetComponent<BulletPool>();
    }

    void Start()
    {
        anim = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
    }

    protected virtual void Update()
    {
        // The timer resets to zero, so time beyond attackRatio on the firing frame is dropped and
        // the real interval runs slightly longer than attackRatio.
        if(attackTimer > attackRatio) {
            Shoot();
            attackTimer = 0;
        } else {
            attackTimer += Time.deltaTime;
        }
    }

    protected virtual void Shoot() {
        BulletController bullet = poolRef.GetObjectFromPool();
        bullet.transform.position = shootPoint.position;
        // The direction is used exactly as set in the Inspector, without normalizing.
        bullet.direction = direction;
        bullet.enemyOwner = enemyHealth;
    }
}
