// The host's part of the FMOD stand-in, written for this project and called only by start/ and the
// tests: what FMOD holds now, the buses with their volumes and the events playing with their
// parameters.
using System.Globalization;
using System.Linq;
using System.Text;
using FMOD.Studio;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>
        /// One line a bus the game found, e.g. <c>bus:/Master/Music 0.8</c>, then one an event
        /// playing, e.g. <c>event:/Bike/Engine playing RPM=1200 Speed=40</c>.
        /// </summary>
        public static string Sound()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var bus in MixerStrip.All.OrderBy(b => b.Key))
            {
                sb.Append(bus.Key).Append(' ').Append(Number(bus.Value.volume)).Append('\n');
            }
            EventInstance.Data.s_All.RemoveAll(d => d.released && d.state == PLAYBACK_STATE.STOPPED);
            foreach (EventInstance.Data e in EventInstance.Data.s_All.Where(d => d.state == PLAYBACK_STATE.PLAYING))
            {
                sb.Append(e.path).Append(" playing");
                foreach (var p in e.parameters.OrderBy(p => p.Key)) sb.Append(' ').Append(p.Key).Append('=').Append(Number(p.Value));
                sb.Append('\n');
            }
            return sb.ToString();
        }

        private static string Number(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
