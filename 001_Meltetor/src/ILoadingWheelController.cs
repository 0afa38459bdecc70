/*
 * Contract for creating a loading-wheel GameObject, either under a UI Transform or at a world
 * position.
 */
using UnityEngine;

public interface ILoadingWheelController {
    GameObject Create(Transform parentUi);
    GameObject Create(Vector3 worldPosition);
}
