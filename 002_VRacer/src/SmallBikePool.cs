/*
 * Singleton pool of bike models kept as children of its first child, the root. Awake records every
 * original bike, and after the first frame ends the root is deactivated, hiding the bikes parked
 * there. Get takes the root's first child, or clones a new bike from an original when the root is
 * empty. Release parks a bike back under the root with its local transform reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SmallBikePool : JMonoSingleton<SmallBikePool>
{
    List<Transform> _allBikes = new List<Transform>();

    List<Transform> _tmpBike = new List<Transform>();

    private Transform _root;
    protected override void Awake()
    {
        base.Awake();

        _root = transform.GetChild(0);

        for (int i = 0; i < _root.childCount; i++)
        {
            _allBikes.Add(_root.GetChild(i));
        }
    }

    IEnumerator Start()
    {
        yield return Globals.waitForEndOfFrame;
        _root.gameObject.SetActive(false);
    }

    public Transform Get(Transform t)
    {
        Transform bike = null;

        if (_root.childCount > 0)
        {
            bike = _root.GetChild(0);
        }
        else
        {
            // The clone is the grandparent of the first original's IKPoseCharacter, so that
            // component must sit two levels below the bike object, and at least one original must
            // exist.
            bike = Instantiate(_allBikes[0].GetComponentInChildren<IKPoseCharacter>(true).transform.parent.parent);

            _tmpBike.Add(bike);
        }

        bike.SetParent(t);
        bike.localPosition = Vector3.zero;
        bike.localRotation = Quaternion.identity;
        bike.localScale = Vector3.one;

        return bike;
    }

    public void Release(Transform bike)
    {
        bike.SetParent(_root);
        bike.localPosition = Vector3.zero;
        bike.localRotation = Quaternion.identity;
        bike.localScale = Vector3.one;
    }
}
