/*
 * Forwards photo-mode UI actions (pose, dance) to the parent ShowRoomState and cycles environments
 * by pushing states named "s1", "s2" and so on onto the "ui" state machine.
 */
using Meltetor;
using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.Rendering;

namespace Meltetor
{
    public class PhotoAnimate : JMonoBehaviour
    {
        private ShowRoomState _showRoom;
        [SerializeField] private int _environmentCount = 2;
        private int _environmentIndex;
        void Start()
        {
            _showRoom = GetComponentInParent<ShowRoomState>();
        }

        public void NextPose()
        {
            _showRoom.NextPose();
        }

        public void NextEnvironment()
        {
            // Wraps around the count: with _environmentCount 2 and the index starting at 0, calls
            // push "s2", then "s1", then "s2" again.
            _environmentIndex = (_environmentIndex + 1) % _environmentCount;
            Manager<StateManager>.Instance.GetStateMachine("ui").PushState("s" + (_environmentIndex + 1));
        }

        public void Dance()
        {
            _showRoom.Dance();
        }
    }
}
