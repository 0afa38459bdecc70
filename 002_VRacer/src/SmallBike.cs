/*
 * Borrows a bike model from SmallBikePool and feeds its pose values to the model's IKPoseCharacter
 * each frame. Setup waits for Start, which marks the component ready and reruns OnEnable; later
 * enables keep the bike already held. Release hands the model back to the pool.
 */
using UnityEngine;

public class SmallBike : MonoBehaviour
{
    [Range(0,1)]
    public float forwardPosition = 0.5f;
    [Range(-1,1)]
    public float sidePosition = 0;
    [Range(-1, 1)]
    public float headDirection = 0;

    /// <summary>
    /// After each enable, the poser is forced to refresh for three frames.
    /// </summary>
    private int _refreshCount = 3;

    private SmallBikePool pool;

    private bool _ready;
    private Transform _bike;
    private IKPoseCharacter _poser;

    private void Awake()
    {
        if (transform.childCount > 0)
        {
            // The first child is destroyed on wake, so the pooled bike takes its place.
            Destroy(transform.GetChild(0).gameObject);
        }

        if (SmallBikePool.Exists)
        {
            pool = SmallBikePool.Instance;
        }
    }

    void Start()
    {
        if (!_ready)
        {
            name = "SmallBike " + Random.Range(0, 100);
            _ready = true;
            OnEnable();
        }
    }

    private void OnEnable()
    {
        if (_ready && pool)
        {
            _refreshCount = 3;

            // A bike still held from an earlier enable is kept; only a released or never-fetched
            // bike leads to Get.
            if (_bike == null)
            {
                _bike = pool.Get(transform);
                _poser = _bike.GetComponentInChildren<IKPoseCharacter>();
            }
            
            
        }
    }

    void Update()
    {
        if (_poser)
        {
            _poser.headDirection = headDirection;
            _poser.sidePosition = sidePosition;
            _poser.forwardPosition = forwardPosition;

            if (_refreshCount > 0)
            {
                _refreshCount--;
                _poser.ForceRefresh();
            }
        }
    }

    public void Release()
    {
        // Does nothing without a pool or a held bike, so a second Release call has no effect.
        if (_ready && pool && _bike)
        {
            _poser = null;

            pool.Release(_bike);

            _bike = null;
        }
    }
}
