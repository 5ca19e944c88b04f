/// <summary>
/// Asks every block to try its still unlinked doors again when generation stalls.
/// </summary>
public struct SignalReRandomizeDoors
{
}
