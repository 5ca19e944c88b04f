using System;

/// <summary>
/// Mixer levels saved as JSON.
/// </summary>
[Serializable]
public class SettingsData
{
    public float musicLevel;
    public float sfxLevel;
    public float voiceLevel;
}
