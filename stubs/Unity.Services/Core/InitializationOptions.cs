// Stand-in for Unity.Services.Core.InitializationOptions (Unity Gaming Services), written for this
// project: plain, holds the options given to UnityServices.InitializeAsync.
using System.Collections.Generic;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public InitializationOptions SetOption(string key, string value) { Values[key] = value; return this; }

        public InitializationOptions SetOption(string key, int value) { Values[key] = value; return this; }

        public InitializationOptions SetOption(string key, float value) { Values[key] = value; return this; }

        public InitializationOptions SetOption(string key, bool value) { Values[key] = value; return this; }

        public bool TryGetOption(string key, out string value)
        {
            object o;
            value = Values.TryGetValue(key, out o) ? o as string : null;
            return value != null;
        }
    }
}
