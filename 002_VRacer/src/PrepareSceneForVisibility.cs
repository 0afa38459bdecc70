using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

public class PrepareSceneForVisibility : MonoBehaviour
{
    [Header("Views")]
    public float height = 3;

    public Transform viewPositions;
    
    public MeshFilter band;

}
