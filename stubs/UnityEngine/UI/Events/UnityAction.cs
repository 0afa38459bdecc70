// Stand-in for UnityEngine.Events.UnityAction delegates (Unity engine), written for this project.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
