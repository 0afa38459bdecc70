// Stand-in for FMODUnity.EventNotFoundException (FMOD for Unity), written for this project.
namespace FMODUnity
{
    public class EventNotFoundException : System.Exception
    {
        public string Path;

        public EventNotFoundException(string path) : base("[FMOD] Event not found: '" + path + "'")
        {
            Path = path;
        }
    }
}
