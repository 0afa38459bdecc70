/*
 * Animates a controller model from input. Start inserts a new parent at this object's place, moves
 * this object under it, hands this object's children over to that parent and renames this object
 * "Model". Each LateUpdate resets this object's local pose, then applies the summed translation
 * and rotation from every entry in anims.
 */
using System.Collections.Generic;
using UnityEngine;

public class VRControllerAnimation : MonoBehaviour
{
    public List<AnimationFromInput> anims = new List<AnimationFromInput>();
    [System.Serializable]
    public class AnimationFromInput
    {
        public enum Type
        {
            Button,
            Axis
        }

        public string inputName;
        public Type inputType;
        public Vector3 rotAxis, transAxis;
        public Vector2 range;

        public float GetInput()
        {
            // A button maps to 0 or 1, and an axis maps from -1..1 to 0..1. The value then
            // interpolates within range, so an axis at 0 with range (0, 20) gives 10.
            return Mathf.Lerp(range.x, range.y, inputType == Type.Button ? Input.GetButton(inputName)?1:0 : (Input.GetAxis(inputName) * .5f + .5f));
        }

        public Vector3 GetRotation()
        {
            return rotAxis * GetInput();
        }

        public Vector3 GetTranslation()
        {
            return transAxis * GetInput();
        }
    }

    Quaternion _initial;
    Vector3 _initialPos;

    private void Start()
    {
        var anim = new GameObject(gameObject.name).transform;
        anim.SetParent(transform.parent);
        anim.localPosition = transform.localPosition;
        anim.localRotation = transform.localRotation;
        anim.localScale = transform.localScale;
        transform.SetParent(anim);
        // SetParent keeps world poses, so the children stay where they were while only this object
        // is animated.
        while (transform.childCount > 0)
        {
            transform.GetChild(0).SetParent(transform.parent);
        }

        name = "Model";
    }

    private void LateUpdate()
    {
        var rot = Vector3.zero;
        var trans = Vector3.zero;
        foreach(var a in anims)
        {
            rot += a.GetRotation();
            trans += a.GetTranslation();
        }
        // Resetting first makes the pose absolute each frame instead of accumulating.
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;
        // Translating before rotating applies the offset along the unrotated local axes.
        transform.Translate(trans, Space.Self);
        transform.Rotate(rot, Space.Self);
    }
}
