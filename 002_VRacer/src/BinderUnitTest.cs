/*
 * At Start, binds every assigned slider, toggle and radio GameObject to one of three shared
 * property controllers. All sliders drive the same float, all toggles the same bool, and all
 * radios the same int.
 */
using UnityEngine;
public class BinderUnitTest : MonoBehaviour
{

public GameObject[] slider;

public GameObject[] toggle;

public GameObject[] radio;

public PropertyController<float> myFloat = new PropertyController<float>(0.5f);

public PropertyController<bool> myBool = new PropertyController<bool>(true);

public PropertyController<int> myInt = new PropertyController<int>(1);

private void Start()
{
	foreach (GameObject gameObject in slider)
	{
		VRSliderBinder.Bind(gameObject, myFloat, "MySlider");
	}
	foreach (GameObject gameObject2 in toggle)
	{
		VRToggleBinder.Bind(gameObject2.gameObject, myBool, "MyToggle");
	}
	for (int j = 0; j < radio.Length; j++)
	{
		// Each radio is bound with its own array index and a name carrying that index, so the
		// third radio gets index 2 and the name radio2.
		VRRadioBinder.Bind(radio[j].gameObject, myInt, j, "radio" + j);
	}
}
}
