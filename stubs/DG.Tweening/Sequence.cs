// Stand-in for DG.Tweening.Sequence (DOTween, by Demigiant), written for this project: tweens,
// intervals and callbacks on one timeline of its own. Nested tweens are run by the sequence only;
// they start (read their start values) when the sequence reaches them. The sequence's own ease is
// always linear.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public double start;
            public int order;
            public Tween tween;
            public TweenCallback callback;
        }

        private readonly List<Item> m_Items = new List<Item>();
        private List<Item> m_Sorted;
        private int m_NextOrder;

        internal Sequence()
        {
            duration = 0f;
        }

        // ---- building (TweenSettingsExtensions) ----

        private bool CanAdd(Tween t)
        {
            if (startupDone)
            {
                Debug.LogWarning("DOTween: a Sequence can't be changed once it started");
                return false;
            }
            if (t == null || !t.active || t.sequenceParent != null || ReferenceEquals(t, this))
            {
                Debug.LogWarning("DOTween: the tween added to a Sequence is null, killed or already nested");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only appending is offered here; DOTween's own Sequence also has Prepend, Insert and
        /// Join, which this stub doesn't have.
        /// </summary>
        internal void AppendTween(Tween t)
        {
            if (!CanAdd(t)) return;
            t.sequenceParent = this;
            // Infinite loops become one loop inside a sequence.
            if (t.loops < 0) t.loops = 1;
            double start = duration;
            m_Items.Add(new Item { start = start, order = m_NextOrder++, tween = t });
            m_Sorted = null;
            duration = (float)Math.Max(duration, start + t.FullDuration);
        }

        internal void AddInterval(float interval)
        {
            if (startupDone) return;
            duration += Math.Max(0f, interval);
        }

        internal void AddCallback(double at, TweenCallback callback)
        {
            if (startupDone || callback == null) return;
            at = Math.Max(0.0, at);
            m_Items.Add(new Item { start = at, order = m_NextOrder++, callback = callback });
            m_Sorted = null;
            duration = (float)Math.Max(duration, at);
        }

        private List<Item> Sorted()
        {
            if (m_Sorted == null)
            {
                m_Sorted = new List<Item>(m_Items);
                m_Sorted.Sort((x, y) => x.start != y.start ? x.start.CompareTo(y.start) : x.order.CompareTo(y.order));
            }
            return m_Sorted;
        }

        // ---- running ----

        internal override bool Startup()
        {
            return !TargetDestroyed;
        }

        internal override void ApplyLoop(int loopIndex, double fromPosition, double toPosition, bool fromInclusive, bool internalCallbacks)
        {
            List<Item> items = Sorted();
            for (int i = 0; i < items.Count && active; i++)
            {
                Item item = items[i];
                if (item.callback != null)
                {
                    bool passed = fromInclusive ? item.start >= fromPosition : item.start > fromPosition;
                    if (internalCallbacks && passed && item.start <= toPosition) Fire(item.callback);
                    continue;
                }
                if (item.start > toPosition) continue;
                double end = item.start + item.tween.FullDuration;
                bool reached = fromInclusive ? end >= fromPosition : end > fromPosition;
                if (!reached) continue;
                item.tween.MoveTo(toPosition - item.start, internalCallbacks, internalCallbacks);
            }
        }

        internal override void BeginLoop(int loopIndex)
        {
            RewindValues();
        }

        internal override void RewindValues()
        {
            List<Item> items = Sorted();
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Tween t = items[i].tween;
                if (t != null && t.active && t.startupDone) t.GoBack(0.0);
            }
        }

        internal override void KillChildren()
        {
            foreach (Item item in m_Items)
            {
                if (item.tween != null) item.tween.KillSilently();
            }
        }
    }
}
