using UnityEngine;

namespace Meltetor
{
    /// <summary>
    /// The showroom around the pilot: its animator plays one of poseCount poses, NextPose moves to
    /// the next one and Dance starts the dance.
    /// </summary>
    public class ShowRoomState : JMonoBehaviour
    {
        public Animator pilot;
        public int poseCount = 1;

        private int _pose;

        public void NextPose()
        {
            _pose = (_pose + 1) % Mathf.Max(1, poseCount);
            if (pilot)
            {
                pilot.SetBool("dance", false);
                pilot.SetInteger("pose", _pose);
            }
        }

        public void Dance()
        {
            if (pilot)
            {
                pilot.SetBool("dance", true);
            }
        }
    }
}
