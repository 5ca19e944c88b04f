/// <summary>
/// Fired once the last block of the level stands.
/// </summary>
public struct SignalGenerationEnded
{
}
