using UnityEngine;

/// <summary>
/// A pooled bullet; subclasses move it along direction. KillBullet hands it back to its pool.
/// </summary>
public class BulletController : MonoBehaviour, IPoolObject<BulletController>
{
    public Vector2 direction;
    /// <summary>
    /// The enemy that fired it.
    /// </summary>
    public EnemyHealth enemyOwner;
    /// <summary>
    /// A bullet that stands still instead of flying.
    /// </summary>
    public bool deathBullet;
    public Collider2D col;

    public ObjectPool<BulletController> PoolRef { get; set; }

    protected virtual void Update()
    {
    }

    public void KillBullet()
    {
        PoolRef.ReturnObjectToPool(this);
    }

    public void OnObjectPooled()
    {
    }

    public void OnObjectDePooled()
    {
    }
}
