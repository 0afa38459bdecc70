/*
 * Shows one career's progress as a badge, a cup, a star row and three helmets, with unearned items
 * drawn in a hologram material. On enable it finds the career by uid in Globals.CareerList and
 * hides itself if none matches. Objects spawned here are tracked in _garbage, so the next Display
 * or OnDisable destroys them. Hologram either recolors an object in place or swaps it for a
 * recolored copy, and each hologram gets a depth-only twin.
 */
using System.Collections.Generic;
using VRacer.DataModel;
using UnityEngine;
using Meltetor.UI;
using TMPro;
using UnityEngine.UI;

public class ProfileCareerDisplay : JMonoBehaviour
{
    public int careerId;

    public Material hologram;
    public Material depthOnly;

    public Transform cupHolder;
    public ArrayDuplicator starRoot;
    public Transform helmetRoot;

    public float badgeOpacity = 0.1f;

    Transform _cup;

    List<GameObject> _garbage = new List<GameObject>();

    public TextMeshProUGUI title;

    CareerGraph _graph;

    public RawImage badge;

    private void OnEnable()
    {
        // The loop does not stop at the first match, so if several careers share the uid, the last
        // one wins.
        foreach (var g in Globals.CareerList)
        {
            if (g.uid == careerId)
                _graph = g;
        }

        if (_graph == null)
        {
            gameObject.SetActive(false);
            return;
        }

        Display(_graph.ChampionShipMainBranchFinished, _graph.AchievedBranchStarCount, _graph.BranchStarCount, _graph.AchievedTrophy);
    }

    private void Display(bool finished, int achievedBranchStarCount, int branchStarCount, int achievedTrophy)
    {
        // Destroys the objects from a previous Display before spawning new ones.
        OnDisable();

        badge.texture = _graph.badge;
        badge.gameObject.SetActive(_graph.badge != null);
        // An unfinished career shows the badge faded to badgeOpacity alpha.
        badge.color = finished ? Color.white : new Color(1, 1, 1, badgeOpacity);

        title.text = LocalizationManager.Instance.Get("career." + _graph.displayName);

        _cup = Instantiate(_graph.cupPrefab, cupHolder);
        _garbage.Add(_cup.gameObject);

        if (!finished)
            Hologram(_cup.gameObject, false);

        starRoot.gameObject.SetActive(branchStarCount > 0);
        // Stars form a single row along x; Refresh(true) rebuilds them, so earlier hologram
        // materials and depth twins are gone before new ones are applied.
        starRoot.count.x = branchStarCount;
        starRoot.Refresh(true);

        // Stars at or beyond the achieved count become holograms; with 5 stars and 3 achieved,
        // stars 3 and 4 do.
        for (int i = 0; i < branchStarCount; i++)
        {
            if (i >= achievedBranchStarCount)
                Hologram(starRoot.transform.GetChild(i).gameObject, false);
        }

        // Needs at least three children under helmetRoot. Helmet i becomes a hologram when
        // achievedTrophy < i, so with achievedTrophy 1 only helmet 2 does.
        for (int i = 0; i < 3; i++)
        {
            // Reactivated each time because a hologram copy hides the original.
            helmetRoot.GetChild(i).gameObject.SetActive(true);

            if (achievedTrophy < i)
                Hologram(helmetRoot.GetChild(i).gameObject, true);
        }
    }

    private void OnDisable()
    {
        foreach (var o in _garbage)
        {
            Destroy(o);
        }
        _garbage.Clear();
    }

    private void Hologram(GameObject root, bool instance)
    {
        // The original is left intact but hidden, and a recolored copy takes its place; the copy
        // is tracked for destruction, so a later Display can show the original again.
        if (instance)
        {
            var copy = Instantiate(root, root.transform.parent);
            foreach (var r in copy.GetComponentsInChildren<Renderer>())
            {
                r.sharedMaterial = hologram;
            }

            AddDepth(copy);

            _garbage.Add(copy);
            root.SetActive(false);
        }
        else
        {
            // Renderers change in place; this path serves the cup and stars, which are respawned
            // on every Display.
            foreach (var r in root.GetComponentsInChildren<Renderer>())
            {
                r.sharedMaterial = hologram;
            }

            AddDepth(root);
        }

        
    }

    /// <summary>
    /// Adds a copy of the object as its own child at identity local transform, with every renderer
    /// using depthOnly.
    /// </summary>
    private void AddDepth(GameObject root)
    {
        GameObject copy = Instantiate(root, root.transform);
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localRotation = Quaternion.identity;
        copy.transform.localScale = Vector3.one;

        copy.name = "Depth";

        foreach (var r in copy.GetComponentsInChildren<Renderer>())
        {
            r.sharedMaterial = depthOnly;
        }
    }
}
