using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as Unity generates them from the input actions asset: the Player map
/// with ClickDown and ClickUp (left mouse button press and release) and Pause (Escape).
/// </summary>
public class InputMaster
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable()
    {
        Player.Enable();
    }

    public void Disable()
    {
        Player.Disable();
    }

    public class PlayerActions
    {
        public InputAction ClickDown { get; } = new InputAction("ClickDown", binding: "<Mouse>/leftButton", interactions: "press(behavior=0)");
        public InputAction ClickUp { get; } = new InputAction("ClickUp", binding: "<Mouse>/leftButton", interactions: "press(behavior=1)");
        public InputAction Pause { get; } = new InputAction("Pause", binding: "<Keyboard>/escape");

        public void Enable()
        {
            ClickDown.Enable();
            ClickUp.Enable();
            Pause.Enable();
        }

        public void Disable()
        {
            ClickDown.Disable();
            ClickUp.Disable();
            Pause.Disable();
        }
    }
}
