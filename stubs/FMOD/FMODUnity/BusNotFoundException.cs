// Stand-in for FMODUnity.BusNotFoundException (FMOD for Unity), written for this project.
namespace FMODUnity
{
    public class BusNotFoundException : System.Exception
    {
        public BusNotFoundException(string path) : base("[FMOD] Bus not found '" + path + "'")
        {
        }
    }
}
