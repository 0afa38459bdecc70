/*
 * On every late frame, a highlighted letter is shown fully opaque, with its background and result
 * tip visible and the background tinted to the circle color. Otherwise it fades to opacity and its
 * progress fill is reset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LetterHighLight : VRSimpleButton, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public Image bg;

	public Text resultTip;

	public float opacity = 1f;

	private CanvasGroup _cg;

	public void LateUpdate()
	{
		if (_cg == null)
		{
			// The CanvasGroup is fetched lazily on the first LateUpdate.
			_cg = GetComponent<CanvasGroup>();
		}
		if (_isHighlighted)
		{
			_cg.alpha = 1f;
			circle.color = highlightedColor;
		}
		else
		{
			_cg.alpha = opacity;
			progressCircle.fillAmount = 0f;
		}
		resultTip.enabled = _isHighlighted;
		bg.enabled = _isHighlighted;
		bg.color = circle.color;
	}
}
