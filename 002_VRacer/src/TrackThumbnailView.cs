/*
 * Component that deactivates its own GameObject on Awake and holds two settings.
 */
using UnityEngine;

public class TrackThumbnailView : MonoBehaviour
{
    private void Awake()
    {
        // Awake runs once on load, so the object starts inactive.
        gameObject.SetActive(false);
    }

    public bool reverse;

    public Mode mode;

    public enum Mode { Default, Neon }
}
