/// <summary>
/// Signal payload that tells the level manager whether to show the boss door panel.
/// </summary>
public struct SignalActivateBossDoorPanel
{
    public bool isActive;

    public SignalActivateBossDoorPanel(bool isActive)
    {
        this.isActive = isActive;
    }
}
