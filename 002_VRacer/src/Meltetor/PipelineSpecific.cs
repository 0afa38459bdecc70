/*
 * Keeps or removes scene objects depending on whether the settings target the high-resolution
 * pipeline. Each instance is tagged LowRes or HiRes. On enable, `Refresh` compares the tag with
 * the settings, and HiRes objects additionally need the `windows` flag. Valid objects refresh
 * their nested `PipelineSpecific` children; invalid ones are destroyed, or deactivated, while
 * playing. The static `ActivatePipeline` and the simulate methods switch every instance in the
 * scene at once.
 */
using UnityEngine;

namespace Meltetor  
{
    public class PipelineSpecific : JMonoBehaviour
    {
        public enum Pipeline
        {
            LowRes,
            HiRes
        }

        public Pipeline pipeline;
        /// <summary>
        /// When an object is invalid during play, destroy it instead of only deactivating it.
        /// </summary>
        public bool destroy = true;

        [Header("HiRes Settings")]
        public bool windows = true;
        /// <summary>
        /// Read only by `SimulatePS5`; `Refresh` checks `windows` alone.
        /// </summary>
        public bool ps5 = true;

        public void OnEnable()
        {
            Refresh();
        }

        void SimulatePS5()
        {
            // Passing true includes inactive objects, so hidden ones can be switched back on.
            var items = FindObjectsOfType<PipelineSpecific>(true);
            foreach(var item in items)
            {
                item.gameObject.SetActive(item.pipeline == Pipeline.HiRes && item.ps5);
            }
        }

        void SimulatePCVR()
        {
            var items = FindObjectsOfType<PipelineSpecific>(true);
            foreach(var item in items)
            {
                item.gameObject.SetActive(item.pipeline == Pipeline.HiRes && item.windows);
            }
        }

        void Low()
        {
            ActivatePipeline(Pipeline.LowRes);
        }

        void High()
        {
            ActivatePipeline(Pipeline.HiRes);
        }

        public static void ActivatePipeline(Pipeline pipeline)
        {
            var items = FindObjectsOfType<PipelineSpecific>(true);
            foreach(var item in items)
            {
                item.gameObject.SetActive(item.pipeline == pipeline);
            }
        }

        public void Refresh()
        {
            var settingsPipeline = Globals.Settings.target.hires ? Pipeline.HiRes : Pipeline.LowRes;
            // Example: a HiRes object with hires enabled in the settings but `windows` false ends
            // up invalid.
            bool valid = settingsPipeline == pipeline;

            if(valid && settingsPipeline == Pipeline.HiRes && !windows)
                valid = false;

            gameObject.SetActive(valid);

            if(Application.isPlaying && !valid)
            {
                if(destroy) Destroy(gameObject);
                else gameObject.SetActive(false);
            }
            else
            {
                //refresh any children, eventually self destroy
                var specifics = GetComponentsInChildren<PipelineSpecific>(true);
                foreach(var spc in specifics)
                {
                    if(spc.transform != transform)
                        spc.Refresh();
                }
            }
        }
    }
}
