/// <summary>
/// Asks the rooms to enable themselves.
/// </summary>
public struct SignalEnableRooms
{
}
