/*
 * Checks that the game's pools start with preset inactive copies, grow when emptied and hand
 * returned copies out again, that a pool rejects a prefab without an IPoolObject, and that the
 * static signal bus calls a handler only while it is subscribed.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PoolAndBusTests
{
    private class ColliderPool : ObjectPool<Collider2D> { }

    [Fact]
    public void GamePoolsHandOutCopiesAndTakeThemBack()
    {
        Play.Game();
        BulletPool bullets = Play.Find<BulletPool>();
        Assert.Equal(10, bullets.transform.childCount);
        Assert.All(bullets.transform.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));
        Assert.Equal(2, Play.FindAll<EnemyPool>().First().transform.childCount);
        Assert.Equal(0, Play.Find<PiecePool>().transform.childCount);

        // Eleven requests against ten copies force the pool to grow, and twenty children
        // afterwards means it added ten copies at once.
        BulletController[] taken = Enumerable.Range(0, 11).Select(_ => bullets.GetObjectFromPool()).ToArray();
        Assert.All(taken, b => Assert.True(b.gameObject.activeSelf));
        Assert.Equal(11, taken.Distinct().Count());
        Assert.Equal(20, bullets.transform.childCount);

        taken[0].KillBullet();
        Assert.False(taken[0].gameObject.activeSelf);
        // Twenty copies minus eleven taken, plus the killed one, leaves ten idle: the nine other
        // idle copies come out first and the killed bullet only on the tenth request.
        Assert.DoesNotContain(taken[0], Enumerable.Range(0, 9).Select(_ => bullets.GetObjectFromPool()));
        Assert.Same(taken[0], bullets.GetObjectFromPool());
    }

    [Fact]
    public void PoolRefusesPrefabWithoutPoolObject()
    {
        Host.Reset();
        GameObject holder = new GameObject("Pool");
        // The holder is kept inactive so the pool's setup waits until the private prefab is set,
        // and activating the holder is what raises the refusal.
        holder.SetActive(false);
        ColliderPool pool = holder.AddComponent<ColliderPool>();
        typeof(ObjectPool<Collider2D>).GetField("prefab", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(pool, new GameObject("Plain").AddComponent<Collider2D>());
        Exception refused = Assert.Throws<Exception>(() => holder.SetActive(true));
        Assert.Contains("No IPoolObject", refused.Message);
    }

    [Fact]
    public void BusDeliversUntilUnsubscribed()
    {
        int received = 0, calls = 0;
        Action<SignalAddPoints> add = sig => { received += sig.points; calls++; };
        StaticSignalBus<SignalAddPoints>.Subscribe(add);
        StaticSignalBus<SignalAddPoints>.Fire(new SignalAddPoints(7));
        // Fire with no signal still reaches the handler, which counts a call but adds no points,
        // so received stays at 7.
        StaticSignalBus<SignalAddPoints>.Fire();
        StaticSignalBus<SignalAddPoints>.Unsubscribe(add);
        StaticSignalBus<SignalAddPoints>.Fire(new SignalAddPoints(100));
        Assert.Equal(7, received);
        Assert.Equal(2, calls);
    }
}
