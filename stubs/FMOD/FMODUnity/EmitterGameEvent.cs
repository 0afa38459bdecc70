// Stand-in for FMODUnity.EmitterGameEvent (FMOD for Unity), written for this project: the game
// events an emitter can play or stop on.
namespace FMODUnity
{
    public enum EmitterGameEvent
    {
        None,
        ObjectStart,
        ObjectDestroy,
        TriggerEnter,
        TriggerExit,
        TriggerEnter2D,
        TriggerExit2D,
        CollisionEnter,
        CollisionExit,
        CollisionEnter2D,
        CollisionExit2D,
        ObjectEnable,
        ObjectDisable,
        MouseEnter,
        MouseExit,
        MouseDown,
        MouseUp
    }
}
