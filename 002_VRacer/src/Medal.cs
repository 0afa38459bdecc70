/*
 * On start, plays the announcement for the chosen medal and shows only that medal's objects;
 * disabling the object destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Medal : MonoBehaviour
{
    public List<GameObject> gold;
    public List<GameObject> silver;
    public List<GameObject> bronze;

    public int medalToShow;

    public void Start()
    {
        // Any value other than 0 or 1 plays the bronze sound, but only 2 activates the bronze
        // objects.
        AnnounceEvent ev = medalToShow == 0 ? AnnounceEvent.Medal_Gold : medalToShow == 1 ? AnnounceEvent.Medal_Silver : AnnounceEvent.Medal_Bronze;
        JServices.Get<ISoundManager>().Play(ev);
        foreach (var v in gold) v.SetActive(medalToShow == 0);
        foreach (var v in silver) v.SetActive(medalToShow == 1);
        foreach (var v in bronze) v.SetActive(medalToShow == 2);
    }

    private void OnDisable()
    {
        UnityEngine.Object.Destroy(gameObject);
    }
}
