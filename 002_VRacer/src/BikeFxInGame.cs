/*
 * Switches a bike's visual objects between in-game and menu use. On a bike whose parent BikeEngine
 * is the Player type, it listens to the "game" state machine and swaps two object sets on each
 * state entry. Any bike under an engine hides its menu-only objects and stops there. Without an
 * engine, as in a menu display, it replaces the LODGroup levels with the serialized uiLods set.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Meltetor.StateMachines;


public class BikeFxInGame : JMonoBehaviour, IStateListener
{
    public GameObject[] showForMainPlayer;
    public GameObject[] hideForMainPlayer;
    public GameObject[] showOnlyInMenus;
    public LODGroup lod;
    public LodData[] uiLods;

    /// <summary>
    /// Editor helper that copies the LODGroup's current levels into uiLods so the menu set can
    /// start from them and then be edited.
    /// </summary>
    [ContextMenu("FillLODS")]
    private void FillLODS()
    {
        LOD[] lods = lod.GetLODs();
        uiLods = new LodData[lods.Length];
        for (int i = 0; i < lods.Length; i++)
        {
            uiLods[i] = new LodData() { limit = lods[i].screenRelativeTransitionHeight, renderers = lods[i].renderers };
        }
    }

    private void Start()
    {
        BikeEngine engine = GetComponentInParent<BikeEngine>();
        // Only the player's own bike listens for state changes; other engine-driven bikes keep
        // their default visuals.
        if(engine != null && engine.currentType == BikeEngine.BikeType.Player)
            JMonoSingleton<StateManager>.Instance.GetStateMachine("game").AddListener(this);

        if(engine != null)
        {
            foreach (GameObject gameObject in showOnlyInMenus)
            {
                if (gameObject != null)
                    gameObject.SetActive(false);
            }
            // Bikes under an engine never get the menu LOD swap below.
            return;
        }

        if(lod != null && uiLods.Length > 0)
        {
            LOD[] _uiLods = new LOD[uiLods.Length];
            for (int i = 0; i < uiLods.Length; i++)
            {
                _uiLods[i] = new LOD(uiLods[i].limit, uiLods[i].renderers);
            }
            
            LOD[] inGameLods = lod.GetLODs();
            for (int i = 0; i < inGameLods.Length; i++)
            {
                // Levels past the end of the menu set are not listed in the new set, so their
                // renderers are switched off instead. For example, 4 in-game levels and 2 UI
                // levels turn off the renderers of levels 2 and 3.
                if(i >= uiLods.Length)
                    foreach (Renderer renderer in inGameLods[i].renderers)
                        renderer.gameObject.SetActive(false);
            }
            lod.SetLODs(_uiLods);
        }
    }

    private void OnDestroy()
    {
        // The listener is removed only while the StateManager still exists.
        if (StateManager.Exists)
            JMonoSingleton<StateManager>.Instance.GetStateMachine("game").RemoveListener(this);
    }

    public void OnEnterState(SingleState state)
    {
        // Only "racing" shows the optimized set; entering any other state restores the normal set.
        ShowOptimizedBike(state.Id == "racing");
    }

    private void ShowOptimizedBike(bool state)
    {
        foreach (GameObject gameObject in showForMainPlayer)
        {
            if(gameObject!= null)
                gameObject.SetActive(state);
        }

        foreach (GameObject gameObject in hideForMainPlayer)
        {
            if (gameObject != null)
                gameObject.SetActive(!state);
        }
    }

    [System.Serializable]
    public class LodData
    {
        public Renderer[] renderers;
        public float limit;
    }
}
