// Stand-in for Unity's Input System package (UnityEngine.InputSystem, .UI): named actions whose
// started/performed/canceled events the host raises, with a value, as a device would.
using System;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            internal object value;
            public InputAction action { get; internal set; }
            public T ReadValue<T>() where T : struct =>
                value == null ? default : value is T t ? t : (T)Convert.ChangeType(value, typeof(T));
        }

        bool inProgress;

        public string name { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null) { this.name = name; }

        public void Enable() => enabled = true;
        public void Disable()
        {
            if (inProgress) Cancel();
            enabled = false;
        }

        /// <summary>Host: actuates the action with a value (a Vector2 for a stick, 1f for a button):
        /// started if it was at rest, then performed. A disabled action ignores it.</summary>
        public void Perform(object value)
        {
            if (!enabled) return;
            var ctx = new CallbackContext { action = this, value = value };
            if (!inProgress) { inProgress = true; started?.Invoke(ctx); }
            performed?.Invoke(ctx);
        }

        /// <summary>Host: releases the action (canceled, with the default value).</summary>
        public void Cancel()
        {
            if (!enabled) return;
            inProgress = false;
            canceled?.Invoke(new CallbackContext { action = this });
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour { }
}
