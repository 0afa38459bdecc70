using System;
using UnityEngine;

/// <summary>
/// One sample of a bike's state: its pose (the bike root's local position and rotation), speed,
/// bank and the rider's inputs. A recorded ride is one of these per fixed frame; the AI also
/// uses it to hold a point of the track's race line.
/// </summary>
[Serializable]
public class BikeData
{
    public float sideLeaningInput;
    public float forwardLeaningInput;
    public float speed;
    public float bankInput;
    public float bankAmount;

    [SerializeField]
    private Vector3 _position;
    [SerializeField]
    private Quaternion _rotation = Quaternion.identity;

    public Vector3 Position => _position;
    public Quaternion Rotation => _rotation;
    public Vector3 Forward => _rotation * Vector3.forward;
    public Vector3 Right => _rotation * Vector3.right;
    public Vector3 Up => _rotation * Vector3.up;

    public BikeData()
    {
    }

    public BikeData(float sideLeaningInput, float forwardLeaningInput, float speed, float bankInput, float bankAmount, Vector3 position, Quaternion rotation)
    {
        this.sideLeaningInput = sideLeaningInput;
        this.forwardLeaningInput = forwardLeaningInput;
        this.speed = speed;
        this.bankInput = bankInput;
        this.bankAmount = bankAmount;
        _position = position;
        _rotation = rotation;
    }

    public void SetValues(Vector3 position, Quaternion rotation)
    {
        _position = position;
        _rotation = rotation;
    }

    public BikeData Clone()
    {
        return new BikeData(sideLeaningInput, forwardLeaningInput, speed, bankInput, bankAmount, _position, _rotation);
    }

    /// <summary>
    /// Blends two samples: t = 0 gives a, t = 1 gives b. The rotation is spherically interpolated.
    /// </summary>
    public static BikeData Lerp(BikeData a, BikeData b, float t)
    {
        return new BikeData(
            Mathf.Lerp(a.sideLeaningInput, b.sideLeaningInput, t),
            Mathf.Lerp(a.forwardLeaningInput, b.forwardLeaningInput, t),
            Mathf.Lerp(a.speed, b.speed, t),
            Mathf.Lerp(a.bankInput, b.bankInput, t),
            Mathf.Lerp(a.bankAmount, b.bankAmount, t),
            Vector3.Lerp(a._position, b._position, t),
            Quaternion.Slerp(a._rotation, b._rotation, t));
    }
}
