using UnityEngine;
using VRacer.DataModel;

namespace Livery
{
    public class BikeLiveryGenerator : JMonoBehaviour
    {
        public RenderTexture[] rt = new RenderTexture[3];
        public int[] rtSize = new int[3] { 2048, 2048, 1024 };

        public static bool useCached = true;

        private string _hash;

        public bool destroyRTonDisable;

        /// main method to create the render texture from each livery that the bike has selected.
        public System.Collections.Generic.List<RenderTexture> Generate(VRacer.DataModel.BikeSkin skin, string name, out System.Collections.Generic.List<Texture2D> normals, bool delayed = false)
        {
            // The livery list to create.
            DecalCompositionList liverys = null;

            // if the skin already carries a shared livery list, use it.
            if (skin.SharedLivery != null)
            {
                liverys = skin.SharedLivery;
            }
            else
            {
                // if not, we build the list from the liveries selected in the bike's skin.
                liverys = new DecalCompositionList();
                // A shared livery list is built from the first three selected liveries. Each is
                // cloned so writing the upper-case name leaves the service's copy untouched.
                for (int i = 0; i < 3; i++)
                {
                    // make a copy of the livery, because the method needs to modify it (to insert the player's name).
                    var selected = JServices.Get<ILiveryService>().GetLivery(skin.selectedLiveries[i]);
                    if (selected == null)
                        continue;
                    var copyLivery = selected.Clone();
                    copyLivery.SetPlayerName(name.ToUpper());
                    liverys.list.Add(copyLivery);
                }
            }

            // list of generated render texture to return as the method result.
            var result = new System.Collections.Generic.List<RenderTexture>();

            // list of generated normals to return as the method result.
            normals = new System.Collections.Generic.List<Texture2D>();

            // The shared list is set only while rendering and is cleared afterwards.
            JServices.Get<ILiveryService>().SetSharedLiveries(liverys);

            foreach (var livery in liverys.list)
            {
                // only the livery types that have a render texture are generated.
                if (livery.type < 3)
                {
                    // make slots to the output list if needed.
                    while (result.Count <= livery.type)
                    {
                        result.Add(null);
                        normals.Add(null);
                    }
                    // render the render texture
                    result[livery.type] = Generate(livery, out var texture2D, delayed);
                    normals[livery.type] = texture2D;
                }
            }

            JServices.Get<ILiveryService>().SetSharedLiveries(null);

            return result;
        }

        private RenderTexture Generate(Livery.DecalComposition cmp, out Texture2D normal, bool delayed = false)
        {
            normal = null;

            DecalModelRoot decalModelRoot = JMonoSingleton<DecalRendering>.Instance.DecalModels.GetModel(cmp.type, cmp.variation);
            if (decalModelRoot == null)
            {
                return null;
            }

            // if rt does not exists, create one at the currently used size.
            for (int i = 0; i < 3; i++)
            {
                if (rt[i] == null)
                {
                    // Created once per slot. The HiRes setting is read only at creation, so
                    // changing it later does not resize an existing texture.
                    rt[i] = JMonoSingleton<DecalRendering>.Instance.CreateRenderTexture(rtSize[i] * (Globals.Settings.HiRes ? 2 : 1));
                }
            }

            // call the method to render the render texture.
            if (rt[cmp.type].width > 32)
            {
                JMonoSingleton<DecalRendering>.Instance.RenderLivery(cmp, rt[cmp.type], delayed);
            }

            normal = decalModelRoot.GetNormal(cmp.tVariation);

            return rt[cmp.type];
        }

        bool _awakeDone = false;

        [ContextMenu("Destroy RT")]
        public void Awake()
        {
            // Runs only once per instance, whether called as Awake or from the context menu. It
            // destroys any textures still held at that moment.
            if (_awakeDone)
                return;
            _awakeDone = true;
            foreach (var r in rt)
            {
                if (r != null)
                {
                    DestroyImmediate(r);
                }
            }
        }

        private void OnDisable()
        {
            if(destroyRTonDisable)
            {
                for (int i = 0; i < rt.Length; i++)
                {
                    if (rt[i] != null)
                    {
                        Destroy(rt[i]);
                        rt[i] = null;
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Outside play mode Destroy is deferred, so editor cleanup uses DestroyImmediate.
            if (!Application.isPlaying)
            {
                foreach (var r in rt)
                {
                    if (r != null)
                    {
                        DestroyImmediate(r);
                    }
                }
            }
            if (JMonoSingleton<DecalRendering>.Exists)
            {
                foreach (var r in rt)
                {
                    JMonoSingleton<DecalRendering>.Instance.ReleaseRenderTexture(r);
                }
            }
        }
    }
}
