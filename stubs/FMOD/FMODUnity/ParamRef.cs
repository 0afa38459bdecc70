// Stand-in for FMODUnity.ParamRef (FMOD for Unity), written for this project: an emitter's initial
// parameter value.
namespace FMODUnity
{
    [System.Serializable]
    public class ParamRef
    {
        public string Name;
        public float Value;
    }
}
