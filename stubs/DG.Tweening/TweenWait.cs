// Part of the stand-in for DOTween (DG.Tweening, by Demigiant), written for this project: what
// WaitForCompletion returns; the engine's coroutines step it once a frame until the tween is done.
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class TweenWait : YieldInstruction, IEnumerator
    {
        private readonly Tween m_Tween;

        internal TweenWait(Tween tween) { m_Tween = tween; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return m_Tween != null && m_Tween.active && !m_Tween.isComplete;
        }

        public void Reset() { }
    }
}
