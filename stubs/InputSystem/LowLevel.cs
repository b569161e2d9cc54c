// Plain stand-in for the Unity Input System (UnityEngine.InputSystem.LowLevel, .Utilities): event pointers, listeners, read-only arrays.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.LowLevel
{
    public interface IInputEventTypeInfo
    {
        int typeStatic { get; }
    }

    public struct StateEvent : IInputEventTypeInfo
    {
        internal const int Type = 1;
        public int typeStatic => Type;
    }

    public struct DeltaStateEvent : IInputEventTypeInfo
    {
        internal const int Type = 2;
        public int typeStatic => Type;
    }

    /// <summary>
    /// Holds only an event type, with no device, time or state data as in the Input System. IsA is
    /// false on a default value, whose type is 0.
    /// </summary>
    public struct InputEventPtr
    {
        readonly int type;

        internal InputEventPtr(int type)
        {
            this.type = type;
        }

        public bool IsA<TOtherEvent>() where TOtherEvent : struct, IInputEventTypeInfo => type != 0 && default(TOtherEvent).typeStatic == type;
    }

    public struct InputEventListener
    {
        public static InputEventListener operator +(InputEventListener listener, Action<InputEventPtr, InputDevice> callback)
        {
            InputSystem.listeners.Add(callback);
            return listener;
        }

        public static InputEventListener operator -(InputEventListener listener, Action<InputEventPtr, InputDevice> callback)
        {
            InputSystem.listeners.Remove(callback);
            return listener;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IEnumerable<TValue>
    {
        readonly TValue[] items;

        internal ReadOnlyArray(TValue[] items)
        {
            this.items = items ?? Array.Empty<TValue>();
        }

        public int Count => items?.Length ?? 0;
        public TValue this[int index] => items[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(items ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
