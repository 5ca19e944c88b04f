using System;
using UnityEngine;

/// <summary>
/// Pooled enemy health. Each player bullet takes one point; at none the enemy dies: its points go to
/// the score, OnDeath tells its room, and it goes back to its pool.
/// </summary>
public class EnemyHealth : MonoBehaviour, IPoolObject<EnemyHealth>
{
    public event Action OnDeath;
    public float totalHealth = 3;
    public float currentHealth = 3;
    [SerializeField] private int points = 10;

    public ObjectPool<EnemyHealth> PoolRef { get; set; }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (currentHealth > 0 && collision.collider.CompareTag(KeywordsDictionary.TG_PLAYERBULLET))
        {
            currentHealth--;
            CheckHealth();
        }
    }

    protected virtual void CheckHealth()
    {
        if (currentHealth <= 0)
        {
            Dead();
        }
    }

    protected virtual void Dead()
    {
        StaticSignalBus<SignalAddPoints>.Fire(new SignalAddPoints(points));
        OnDeath?.Invoke();
        KillMyself();
    }

    /// <summary>
    /// Back to the pool, or hidden when the enemy was not pooled, like the boss.
    /// </summary>
    public virtual void KillMyself()
    {
        if (PoolRef)
        {
            PoolRef.ReturnObjectToPool(this);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A pooled enemy comes back at full health and with no listener of its last room.
    /// </summary>
    public void OnObjectPooled()
    {
        currentHealth = totalHealth;
        OnDeath = null;
    }

    public void OnObjectDePooled()
    {
    }
}
