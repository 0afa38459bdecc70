// Stand-in for FMODUnity.EventReference (FMOD for Unity), written for this project: names an FMOD
// event by GUID or path ("event:/..."); null when it has neither.
using System;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public Guid Guid;
        public string Path;

        public bool IsNull { get { return Guid == Guid.Empty && string.IsNullOrEmpty(Path); } }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
        }
    }
}
