/*
 * Writes a dashboard string property into a legacy Text and/or TextMeshPro label. It shows the
 * current value on start and on enable, and follows later changes through the property's event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DashBoardString : DashBoardElement
{
	public DashBoardController.DashBoardStringType type;
	public string extension = "";

	Text _t;
	TextMeshProUGUI _tm;

    private void Start()
    {
		_t = GetComponent<Text>();
		_tm = GetComponent<TextMeshProUGUI>();
        if (Dash != null) Dash.GetStringProperty(type).OnValueChanged += Display;

        SetDefaultValue();
    }

    private void OnEnable()
    {
        // On the first enable this runs before Start has found the text components, so only later
        // re-enables write the stored value here.
        SetDefaultValue();
    }

    void SetDefaultValue()
    {
        var text = string.Empty;

        if (Dash != null)
        {
            if (Dash.GetStringProperty(type).Value != null)
                text = Dash.GetStringProperty(type).Value.ToString();
        }

        if (_t != null)
        {
            _t.text = text;
        }

        if(_tm != null)
        {
            _tm.text = text;
        }
    }

    private void OnDestroy()
    {
		if(Dash)
        	Dash.GetStringProperty(type).OnValueChanged -= Display;
    }
    
    void Display(object x)
    {
		// An extension containing '*' works as a template, so 'P*' with 3 gives 'P3'. Otherwise it
		// is appended, so 120 with 'km/h' gives '120km/h'. An empty value blanks the label, suffix
		// included.
		var s = extension.Contains("*") ? extension.Replace("*", x.ToString()) : x.ToString() + extension;
		if (string.IsNullOrEmpty(x.ToString())) s = "";
		if (_t != null) _t.text = s;
		if (_tm != null) _tm.text = s;
    }
}
