/*
 * Carries one racer's networked state. Send writes the motion, body-tracking and finger values
 * into a Photon stream, and Receive reads them back in the same order on the other side. Predict
 * then extrapolates the received pose forward to the current server time. Rotations travel as
 * packed integers through EncodeAngle and DecodeAngle, and extrapolation runs on one static helper
 * transform that all instances share.
 */
using UnityEngine;
using Photon.Pun;

[System.Serializable]
public class PlayerRemoteState
{
    public float rotationFactor = 1f;
    public bool inRace;
    public float fullProgress;
    public short speedMode;
    public int sentServerTimestamp;
    public Vector3 position;
    public Quaternion rotation;
    public float inputX;
    public float inputY;
    public float speed;
    public float accelerationPerFrame;
    public float bankAmount;
    public float maxRotationSpeed;
    public float combinedRotation;
    public Vector3 leftHand;
    public Vector3 rightHand;
    public Vector3 head;
    public Vector3 look;
    public Quaternion leftHandRot;
    public Quaternion rightHandRot;
    public Quaternion headRot;
    public float chestAngle;
    public float leftIndexAngle;
    public float leftFingerAngle;
    public float rightIndexAngle;
    public float rightFingerAngle;
    
    /// <summary>
    /// Shared by all instances and overwritten by each Predict call, so a caller has to read its
    /// position and rotation before predicting another player.
    /// </summary>
    public static Transform _predictor;
    
    /// <summary>
    /// The order of calls here is the wire format. Receive must read the same values in the same
    /// sequence and types, or every later value is cast from the wrong slot.
    /// </summary>
    public void Send(PhotonStream stream)
    {
        stream.SendNext(inRace);
        stream.SendNext(speedMode);
        stream.SendNext(inputX);
        stream.SendNext(inputY);
        stream.SendNext(fullProgress);
        stream.SendNext(position);
        stream.SendNext(EncodeAngle(rotation));
        stream.SendNext(speed);
        stream.SendNext(accelerationPerFrame);

        // Only the product is transmitted, so bankAmount, rotationFactor and maxRotationSpeed stay
        // local to the sender.
        combinedRotation = bankAmount * rotationFactor * maxRotationSpeed;
        stream.SendNext(combinedRotation);
        stream.SendNext(look);
        stream.SendNext(leftHand);
        stream.SendNext(rightHand);
        stream.SendNext(EncodeAngle(leftHandRot));
        stream.SendNext(EncodeAngle(rightHandRot));
        stream.SendNext(head);
        stream.SendNext(EncodeAngle(headRot));
        stream.SendNext(leftIndexAngle);
        stream.SendNext(leftFingerAngle);
        stream.SendNext(rightIndexAngle);
        stream.SendNext(rightFingerAngle);
    }
    
    public void Receive(PhotonStream stream, int timestamp)
    {
        sentServerTimestamp = timestamp;
        inRace = (bool) stream.ReceiveNext();
        speedMode = (short) stream.ReceiveNext();
        inputX = (float)stream.ReceiveNext();
        inputY = (float)stream.ReceiveNext();
        fullProgress = (float)stream.ReceiveNext();
        position = (Vector3)stream.ReceiveNext();
        rotation = DecodeAngle((int)stream.ReceiveNext());
        speed = (float)stream.ReceiveNext();
        accelerationPerFrame = (float)stream.ReceiveNext();
        combinedRotation = (float)stream.ReceiveNext();
        look = (Vector3)stream.ReceiveNext();
        leftHand = (Vector3)stream.ReceiveNext();
        rightHand = (Vector3)stream.ReceiveNext();
        leftHandRot = DecodeAngle((int)stream.ReceiveNext());
        rightHandRot = DecodeAngle((int)stream.ReceiveNext());
        
        head = (Vector3)stream.ReceiveNext();
        headRot = DecodeAngle((int)stream.ReceiveNext());
        leftIndexAngle = (float)stream.ReceiveNext();
        leftFingerAngle = (float)stream.ReceiveNext();
        rightIndexAngle = (float)stream.ReceiveNext();
        rightFingerAngle = (float)stream.ReceiveNext();
    }
    
    public void Predict()
    {
        // Turns milliseconds since sending, clamped at zero, into a count of fixed steps. With
        // fixedDeltaTime 0.02 (20 ms) and 100 ms elapsed, d is 5.
        int d = Mathf.Max(0, PhotonNetwork.ServerTimestamp - sentServerTimestamp);
        d /= Mathf.RoundToInt(Time.fixedDeltaTime * 1000f);

        if (_predictor == null)
        {
            _predictor = new GameObject("_predictor").transform;
            Object.DontDestroyOnLoad(_predictor.gameObject);
        }

        _predictor.position = position;
        _predictor.rotation = rotation;
        
        float recovery = speed;
        
        // At 50 or more steps no extrapolation is done, and the predictor keeps the received pose.
        if (d < 50)
        {
            for (int i = 0; i < d; i++)
            {
                speed += accelerationPerFrame;
                // Dividing by 3.6 turns a km/h speed into metres per second before scaling by the
                // frame time. The heading then turns by combinedRotation degrees per second,
                // negated, around local up.
                float v = speed / 3.6f * Time.deltaTime;
                _predictor.Translate(0f, 0f, v, Space.Self);
                _predictor.Rotate(Vector3.up, -combinedRotation * Time.deltaTime, Space.Self);
            }
        }
        
        // Restores the received speed so repeated Predict calls don't compound the acceleration.
        speed = recovery;
    }
    
    /// <summary>
    /// Quantises each Euler angle (0 to 360) to 10 bits: x in bits 0-9, y in 10-19, z in 20-29. For
    /// example, y = 90 gives 256, stored as 256 &lt;&lt; 10 = 262144, at a precision of about 0.35
    /// degrees.
    /// </summary>
    private int EncodeAngle(Quaternion quat)
    {
        Vector3 v = quat.eulerAngles;

        if (v.x < 0f) v.x += 360f;
        if (v.y < 0f) v.y += 360f;
        if (v.z < 0f) v.z += 360f;

        int x = Mathf.FloorToInt(v.x * 1024 / 360f);
        int y = Mathf.FloorToInt(v.y * 1024 / 360f);
        int z = Mathf.FloorToInt(v.z * 1024 / 360f);
        
        return x + (y << 10) + (z << 20);
    }

    /// <summary>
    /// Takes each 10-bit field back out and scales it to degrees, so 262144 yields y = 90 and x = z
    /// = 0.
    /// </summary>
    private Quaternion DecodeAngle(int angle)
    {
        int x = angle % 1024;
        int y = (angle >> 10) % 1024;
        int z = angle >> 20;
        Vector3 euler = Vector3.zero;
        euler.x = x * 360f / 1024f;
        euler.y = y * 360f / 1024f;
        euler.z = z * 360f / 1024f;
        return Quaternion.Euler(euler);
    }
}
