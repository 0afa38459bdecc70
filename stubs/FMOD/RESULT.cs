// Stand-in for FMOD.RESULT (FMOD Engine API), written for this project: the result codes the
// stand-in's calls return.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM
    }
}
