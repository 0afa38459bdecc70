// Stand-in for Cinemachine.CinemachineBlendDefinition (Cinemachine 2), written for this project:
// plain, holds the values; the brain of this stand-in always cuts.
namespace Cinemachine
{
    [System.Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style
        {
            Cut,
            EaseInOut,
            EaseIn,
            EaseOut,
            HardIn,
            HardOut,
            Linear,
            Custom
        }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
        }

        public float BlendTime { get { return m_Style == Style.Cut ? 0f : m_Time; } }
    }
}
