// Stand-in for DG.Tweening.Tweener (DOTween, by Demigiant), written for this project: a tween of one
// value, read by a getter when it starts and written by a setter on each tick.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }
}
