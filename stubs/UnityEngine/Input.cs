// Stand-in for Unity's Input System: an asset of named actions whose pressed state and value are
// set from outside (the example plays the keyboard and mouse through SetPressed and SetValue).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputDevice { }
    public class Keyboard : InputDevice { }
    public class Mouse : InputDevice { }

    public class InputControl
    {
        public InputControl(InputDevice device) => this.device = device;
        public InputDevice device { get; }
    }

    public class InputAction
    {
        private readonly InputControl _control;
        private object _value;
        private bool _pressed;
        private int _pressedFrame = -1;

        public InputAction(string name, InputDevice device)
        {
            this.name = name;
            _control = new InputControl(device);
        }

        public string name { get; }
        public InputControl activeControl => _pressed || _value != null ? _control : null;

        public T ReadValue<T>() where T : struct => _value is T value ? value : default;
        public bool IsPressed() => _pressed;

        /// <summary>True on the first frame after the press only.</summary>
        public bool WasPressedThisFrame() => _pressedFrame == Time.frameCount;

        public void SetPressed(bool pressed)
        {
            if (pressed && !_pressed) _pressedFrame = Time.frameCount + 1;
            _pressed = pressed;
        }

        public void SetValue(object value) => _value = value;
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputAction> _actions = new();

        public InputAction this[string actionNameOrId] =>
            _actions.FirstOrDefault(a => a.name == actionNameOrId) ?? throw new KeyNotFoundException(actionNameOrId);

        public void AddAction(InputAction action) => _actions.Add(action);
    }
}
