/*
 * On each enable, resets to full opacity at the local origin, tweens upward to endY, and fades out
 * over one second, deactivating itself when the fade ends.
 */
using UnityEngine;
using DG.Tweening;

public class UINeonPoints : MonoBehaviour
{
    public float endY = 100;
    public float time = 1;

    CanvasGroup _group;

    private void OnEnable()
    {
        if (_group == null)
        {
            _group = GetComponent<CanvasGroup>();
        }

        _group.alpha = 1;
        transform.localPosition = Vector3.zero;

        transform.DOLocalMoveY(endY, time, false);
        _group.DOFade(0, 1)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
    }
}
