using System;

/// <summary>
/// The player's progress, saved as JSON: the scene to resume and the score history, newest first.
/// </summary>
[Serializable]
public class PlayerData
{
    public string currentScene = "";
    public int[] points;
}
