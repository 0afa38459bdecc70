// Stand-in for FMOD.Studio.PLAYBACK_STATE (FMOD Studio API), written for this project.
namespace FMOD.Studio
{
    internal enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }
}
