using System;
using UnityEngine;

namespace Robo
{
    /// <summary>
    /// Player settings.
    /// </summary>
    static public class GameSettings
    {
        /// <summary>
        /// Setting properties.
        /// </summary>
        static public readonly Properties properties = new Properties();

        public class Properties
        {
            /// <summary>
            /// The tests reset to these defaults: vSync 1, frame rate -1, antialiasing 4.
            /// </summary>
            public readonly Int32Setting vSyncCount = new Int32Setting(1);
            public readonly Int32Setting frameRateTarget = new Int32Setting(-1);
            public readonly Int32Setting antialiasing = new Int32Setting(4);

            internal Properties()
            {
                // applied before any other listener, so the frame budget reads the new count
                vSyncCount.OnValueChanged += (count) => QualitySettings.vSyncCount = count;
            }
        }
    }

    /// <summary>
    /// Integer setting.
    /// </summary>
    public class Int32Setting
    {
        private Int32 m_Value;

        /// <summary>
        /// Raised with the new value when the value is set.
        /// </summary>
        public event Action<Int32> OnValueChanged;

        /// <summary>
        /// The default is stored without raising OnValueChanged.
        /// </summary>
        public Int32Setting(Int32 inDefault)
        {
            m_Value = inDefault;
        }

        public Int32 Value
        {
            get { return m_Value; }
            // The event fires on every set, even when the value is unchanged, so setting a value
            // applies it again. Listeners run in the order they subscribed.
            set
            {
                m_Value = value;
                OnValueChanged?.Invoke(value);
            }
        }
    }
}
