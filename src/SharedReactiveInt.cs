using UnityEngine;

/// <summary>
/// An int shared between the scene and the prefabs. Value counts down while preservedValue keeps
/// the starting count.
/// </summary>
public class SharedReactiveInt : ScriptableObject
{
    public int Value;
    public int preservedValue;
}
