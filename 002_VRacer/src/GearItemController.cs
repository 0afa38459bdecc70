/*
 * One row of the gear list. Its active toggle joins the parent's ToggleGroup so at most one row is
 * on, and toggle changes are pushed to the shared GearDrawer and to GearTester.
 */
using UnityEngine;
using UnityEngine.UI;

public class GearItemController : MonoBehaviour
{
    public Text label;
    public Toggle activeGears;
    public Toggle displayGears;

    public GearDrawer drawer;

    public void Start()
    {
        activeGears.group = transform.parent.GetComponent<ToggleGroup>();
        displayGears.onValueChanged.AddListener(x => drawer.draw = x);
        activeGears.onValueChanged.AddListener(x =>
        {
            drawer.selected = x;
            FindObjectOfType<GearTester>().SelectEditedGears(drawer.gears);
        });
    }
}
