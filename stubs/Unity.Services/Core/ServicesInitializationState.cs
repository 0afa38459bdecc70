// Stand-in for Unity.Services.Core.ServicesInitializationState (Unity Gaming Services), written for
// this project.
namespace Unity.Services.Core
{
    internal enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }
}
