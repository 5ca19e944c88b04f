/*
 * TurretEnemy that aims each shot at the player instead of along a fixed direction, and turns its
 * animation toward the player every frame. Its Shoot replaces the base version entirely and adds
 * the attack animation and sound.
 */
using UnityEngine;

public class SentryEnemy : TurretEnemy {
    [SerializeField] Transform playerPos;

    protected override void OnEnable() {
        base.OnEnable();

        //Si no esta asignado cualquiera de los objetos
        if(!playerPos) {
            PlayerController tmp = FindObjectOfType<PlayerController>();

            if(tmp)
                playerPos = tmp.transform;
        }
    }

    protected override void Update()
    {
        base.Update();

        //Mirar al barco
        Vector3 dest = (playerPos.position - transform.position).normalized;
        anim.SetFloat("MovX", dest.x);
        anim.SetFloat("MovY", dest.y);
    }

    protected override void Shoot()
    {
        BulletController bullet = poolRef.GetObjectFromPool();
        bullet.transform.position = shootPoint.position;
        // Aim is measured from the turret's own position, not from shootPoint.
        bullet.direction = (playerPos.position - transform.position).normalized;
        bullet.enemyOwner = enemyHealth;

        anim.SetTrigger("Attack");
        audioSource.PlayOneShot(attackClip);
    }
}
