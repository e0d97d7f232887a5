// Stand-in for the game engine's scripting API (not the engine): input controls, bindings and mouse.
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    /// <summary>
    /// Input controls by name. Handles start at 1 (0 is "no control"); names match in any case.
    /// The host presses and releases controls; a press stays "just pressed" until the end of the
    /// engine's frame, after its render pass.
    /// </summary>
    public static class MInput
    {
        private const string BindingKeyPrefix = "Input_";

        private class InputControl
        {
            public string Name;
            public bool Down;
            public bool JustPressed;
            public string Binding = "";
        }

        private static readonly List<InputControl> controls = new List<InputControl>();
        private static readonly Dictionary<string, int> handles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static MConfigFile inputConfig;

        public static float mouseYaw;
        public static float mousePitch;
        public static int MouseDeltaX;
        public static int MouseDeltaY;

        static MInput()
        {
            MouseSensitivity = 1.0f;
        }

        public static float MouseSensitivity { get; set; }
        public static bool MouseInvertPitch { get; set; }

        public static int GetControlHandle(string controlName)
        {
            int handle;
            if (handles.TryGetValue(controlName, out handle))
            {
                return handle;
            }
            InputControl control = new InputControl();
            control.Name = controlName;
            controls.Add(control);
            handle = controls.Count;
            handles[controlName] = handle;
            LoadBinding(control);
            return handle;
        }

        public static string GetControlName(int handle)
        {
            InputControl control = Find(handle);
            return control != null ? control.Name : "";
        }

        public static bool ControlDown(int handle)
        {
            InputControl control = Find(handle);
            return control != null && control.Down;
        }

        public static bool ControlJustPressed(int handle)
        {
            InputControl control = Find(handle);
            return control != null && control.JustPressed;
        }

        /// <summary>
        /// End of the game's tick input: mouse deltas reset (presses last through the render pass).
        /// </summary>
        public static void FlushKeyboardBuffer()
        {
            MouseDeltaX = 0;
            MouseDeltaY = 0;
        }

        // End of the engine's frame: presses stop being "just pressed".
        internal static void EndFrame()
        {
            foreach (InputControl control in controls)
            {
                control.JustPressed = false;
            }
        }

        // A new start: nothing held, the mouse at rest.
        internal static void ResetStatics()
        {
            foreach (InputControl control in controls)
            {
                control.Down = false;
                control.JustPressed = false;
            }
            mouseYaw = 0;
            mousePitch = 0;
            MouseDeltaX = 0;
            MouseDeltaY = 0;
        }

        public static void HostPress(string controlName)
        {
            InputControl control = controls[GetControlHandle(controlName) - 1];
            if (!control.Down)
            {
                control.Down = true;
                control.JustPressed = true;
            }
        }

        public static void HostRelease(string controlName)
        {
            int handle;
            if (handles.TryGetValue(controlName, out handle))
            {
                controls[handle - 1].Down = false;
            }
        }

        public static string GetBinding(int handle)
        {
            InputControl control = Find(handle);
            return control != null ? control.Binding : "";
        }

        public static void SetBinding(string controlName, string key)
        {
            controls[GetControlHandle(controlName) - 1].Binding = key ?? "";
        }

        /// <summary>
        /// Reads each control's binding from the key "Input_NAME" (also for controls made later);
        /// missing keys leave it as it is.
        /// </summary>
        public static void LoadInputConfig(MConfigFile config)
        {
            inputConfig = config;
            if (config == null)
            {
                return;
            }
            foreach (InputControl control in controls)
            {
                LoadBinding(control);
            }
        }

        private static void LoadBinding(InputControl control)
        {
            string key = BindingKeyPrefix + control.Name;
            if (inputConfig != null && inputConfig.KeyExists(key))
            {
                control.Binding = inputConfig.GetString(key);
            }
        }

        /// <summary>
        /// Writes the bindings back to the config given to LoadInputConfig (else the module config).
        /// </summary>
        public static void SaveInputConfig()
        {
            MConfigFile config = inputConfig ?? MConfigFile.ModuleConfig;
            if (config == null)
            {
                return;
            }
            foreach (InputControl control in controls)
            {
                string key = BindingKeyPrefix + control.Name;
                if (control.Binding.Length > 0 || config.KeyExists(key))
                {
                    config.SetString(key, control.Binding);
                }
            }
        }

        /// <summary>
        /// A client's key state for the server: it reaches its avatar's
        /// Server_HandleNetworkKeyInput (the local avatar while not connected to another process).
        /// </summary>
        public static void Client_SendKey(int networkHandle, bool isDown)
        {
            MMessagePacket frame = NetConnection.Frame(NetFrame.Key);
            frame.WriteBool(isDown);
            frame.WriteInt(networkHandle);
            MActor avatar = LocalAvatar();
            if (!MClient.SendToServer(frame) && avatar != null)
            {
                avatar.Server_HandleNetworkKeyInput(isDown, networkHandle);
            }
        }

        public static void Client_SendMouseUpdate()
        {
            Client_SendMouseUpdate(null);
        }

        /// <summary>
        /// Sends mouseYaw and mousePitch to the avatar's Server_HandleNetworkMouseUpdate (null: the
        /// local avatar; on a server of another process, the client's avatar).
        /// </summary>
        public static void Client_SendMouseUpdate(MActor avatar)
        {
            MMessagePacket frame = NetConnection.Frame(NetFrame.Mouse);
            frame.WriteFloat(mouseYaw);
            frame.WriteFloat(mousePitch);
            MActor target = avatar ?? LocalAvatar();
            if (!MClient.SendToServer(frame) && target != null)
            {
                target.Server_HandleNetworkMouseUpdate(mouseYaw, mousePitch);
            }
        }

        private static MActor LocalAvatar()
        {
            MNetworkClient local = MNetworkClient.ServerNetworkClient;
            return local != null ? local.ActorAvatar : null;
        }

        private static InputControl Find(int handle)
        {
            return handle >= 1 && handle <= controls.Count ? controls[handle - 1] : null;
        }
    }
}
