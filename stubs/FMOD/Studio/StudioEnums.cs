// Stand-in for FMOD.Studio.PLAYBACK_STATE and STOP_MODE (FMOD Studio API), written for this project.
namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }
}
