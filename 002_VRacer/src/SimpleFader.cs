/*
 * Fades the target renderer out and then removes it. After delay seconds, DOTween animates opacity
 * from its current value to 0 over time seconds, and Update pushes the value into the material's
 * _GlobalOpacity each frame. At the end the fader destroys itself, and its OnDestroy also destroys
 * the target object and the cloned material.
 */
using DG.Tweening;
using UnityEngine;

public class SimpleFader : MonoBehaviour
{
    public float delay = 2f;
    public float time = 3f;
    [Range(0f, 1f)] public float opacity =1f;
    public Renderer target;
    private Material _mat;

    void Awake()
    {
        // The material is cloned so the fade does not change other renderers that share the
        // original.
        _mat = Instantiate(target.sharedMaterial);
        target.sharedMaterial = _mat;
        OnFadeChanged(1f);
    }

    void Start()
    {
        Sequence s = DOTween.Sequence();
        s.AppendInterval(delay);
        s.Append(DOTween.To(() => opacity, x => opacity = x, 0f, time));
        s.AppendCallback(() => Destroy(gameObject));
    }

    private void OnDestroy()
    {
        Destroy(target.gameObject);
        Destroy(_mat);
    }

    void Update()
    {
        OnFadeChanged(opacity);
    }

    void OnFadeChanged(float x)
    {
        // At zero opacity the target is hidden entirely instead of being drawn transparent.
        target.gameObject.SetActive(x>0);
        _mat.SetFloat("_GlobalOpacity",x);
    }
}
