/*
 * Maps a dashboard float property to a 0..1 fill between min and max. The fill goes to an Image
 * and/or to the _Progress value of a per-instance material copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class DashBoardProgressBar : DashBoardElement
{
	public DashBoardController.DashBoardGradientType type;
	public float min = 0;
	public float max = 1;

	PropertyControllerFloat _p;

	Image _img;
	Material _mat;

    private void Start()
    {
        if (Dash == null) return;
		_p = Dash.GetFloatProperty(type);
		_p.OnValueChanged += Refresh;
		_img = GetComponent<Image>();
		var mr = GetComponent<MeshRenderer>();
		if (mr != null)
		{
			_mat = Instantiate(mr.sharedMaterial);
			mr.sharedMaterial = _mat;
		}
	}

	void Refresh(float f)
    {
        if (type == DashBoardController.DashBoardGradientType.ForwardLeaning) min = 0 ; //do not draw when biker bends to the back

        // With min -1 and max 1, f = 0 gives 0.5; values outside the range clamp to 0 or 1.
        var v = Mathf.Clamp01((f - min)/(max - min));
        if (_img)
        {
            _img.fillAmount = v;
        }
        if (_mat)
        {
            _mat.SetFloat("_Progress", v);
        }
    }

    private void OnDestroy()
    {
		// Destroys the copied material and removes the subscription.
		Destroy(_mat);
        if (_p != null) _p.OnValueChanged -= Refresh;
    }
}
