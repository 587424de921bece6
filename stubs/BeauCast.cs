// Small working replacement for BeauCast (the maker's messaging library): typed messages, broadcast at once.
using System;
using System.Collections.Generic;

namespace BeauCast
{
    static public class MsgType
    {
        static public MsgType<T> Declare<T>(string inName)
        {
            return new MsgType<T>();
        }
    }

    /// <summary>
    /// Message type carrying a value of T. Every broadcast here is forced and immediate.
    /// </summary>
    public class MsgType<T>
    {
        public MsgType<T> Force()
        {
            return this;
        }

        public MsgType<T> Immediate()
        {
            return this;
        }

        public MsgType<T> Editor(string inPath)
        {
            return this;
        }
    }

    public class Messenger
    {
        static public Messenger Root { get; } = new Messenger();

        private readonly Dictionary<object, Delegate> m_Listeners = new Dictionary<object, Delegate>();

        public void Listen<T>(MsgType<T> inType, Action<T> inListener)
        {
            m_Listeners.TryGetValue(inType, out Delegate listeners);
            m_Listeners[inType] = Delegate.Combine(listeners, inListener);
        }

        /// <summary>
        /// Calls each listener of the type at once.
        /// </summary>
        public void Broadcast<T>(MsgType<T> inType, T inValue)
        {
            if (m_Listeners.TryGetValue(inType, out Delegate listeners))
                ((Action<T>) listeners)(inValue);
        }
    }
}
