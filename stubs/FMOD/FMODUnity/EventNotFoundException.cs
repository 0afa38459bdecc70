// Stand-in for FMODUnity.EventNotFoundException (FMOD for Unity), written for this project.
namespace FMODUnity
{
    internal class EventNotFoundException : System.Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: '" + path + "'")
        {
        }
    }
}
