// Stand-in for the Input System package: only the keys the game reads, set by the host.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        /// <summary>Always present.</summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl escapeKey { get; } = new KeyControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        /// <summary>Set by the host for one frame; EngineHost.RunFrame clears it.</summary>
        public bool wasPressedThisFrame { get; set; }
    }

    public class KeyControl : ButtonControl
    {
    }
}
