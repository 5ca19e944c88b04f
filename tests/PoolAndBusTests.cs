using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PoolAndBusTests
{
    public PoolAndBusTests() { Host.Reset(); }

    [Fact]
    public void BusDeliversUntilUnsubscribed()
    {
        int received = 0;
        Action<SignalAddPoints> add = sig => received += sig.points;
        StaticSignalBus<SignalAddPoints>.Subscribe(add);
        StaticSignalBus<SignalAddPoints>.Fire(new SignalAddPoints(7));
        StaticSignalBus<SignalAddPoints>.Fire();
        StaticSignalBus<SignalAddPoints>.Unsubscribe(add);
        StaticSignalBus<SignalAddPoints>.Fire(new SignalAddPoints(100));
        Assert.Equal(7, received);
    }
}
