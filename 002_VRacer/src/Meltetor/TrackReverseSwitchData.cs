/*
 * Asset with rules that show or hide individual track renderers. Process hides matching renderers
 * when neon is on, and ProcessReverse shows forward- or reverse-tagged renderers according to
 * direction. Renderers that match no rule are left as they are.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor
{
    [CreateAssetMenu(fileName = "TrackReverseSwitchData", menuName = "Meltetor/TrackReverseSwitchData")]
    public class TrackReverseSwitchData : ScriptableObject
    {
        public string forwardTag = "_Forward";
        public string reverseTag = "_Reverse";

        public List<Shader> shadersToHideInNeon;

        public List<string> toHideInNeon;

        public void Process(Renderer r, bool neon)
        {
            if (r.sharedMaterial == null)
            {
                return;
            }

            // The shader list is checked first. The name list then matches case-insensitive
            // substrings, so "lamp" matches "StreetLamp_01", and the first match wins.
            if (shadersToHideInNeon.Contains(r.sharedMaterial.shader))
            {
                r.enabled = !neon;
                return;
            }

            foreach (string p in toHideInNeon)
            {
                if (r.name.ToLower().Contains(p.ToLower()))
                {

                    r.enabled = !neon;
                    return;
                }
            }
        }

        public void ProcessReverse(Renderer r, bool reverse)
        {
            // A case-sensitive check in which the forward tag wins when a name contains both tags.
            if (r.name.Contains(forwardTag))
            {
                r.enabled = !reverse;

                return;
            }

            if (r.name.Contains(reverseTag))
            {
                r.enabled = reverse;

                return;
            }
        }
    }
}
