// Small working replacement for Beaudio (the maker's audio engine): nothing loads here, and each bus's spatial
// amount is kept where it can be read back.
using System.Collections;
using System.Collections.Generic;

namespace Beaudio
{
    static public class AudioEngine
    {
        /// <summary>
        /// Waits for the engine to finish loading; nothing loads here.
        /// </summary>
        static public IEnumerator WaitToFinishLoading(bool inOption)
        {
            yield break;
        }

        static public class Settings
        {
            static private readonly Dictionary<int, float> s_Spatial = new Dictionary<int, float>();

            static public void SetSpatial(int inBusId, float inAmount)
            {
                s_Spatial[inBusId] = inAmount;
            }

            static public float GetSpatial(int inBusId)
            {
                return s_Spatial.TryGetValue(inBusId, out float amount) ? amount : 0;
            }
        }
    }
}
