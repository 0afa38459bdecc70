// Stand-in for FMODUnity.EmitterGameEvent (FMOD for Unity), written for this project: the game
// events an emitter can play or stop on.
namespace FMODUnity
{
    public enum EmitterGameEvent
    {
        None,
        ObjectEnable,
        ObjectDisable
    }
}
