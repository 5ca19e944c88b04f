using UnityEngine;

/// <summary>
/// Straight-moving bullet. playerObjective picks which side it hurts: true means it hits the player
/// and the room while passing through enemies, and false means the reverse.
/// </summary>
public class SimpleBullet : BulletController
{
    public float bulletSpeed;
    [SerializeField]
    private Rigidbody2D rb;
    [SerializeField]
    private bool playerObjective;

    protected override void Update()
    {
        // This runs every frame, so the velocity is set again each frame. Changing direction or
        // bulletSpeed takes effect at once.
        base.Update();

        // Mientras no sea una bala de armado, la bala se mueve recta
        rb.velocity = deathBullet ? Vector2.zero : direction * bulletSpeed;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Si es una bala del enemigo
        // Eventos con el player
        // y el entorno
        if (playerObjective)
        {
            // Si es un player o el room
            if (collision.collider.CompareTag(KeywordsDictionary.TG_PLAYER) || collision.collider.CompareTag(KeywordsDictionary.TG_ROOM))
            {
                // Resetea la bala
                KillBullet();
            }

            // Si es un enemigo
            if (collision.collider.CompareTag(KeywordsDictionary.TG_ENEMY))
            {
                // Para que no detecte la colision
                Physics2D.IgnoreCollision(collision.collider, col);
            }
        }
        // Sino, son balas para el player el objetivo
        // Cambia los tags
        else
        {
            // Si es el enemigo o el room
            if (collision.collider.CompareTag(KeywordsDictionary.TG_ENEMY) || collision.collider.CompareTag(KeywordsDictionary.TG_ROOM))
            {
                // Resetea la bala
                KillBullet();
            }

            // Si es el propio player
            if (collision.collider.CompareTag(KeywordsDictionary.TG_PLAYER))
            {
                // Para que no detecte la colision
                Physics2D.IgnoreCollision(collision.collider, col);
            }
        }
    }
}
