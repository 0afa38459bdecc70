/*
 * Debug panel that flips rendering and performance settings at runtime and reports them. Start
 * groups every enabled renderer that has a shared material by its shader. It then clones the
 * toggle template once per shader, labels it with the renderer count and the shader name, and uses
 * it to switch that group on or off. Update writes the URP MSAA sample count, the OVR maximum
 * dynamic resolution scale and the sharpen type into the feedback text every frame. Each public
 * Toggle method either flips one setting between two values or cycles through a list.
 */
using Meltetor.StateMachines;
using Meltetor.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Meltetor
{
    public class InGameDebugWindow : DebugUI
    {
        public TextMeshProUGUI feedback;
        public Toggle template;
        public Transform container;

        private OVRManager _mgr;
        private UniversalRenderPipelineAsset _urp;

        public List<OVRPlugin.LayerSharpenType> sharpen;

        /// <summary>
        /// Built once in Start from the renderers that exist at that time; renderers created later
        /// are not tracked.
        /// </summary>
        private Dictionary<Shader, List<Renderer>> _map = new Dictionary<Shader, List<Renderer>>();

        void Start()
        {
            _urp = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            _mgr = GameObject.FindObjectOfType<OVRManager>();
            foreach (var r in FindObjectsOfType<Renderer>())
            {
                if (r.sharedMaterial != null && r.enabled)
                {
                    var s = r.sharedMaterial.shader;
                    if(!_map.TryGetValue(s, out List<Renderer> l))
                    {
                        l = new List<Renderer>();
                        _map[s] = l;
                    }

                    l.Add(r);
                }
            }

            foreach(var pair in _map)
            {

                var t = Instantiate(template, container);
                t.isOn = true;
                // The renderer list is looked up by shader when the toggle changes, and each
                // renderer's name is logged when its group is turned back on.
                t.onValueChanged.AddListener((bool x) =>
                {
                    foreach (var r in _map[pair.Key])
                    {
                        r.enabled = x;
                        if(x)
                        {
                            JLog(r.name);
                        }
                    }
                });
                Destroy(t.GetComponentInChildren<LocalizedText>());
                // Label format is count then shader name, for example "12 - Standard".
                t.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("{0} - {1}", pair.Value.Count, pair.Key.name);
            }
        }

        void Update()
        {

            feedback.text = string.Format("AA={0} DynRes={1} Sharpen={2}", _urp.msaaSampleCount, _mgr.maxDynamicResolutionScale, _mgr.sharpenType);

        }

        public void ToggleACES()
        {
            var m = JServices.Get<IPerformanceManager>();
            // Medium becomes HighFPS; any other level, HighFPS included, becomes Medium.
            m.CurrentLevel = m.CurrentLevel == PerformanceManager.PerformanceLevel.Medium ? PerformanceManager.PerformanceLevel.HighFPS : PerformanceManager.PerformanceLevel.Medium;
            m.InGameFPS = true;
        }

        public void ToggleInterpolate()
        {
            // Reads the main bike's current setting and applies its opposite to the main bike and
            // every race opponent, so all of them match.
            var i = Globals.MainBike.GetComponentInChildren<Rigidbody>().interpolation == RigidbodyInterpolation.None ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None;
            Globals.MainBike.GetComponentInChildren<Rigidbody>().interpolation = i;
            foreach(Opponent o in OpponentManager.Instance.RaceOpponents)
            {
                o.bike.GetComponentInChildren<Rigidbody>().interpolation = i;
            }
        }

        public void ToggleAA()
        {
            // 2 becomes 4; any other sample count becomes 2.
            _urp.msaaSampleCount = _urp.msaaSampleCount == 2 ? 4 : 2;            
        }

        public void ToggleSharpen()
        {
            // If the current type is not in the list, IndexOf returns -1 and (−1 + 1) % Count
            // selects the first entry.
            var i = sharpen.IndexOf(_mgr.sharpenType);
            i = (i + 1) % sharpen.Count;
            _mgr.sharpenType = sharpen[i];
        }

        public void ToggleDynRes()
        {
            // A scale of 1 becomes 1.2 and any other value becomes 1; the Quest 3 limit copies it,
            // and dynamic resolution is switched off and back on 0.4 seconds later.
            _mgr.maxDynamicResolutionScale = _mgr.maxDynamicResolutionScale == 1 ? 1.2f : 1f;
            _mgr.quest3MaxDynamicResolutionScale = _mgr.maxDynamicResolutionScale;
            _mgr.enableDynamicResolution = false;
            Globals.Instance.Wait(0.4f, () =>
            {
                _mgr.enableDynamicResolution = true;
            });
        }
    }
}
