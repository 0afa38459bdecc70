// Stand-in for FMOD.VECTOR and FMOD.ATTRIBUTES_3D (FMOD Engine API), written for this project:
// plain, the 3D position of a sound.
namespace FMOD
{
    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }
}
