/*
 * Test harness that copies three scene transforms' local poses into a PlayerRemoteState each
 * frame. Pressing S spawns the controller template at this object's pose, and pressing D
 * pre-initialises and starts the last spawned copy with that state.
 */
using UnityEngine;
public class IKLobbyControllerTester : JMonoBehaviour
{
    public IKLobbyController template;
    IKLobbyController item;
    public Transform head;
    public Transform lHand;
    public Transform rHand;
    PlayerRemoteState remoteState = new PlayerRemoteState();
    private void Update()
    {
        remoteState.leftHand = lHand.localPosition;
        remoteState.rightHand = rHand.localPosition;
        remoteState.head = head.localPosition;
        
        remoteState.leftHandRot = lHand.localRotation;
        remoteState.rightHandRot = rHand.localRotation;
        remoteState.headRot = head.localRotation;

        if (Input.GetKeyDown(KeyCode.S)) 
        { 
            item = Instantiate(template);
            item.transform.position = transform.position;
            item.transform.rotation = transform.rotation;
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            // item stays null until S has been pressed at least once.
            item.PreInit(remoteState, 0);
            item.Init();
        }
    }
}
