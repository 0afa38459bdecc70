/*
 * Marker for a speed node: each frame it moves onto the node, turns about the vertical only to
 * face the main bike, and labels Preloader nodes with S; Select colours the label red or white.
 */
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;

public class TrackSpeedPointDebugger : MonoBehaviour
{
    public int index;
    public Text label;
    public SpeedNode node;
    public Vector3 p;

    void Update()
    {
        transform.position = node.position;

        var tar = Globals.MainBike.transform.position;
               tar.y = transform.position.y;

        transform.LookAt( tar );

        label.text = node.type == SpeedNodeType.Preloader ? "S" : "";
    }

    public void Select( bool state )
    {
        label.color = state ? Color.red : Color.white;
    }

    public void Add( int value )
    {
    }
}
