// Stand-in for Unity's Input System package (not the real thing): actions bound to one control,
// performed when the host presses or releases that control.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private static readonly List<InputAction> enabledActions = new List<InputAction>();

        public struct CallbackContext { }

        public string name { get; }
        public string binding { get; }
        /// <summary>"press(behavior=1)" performs on release, "press(behavior=2)" on both, else on press.</summary>
        public string interactions { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, string binding = null, string interactions = null)
        {
            this.name = name;
            this.binding = binding;
            this.interactions = interactions ?? "";
        }

        public void Enable() { if (!enabled) enabledActions.Add(this); enabled = true; }
        public void Disable() { enabledActions.Remove(this); enabled = false; }

        internal static void Actuate(string control, bool pressed)
        {
            foreach (InputAction action in enabledActions.Where(a => a.binding == control).ToList())
            {
                bool onRelease = action.interactions.Contains("behavior=1"), onBoth = action.interactions.Contains("behavior=2");
                if (onBoth || onRelease != pressed) action.performed?.Invoke(new CallbackContext());
            }
        }
    }

    /// <summary>The host's side: a person pressing or releasing a control such as "&lt;Keyboard&gt;/escape".</summary>
    public static class InputSystem
    {
        private static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode>
        {
            ["<Keyboard>/escape"] = KeyCode.Escape,
            ["<Mouse>/leftButton"] = KeyCode.Mouse0,
        };

        public static void Press(string control) => Actuate(control, true);
        public static void Release(string control) => Actuate(control, false);

        private static void Actuate(string control, bool pressed)
        {
            if (keys.TryGetValue(control, out KeyCode key)) Input.Record(key, pressed);
            InputAction.Actuate(control, pressed);
        }
    }
}
