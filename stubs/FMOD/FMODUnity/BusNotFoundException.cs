// Stand-in for FMODUnity.BusNotFoundException and VCANotFoundException (FMOD for Unity), written for
// this project.
namespace FMODUnity
{
    public class BusNotFoundException : System.Exception
    {
        public string Path;

        public BusNotFoundException(string path) : base("[FMOD] Bus not found '" + path + "'")
        {
            Path = path;
        }
    }

    public class VCANotFoundException : System.Exception
    {
        public string Path;

        public VCANotFoundException(string path) : base("[FMOD] VCA not found '" + path + "'")
        {
            Path = path;
        }
    }
}
