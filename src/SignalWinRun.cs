/// <summary>
/// Fired when the boss room is cleared.
/// </summary>
public struct SignalWinRun
{
}
