/*
 * Scene component holding the parent object to place painted prefabs under.
 */
using UnityEngine;

namespace nTools.PrefabPainter
{
    public class PrefabPainterSceneSettings : MonoBehaviour
    {
        public GameObject parentForPrefabs;
    }

}
