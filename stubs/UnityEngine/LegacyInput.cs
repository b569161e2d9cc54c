// Plain stand-in for Unity's legacy input manager (UnityEngine.Input, KeyCode): reads the Input System stand-in's devices.
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9
    }

    public static class Input
    {
        public static Vector3 mousePosition => InputHost.MousePosition;

        public static bool GetKeyDown(KeyCode key) =>
            key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9 && InputHost.WasPressedThisFrame("<Keyboard>/" + (key - KeyCode.Alpha0));
    }
}
