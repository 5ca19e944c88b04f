/*
 * A global event hub per payload type: each T gets its own static event, so subscribers under one
 * T never see another type's signals, and Fire() sends a freshly constructed T.
 */
using System;
using UnityEngine;

public static class StaticSignalBus<T> where T : new()
{
    private static event Action<T> events;

    public static void Fire(T param)
    {
        events?.Invoke(param);
    }

    public static void Fire()
    {
        events?.Invoke( new T() );
    }

    public static void Subscribe(Action<T> action)
    {
        events += action;
    }

    public static void Unsubscribe(Action<T> action)
    {
        events -= action;
    }
    public static void Dispose()
    {
        events = null;
    }

}
