// Stand-in for UnityEngine.InputSystem.Utilities.ReadOnlyArray (Input System package), written for
// this project: a read-only view of an array (the game only passes one on).
namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue>
    {
        private readonly TValue[] m_Array;

        internal ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
        }
    }
}
