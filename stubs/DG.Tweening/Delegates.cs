// Stand-in for the delegates of DOTween (DG.Tweening, by Demigiant), written for this project.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    namespace Core
    {
        public delegate T DOGetter<out T>();

        public delegate void DOSetter<in T>(T pNewValue);
    }
}
