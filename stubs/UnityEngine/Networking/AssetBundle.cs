// Stand-in for UnityEngine.AssetBundle (Unity engine), written for this project: no bundle files
// can be read here, so loading one gives null, as for data that is no bundle.
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private Object[] m_Assets = new Object[0];

        private AssetBundle() { }

        public Object mainAsset { get { return m_Assets.Length > 0 ? m_Assets[0] : null; } }

        public string[] GetAllAssetNames() { return m_Assets.Where(a => a != null).Select(a => a.name.ToLowerInvariant()).ToArray(); }

        public T[] LoadAllAssets<T>() where T : Object { return m_Assets.OfType<T>().Where(a => a != null).ToArray(); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_Assets = new Object[0];
            DestroyImmediate(this);
        }
    }
}
