/// <summary>
/// Fired when the player has no health left.
/// </summary>
public struct SignalLoseRun
{
}
