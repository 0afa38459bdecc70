// Stand-in for UnityEngine.Playables (PlayableGraph, Playable, PlayableAsset and their enums) and
// the animation playables of UnityEngine.Animations (Unity engine), written for this project:
// plain, the graphs hold their nodes, speeds and times; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }

    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3
    }

    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
        Delayed = 2
    }

    /// <summary>The data of one node; the Playable structs are handles to it.</summary>
    internal sealed class PlayableNode
    {
        public PlayableGraph.Data graph;
        public double speed = 1.0;
        public double time;
        public double duration = double.MaxValue;
        public PlayState state = PlayState.Playing;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public readonly List<float> weights = new List<float>();
        public AnimationClip clip;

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

    public interface IPlayable
    {
        Playable GetPlayable();
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        internal PlayableNode m_Node;

        internal Playable(PlayableNode node) { m_Node = node; }

        public static Playable Null { get { return new Playable(null); } }

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            Playable p = new Playable(graph.AddNode());
            if (p.m_Node != null) p.m_Node.SetInputCount(inputCount);
            return p;
        }

        public Playable GetPlayable() { return this; }

        public bool IsValid() { return m_Node != null && m_Node.graph != null && m_Node.graph.valid; }

        public PlayableGraph GetGraph() { return new PlayableGraph(m_Node == null ? null : m_Node.graph); }

        public void SetSpeed(double value) { if (m_Node != null) m_Node.speed = value; }
        public double GetSpeed() { return m_Node == null ? 0.0 : m_Node.speed; }
        public void SetTime(double value) { if (m_Node != null) m_Node.time = value; }
        public double GetTime() { return m_Node == null ? 0.0 : m_Node.time; }
        public void SetDuration(double value) { if (m_Node != null) m_Node.duration = value; }
        public double GetDuration() { return m_Node == null ? 0.0 : m_Node.duration; }
        public PlayState GetPlayState() { return m_Node == null ? PlayState.Paused : m_Node.state; }
        public void Play() { if (m_Node != null) m_Node.state = PlayState.Playing; }
        public void Pause() { if (m_Node != null) m_Node.state = PlayState.Paused; }
        public bool IsDone() { return m_Node != null && m_Node.time >= m_Node.duration; }
        public int GetInputCount() { return m_Node == null ? 0 : m_Node.inputs.Count; }
        public void SetInputCount(int value) { if (m_Node != null) m_Node.SetInputCount(value); }
        public Playable GetInput(int inputPort) { return m_Node == null || inputPort < 0 || inputPort >= m_Node.inputs.Count ? Null : new Playable(m_Node.inputs[inputPort]); }
        public float GetInputWeight(int inputIndex) { return m_Node == null || inputIndex < 0 || inputIndex >= m_Node.weights.Count ? 0f : m_Node.weights[inputIndex]; }

        public void SetInputWeight(int inputIndex, float weight)
        {
            if (m_Node == null || inputIndex < 0) return;
            if (inputIndex >= m_Node.weights.Count) m_Node.SetInputCount(inputIndex + 1);
            m_Node.weights[inputIndex] = weight;
        }

        public bool Equals(Playable other) { return ReferenceEquals(m_Node, other.m_Node); }
        public override bool Equals(object obj) { return obj is Playable && Equals((Playable)obj); }
        public override int GetHashCode() { return m_Node == null ? 0 : m_Node.GetHashCode(); }
    }

    public struct PlayableOutput
    {
        internal PlayableGraph.Data m_Graph;
        internal int m_Index;

        public bool IsOutputValid() { return m_Graph != null && m_Graph.valid && m_Index >= 0 && m_Index < m_Graph.outputs.Count; }

        public static PlayableOutput Null { get { return new PlayableOutput { m_Index = -1 }; } }
    }

    public struct PlayableGraph
    {
        internal sealed class Data
        {
            public string name;
            public bool valid = true;
            public bool playing;
            public DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
            public readonly List<PlayableNode> nodes = new List<PlayableNode>();
            public readonly List<PlayableNode> roots = new List<PlayableNode>();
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

        public static PlayableGraph Create() { return Create(null); }

        public static PlayableGraph Create(string name) { return new PlayableGraph(new Data { name = name }); }

        internal PlayableNode AddNode()
        {
            if (m_Data == null || !m_Data.valid) return null;
            PlayableNode n = new PlayableNode { graph = m_Data };
            m_Data.nodes.Add(n);
            return n;
        }

        internal int AddOutput(string name, Object target)
        {
            if (m_Data == null || !m_Data.valid) return -1;
            m_Data.outputs.Add(new Output { name = name, target = target });
            return m_Data.outputs.Count - 1;
        }

        public bool IsValid() { return m_Data != null && m_Data.valid; }

        public bool IsPlaying() { return IsValid() && m_Data.playing; }

        public bool IsDone()
        {
            if (!IsValid()) return true;
            foreach (PlayableNode n in m_Data.roots)
            {
                if (n.time < n.duration) return false;
            }
            return true;
        }

        public string GetEditorName() { return m_Data == null ? null : m_Data.name; }

        public void Play() { if (IsValid()) m_Data.playing = true; }

        public void Stop() { if (IsValid()) m_Data.playing = false; }

        /// <summary>Advances the playing nodes of the graph by deltaTime at their speed.</summary>
        public void Evaluate() { Evaluate(0f); }

        public void Evaluate(float deltaTime)
        {
            if (!IsValid()) return;
            foreach (PlayableNode n in m_Data.nodes)
            {
                if (n.state == PlayState.Playing) n.time += deltaTime * n.speed;
            }
        }

        public void Destroy()
        {
            if (m_Data == null) return;
            m_Data.valid = false;
            m_Data.playing = false;
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value) { if (IsValid()) m_Data.updateMode = value; }

        public DirectorUpdateMode GetTimeUpdateMode() { return IsValid() ? m_Data.updateMode : DirectorUpdateMode.GameTime; }

        public int GetPlayableCount() { return IsValid() ? m_Data.nodes.Count : 0; }

        public int GetRootPlayableCount() { return IsValid() ? Roots().Count : 0; }

        public Playable GetRootPlayable(int index)
        {
            List<PlayableNode> roots = IsValid() ? Roots() : new List<PlayableNode>();
            return index >= 0 && index < roots.Count ? new Playable(roots[index]) : Playable.Null;
        }

        /// <summary>The nodes that feed no other node.</summary>
        private List<PlayableNode> Roots()
        {
            List<PlayableNode> result = new List<PlayableNode>(m_Data.roots);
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

        public int GetOutputCount() { return IsValid() ? m_Data.outputs.Count : 0; }

        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            if (!source.IsValid() || !destination.IsValid() || destinationInputPort < 0) return false;
            if (destinationInputPort >= destination.m_Node.inputs.Count) destination.m_Node.SetInputCount(destinationInputPort + 1);
            destination.m_Node.inputs[destinationInputPort] = source.m_Node;
            return true;
        }

        public void Disconnect(Playable input, int inputPort)
        {
            if (input.IsValid() && inputPort >= 0 && inputPort < input.m_Node.inputs.Count) input.m_Node.inputs[inputPort] = null;
        }

        /// <summary>Makes node the graph's first root (a director's timeline).</summary>
        internal Playable AddRoot()
        {
            PlayableNode n = AddNode();
            if (n != null) m_Data.roots.Insert(0, n);
            return new Playable(n);
        }
    }

    /// <summary>An asset a director plays; duration in seconds (endless unless a subclass says).</summary>
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration { get { return double.PositiveInfinity; } }

        public virtual Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Create(graph); }
    }

    public interface IPlayableAsset
    {
        double duration { get; }

        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationMixerPlayable : IPlayable
    {
        internal Playable m_Playable;

        public static AnimationMixerPlayable Null { get { return new AnimationMixerPlayable { m_Playable = Playable.Null }; } }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0, bool normalizeWeights = false)
        {
            return new AnimationMixerPlayable { m_Playable = Playable.Create(graph, inputCount) };
        }

        public Playable GetPlayable() { return m_Playable; }

        public bool IsValid() { return m_Playable.IsValid(); }
        public int GetInputCount() { return m_Playable.GetInputCount(); }
        public void SetInputCount(int value) { m_Playable.SetInputCount(value); }
        public float GetInputWeight(int inputIndex) { return m_Playable.GetInputWeight(inputIndex); }
        public void SetInputWeight(int inputIndex, float weight) { m_Playable.SetInputWeight(inputIndex, weight); }
        public Playable GetInput(int inputPort) { return m_Playable.GetInput(inputPort); }
        public void SetSpeed(double value) { m_Playable.SetSpeed(value); }
        public double GetSpeed() { return m_Playable.GetSpeed(); }
        public void SetTime(double value) { m_Playable.SetTime(value); }
        public double GetTime() { return m_Playable.GetTime(); }

        public static implicit operator Playable(AnimationMixerPlayable playable) { return playable.m_Playable; }

        public static explicit operator AnimationMixerPlayable(Playable playable) { return new AnimationMixerPlayable { m_Playable = playable }; }
    }

    public struct AnimationClipPlayable : IPlayable
    {
        internal Playable m_Playable;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            Playable p = Playable.Create(graph);
            if (p.m_Node != null)
            {
                p.m_Node.clip = clip;
                if (clip != null) p.m_Node.duration = clip.length;
            }
            return new AnimationClipPlayable { m_Playable = p };
        }

        public Playable GetPlayable() { return m_Playable; }

        public bool IsValid() { return m_Playable.IsValid(); }
        public AnimationClip GetAnimationClip() { return m_Playable.m_Node == null ? null : m_Playable.m_Node.clip; }
        public void SetSpeed(double value) { m_Playable.SetSpeed(value); }
        public double GetSpeed() { return m_Playable.GetSpeed(); }
        public void SetTime(double value) { m_Playable.SetTime(value); }
        public double GetTime() { return m_Playable.GetTime(); }
        public void SetDuration(double value) { m_Playable.SetDuration(value); }

        public static implicit operator Playable(AnimationClipPlayable playable) { return playable.m_Playable; }

        public static explicit operator AnimationClipPlayable(Playable playable) { return new AnimationClipPlayable { m_Playable = playable }; }
    }

    public struct AnimationPlayableOutput
    {
        internal PlayableGraph m_Graph;
        internal int m_Index;

        public static AnimationPlayableOutput Null { get { return new AnimationPlayableOutput { m_Index = -1 }; } }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            return new AnimationPlayableOutput { m_Graph = graph, m_Index = graph.AddOutput(name, target) };
        }

        private PlayableGraph.Output Data
        {
            get
            {
                PlayableGraph.Data d = m_Graph.m_Data;
                return d != null && d.valid && m_Index >= 0 && m_Index < d.outputs.Count ? d.outputs[m_Index] : null;
            }
        }

        public bool IsOutputValid() { return Data != null; }

        public Animator GetTarget() { PlayableGraph.Output o = Data; return o == null ? null : o.target as Animator; }

        public void SetTarget(Animator value) { PlayableGraph.Output o = Data; if (o != null) o.target = value; }

        public void SetSourcePlayable(Playable value) { PlayableGraph.Output o = Data; if (o != null) o.source = value.m_Node; }

        public Playable GetSourcePlayable() { PlayableGraph.Output o = Data; return o == null ? Playable.Null : new Playable(o.source); }

        public static implicit operator PlayableOutput(AnimationPlayableOutput output) { return new PlayableOutput { m_Graph = output.m_Graph.m_Data, m_Index = output.m_Index }; }
    }
}
