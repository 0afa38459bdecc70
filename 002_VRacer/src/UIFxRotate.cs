/*
 * Tweens the local Z angle with DOTween: enabling snaps to startAngle, RotateIn turns to endAngle
 * and RotateOut turns back, each over time seconds.
 */
using UnityEngine;
using DG.Tweening;

public class UIFxRotate : MonoBehaviour
{
    public float startAngle = 0;
    public float endAngle = 90;
    public float time = 0.1f;

    private void OnEnable()
    {
        transform.localRotation = Quaternion.Euler(0, 0, startAngle);
    }

    public void RotateIn()
    {
        transform.DOLocalRotate(new Vector3(0, 0, endAngle), time, RotateMode.Fast);
    }

    public void RotateOut()
    {
        transform.DOLocalRotate(new Vector3(0, 0, startAngle), time, RotateMode.Fast);
    }
}
