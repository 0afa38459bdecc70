/*
 * Shows a lock icon that follows the main bike's pickup engagement state. Engaged starts an
 * endless DOTween loop that announces and blinks the icon; None hides it and kills the loop.
 * Locked shows the icon steadily, enables the component and runs a coroutine that announces five
 * times before hiding the icon and disabling again. The component stays disabled outside the lock,
 * so LateUpdate only runs then.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class LockedIndicator : MonoBehaviour
{
    public GameObject img;
    BikePickupController _controller;
    public float blinkTime = 0.5f;
    public float lockedTime = 0.2f;

    Sequence _seq, _lockSeq;

    private bool _wasLocked;
    private void OnEnable()
    {
        ShowLock(false);
        _wasLocked = false;
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    void Start()
    {
        _controller = Globals.MainBike.GetComponent<BikePickupController>();

        _controller.OnEngagedChanged += OnEngagedChanged;

        // Disabling after subscribing keeps the event handler active while LateUpdate stops.
        enabled = false;

    }

    /// <summary>
    /// Enabling for Locked runs OnEnable, which hides the icon, so it is shown again here each
    /// frame while _wasLocked is set.
    /// </summary>
    private void LateUpdate()
    {
        if(_wasLocked) ShowLock(true);
    }

    IEnumerator Locked()
    {
        _wasLocked = true;
        // Five announcements lockedTime apart last about 1 s at 0.2.
        for (int i = 0; i < 5; i++)
        {
            _controller.GetComponent<BikeEngine>().Announce(AnnounceEvent.HomingMissileEngaging, true);
            yield return new WaitForSeconds(lockedTime);
        }
        _wasLocked = false;
        ShowLock(false);
        enabled = false;
    }
    
    private void OnEngagedChanged(BikePickupController.Engaged engaged)
    {
        switch (engaged)
        {
            case BikePickupController.Engaged.None:
                ShowLock(false);
                if (_seq != null)
                {
                    _seq.Kill();
                    _seq = null;
                }

                break;
            case BikePickupController.Engaged.Engaged:
                ShowLock(true);
                if (_seq == null)
                {
                    _seq = DOTween.Sequence();
                    _seq.AppendCallback(() => { _controller.GetComponent<BikeEngine>().Announce(AnnounceEvent.HomingMissileEngaging, true);});
                    _seq.AppendInterval(blinkTime);
                    _seq.AppendCallback(() => { ShowLock(false);});
                    _seq.AppendInterval(blinkTime);
                    _seq.AppendCallback(() => { ShowLock(true);});
                    // -1 loops until the sequence is killed by None or Locked.
                    _seq.SetLoops(-1);
                }
                break;
            case BikePickupController.Engaged.Locked:
                ShowLock(true);
                if (_seq != null)
                {
                    _seq.Kill();
                    _seq = null;
                }
                // Enabling here also resets _wasLocked through OnEnable before the coroutine sets
                // it again.
                enabled = true;
                StartCoroutine(Locked());
                break;
            
        }
    }

    void ShowLock(bool state)
    {
        img.SetActive(state);
    }
}
