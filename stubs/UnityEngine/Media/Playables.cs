// Stand-in for UnityEngine.Playables (PlayableGraph, Playable and their enums) and
// the animation playables of UnityEngine.Animations (Unity engine), written for this project:
// plain, the graphs hold their nodes, speeds and times; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Hold = 0,
        None = 2
    }

    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3
    }

    internal enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    /// <summary>The data of one node; the Playable structs are handles to it.</summary>
    internal sealed class PlayableNode
    {
        public PlayableGraph.Data graph;
        public double speed = 1.0;
        public double time;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public readonly List<float> weights = new List<float>();

        public void SetInputCount(int count)
        {
            while (inputs.Count < count)
            {
                inputs.Add(null);
                weights.Add(0f);
            }
            while (inputs.Count > count)
            {
                inputs.RemoveAt(inputs.Count - 1);
                weights.RemoveAt(weights.Count - 1);
            }
        }
    }

    public struct Playable : IEquatable<Playable>
    {
        internal PlayableNode m_Node;

        internal Playable(PlayableNode node) { m_Node = node; }

        internal static Playable Null { get { return new Playable(null); } }

        internal static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            Playable p = new Playable(graph.AddNode());
            if (p.m_Node != null) p.m_Node.SetInputCount(inputCount);
            return p;
        }

        public void SetSpeed(double value) { if (m_Node != null) m_Node.speed = value; }

        internal void SetInputWeight(int inputIndex, float weight)
        {
            if (m_Node == null || inputIndex < 0) return;
            if (inputIndex >= m_Node.weights.Count) m_Node.SetInputCount(inputIndex + 1);
            m_Node.weights[inputIndex] = weight;
        }

        public bool Equals(Playable other) { return ReferenceEquals(m_Node, other.m_Node); }
        public override bool Equals(object obj) { return obj is Playable && Equals((Playable)obj); }
        public override int GetHashCode() { return m_Node == null ? 0 : m_Node.GetHashCode(); }
    }

    public struct PlayableGraph
    {
        internal sealed class Data
        {
            public string name;
            public bool playing;
            public DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
            public readonly List<PlayableNode> nodes = new List<PlayableNode>();
            public readonly List<Output> outputs = new List<Output>();
        }

        internal sealed class Output
        {
            public string name;
            public Object target;
            public PlayableNode source;
        }

        internal readonly Data m_Data;

        internal PlayableGraph(Data data) { m_Data = data; }

        public static PlayableGraph Create(string name) { return new PlayableGraph(new Data { name = name }); }

        internal PlayableNode AddNode()
        {
            if (m_Data == null) return null;
            PlayableNode n = new PlayableNode { graph = m_Data };
            m_Data.nodes.Add(n);
            return n;
        }

        internal int AddOutput(string name, Object target)
        {
            if (m_Data == null) return -1;
            m_Data.outputs.Add(new Output { name = name, target = target });
            return m_Data.outputs.Count - 1;
        }

        public bool IsValid() { return m_Data != null; }

        /// <summary>
        /// Only sets playing, which nothing here reads, so node times move only when Evaluate is
        /// called; in Unity, Play makes the graph update by itself each frame under its time update
        /// mode.
        /// </summary>
        public void Play() { if (IsValid()) m_Data.playing = true; }

        /// <summary>Advances the nodes of the graph by deltaTime at their speed.</summary>
        public void Evaluate() { Evaluate(0f); }

        public void Evaluate(float deltaTime)
        {
            if (!IsValid()) return;
            // Every node in the graph advances, whether or not it reaches an output, and playing
            // is ignored; Unity evaluates the graph through its outputs and applies the result to
            // their targets.
            foreach (PlayableNode n in m_Data.nodes)
            {
                n.time += deltaTime * n.speed;
            }
        }

        /// <summary>
        /// The stored mode is never read here, so it changes nothing about how Evaluate advances
        /// time.
        /// </summary>
        public void SetTimeUpdateMode(DirectorUpdateMode value) { if (IsValid()) m_Data.updateMode = value; }

        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            if (source.m_Node == null || destination.m_Node == null || destinationInputPort < 0) return false;
            if (destinationInputPort >= destination.m_Node.inputs.Count) destination.m_Node.SetInputCount(destinationInputPort + 1);
            destination.m_Node.inputs[destinationInputPort] = source.m_Node;
            return true;
        }

        public void Disconnect(Playable input, int inputPort)
        {
            if (input.m_Node != null && inputPort >= 0 && inputPort < input.m_Node.inputs.Count) input.m_Node.inputs[inputPort] = null;
        }

        public Playable GetRootPlayable(int index)
        {
            List<PlayableNode> roots = IsValid() ? Roots() : new List<PlayableNode>();
            return index >= 0 && index < roots.Count ? new Playable(roots[index]) : Playable.Null;
        }

        /// <summary>The nodes that feed no other node.</summary>
        private List<PlayableNode> Roots()
        {
            List<PlayableNode> result = new List<PlayableNode>();
            foreach (PlayableNode n in m_Data.nodes)
            {
                if (result.Contains(n)) continue;
                bool fed = false;
                foreach (PlayableNode other in m_Data.nodes)
                {
                    if (other.inputs.Contains(n)) fed = true;
                }
                if (!fed) result.Add(n);
            }
            return result;
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationMixerPlayable
    {
        internal Playable m_Playable;

        /// <summary>
        /// normalizeWeights is ignored here; in Unity, true makes the mixer normalize its input
        /// weights.
        /// </summary>
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0, bool normalizeWeights = false)
        {
            return new AnimationMixerPlayable { m_Playable = Playable.Create(graph, inputCount) };
        }

        public void SetInputWeight(int inputIndex, float weight) { m_Playable.SetInputWeight(inputIndex, weight); }

        public static implicit operator Playable(AnimationMixerPlayable playable) { return playable.m_Playable; }
    }

    public struct AnimationClipPlayable
    {
        internal Playable m_Playable;

        public AnimationClip clip { get; private set; }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            return new AnimationClipPlayable { m_Playable = Playable.Create(graph), clip = clip };
        }

        public static implicit operator Playable(AnimationClipPlayable playable) { return playable.m_Playable; }
    }

    public struct AnimationPlayableOutput
    {
        internal PlayableGraph m_Graph;
        internal int m_Index;

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            return new AnimationPlayableOutput { m_Graph = graph, m_Index = graph.AddOutput(name, target) };
        }

        private PlayableGraph.Output Data
        {
            get
            {
                PlayableGraph.Data d = m_Graph.m_Data;
                return d != null && m_Index >= 0 && m_Index < d.outputs.Count ? d.outputs[m_Index] : null;
            }
        }

        public void SetSourcePlayable(Playable value) { PlayableGraph.Output o = Data; if (o != null) o.source = value.m_Node; }
    }
}
