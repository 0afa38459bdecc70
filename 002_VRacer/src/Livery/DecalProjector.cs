/*
 * Moves a projector along a VR pointer each LateUpdate and keeps DecalManager's projectorDecal in
 * step with it. That covers template, color, geometry filter, size from the rendered decal's
 * aspect and the projection matrix relative to target. A raycast from the projector finds the
 * DecalReceiver underneath and stores it on DecalEditorController and DecalManager. The same hit
 * places a visual ray and, in orthogonal mode, can square the projection to the surface. The
 * filter mode then decides which mesh bits the decal and its mirrored copy may touch.
 */
using UnityEngine;

namespace Livery
{
    public class DecalProjector : MonoBehaviour
    {
        public SprayGunPointer pointer;

        public float defaultScale = 0.1f;
        public Vector2 scaleLimits = new Vector2(0.01f, 10f);
        public float scaleSpeed = 1f;
        public int stepRotation = 0;
        public float scaleX = 0.1f, scaleY = 0.1f;
        public bool mirrorX = false;
        public bool mirrorY = false;

        public float rayRadius = 0.005f;

        public Transform ray;
        
        private DecalEditorController _ctrl;

        public float limitOrthogonalAngle = 30;
        public bool orthogonal;

        public Transform target;

        private float change;

        private Meltetor.VR.VRTrigger _scaleTrigger;
        private Meltetor.VR.VRTrigger _rotateTriggerRight;
        private Meltetor.VR.VRTrigger _rotateTriggerLeft;

        public float angle;

        void LateUpdate()
        {
            if (!JMonoSingleton<DecalEditorController>.Exists)
                return;

            if (_ctrl == null)
                _ctrl = JMonoSingleton<DecalEditorController>.Instance;

            change = 0;
            if(_scaleTrigger != null)
            {
                change = -_scaleTrigger.Value;
                // Trigger values under 0.1 in magnitude are treated as zero.
                if (Mathf.Abs(change) < 0.1f)
                    change = 0;
            }

            if (Application.isEditor)
            {
                if (Input.GetKey(KeyCode.RightArrow))
                {
                    change = 1;
                }
                if (Input.GetKey(KeyCode.LeftArrow))
                {
                    change = -1;
                }
            }

            if (JMonoSingleton<DecalManager>.Instance.decalTemplate != null)
            {
                JMonoSingleton<DecalManager>.Instance.projectorDecal.SetLibraryId(JMonoSingleton<DecalManager>.Instance.decalTemplate.Id);
                // Templates without UseColor always project white.
                JMonoSingleton<DecalManager>.Instance.projectorDecal.color = JMonoSingleton<DecalManager>.Instance.decalTemplate.UseColor ? JMonoSingleton<DecalManager>.Instance.decalColor : UnityEngine.Color.white;
                JMonoSingleton<DecalManager>.Instance.projectorDecal.data = JMonoSingleton<DecalManager>.Instance.decalTemplate.Data;
            }

            // Needs a selected layer, whose geometry filter is copied onto the decal.
            JMonoSingleton<DecalManager>.Instance.projectorDecal.SetGeometryFilter(JMonoSingleton<DecalManager>.Instance.SelectedLayer.geometryFilter);

            var tex = JMonoSingleton<DecalManager>.Instance.library.GetRender(JMonoSingleton<DecalManager>.Instance.projectorDecal);

            transform.position = pointer.PointerOrigin;
            transform.rotation = pointer.PointerDirection;
            
            // Rolls around the forward axis by stepRotation degrees, negated.
            transform.Rotate(0, 0, -stepRotation);
            if (tex)
            {
                // Width is scaleX and height is scaleY divided by the texture's aspect, so the
                // picture keeps its proportions; both are scaled by the target parent's Y scale. A
                // 200x100 texture with scaleY 0.1 gives 0.05. Mirroring negates an axis.
                transform.localScale = new Vector3((mirrorX ? -1 : 1) * scaleX * target.parent.lossyScale.y, (mirrorY ? -1 : 1) *  scaleY / (tex.width * 1f / tex.height) * target.parent.lossyScale.y, 0.1f);
            }

            JMonoSingleton<DecalManager>.Instance.projectorDecal.SetMatrix(target, transform);
            RaycastHit hitInfo;
        
            if (Physics.Raycast(new Ray(transform.position, transform.forward), out hitInfo))
            {
                DecalReceiver component = hitInfo.collider.GetComponent<DecalReceiver>();

                _ctrl.hitReceiver = component;

                if (ray)
                {
                    ray.SetParent(null);
                    // The ray object sits midway between pointer and hit, with its Z scale set to
                    // half the distance, and then turns to face the hit.
                    ray.position = (pointer.transform.position + hitInfo.point) / 2f;
                    ray.localScale = new Vector3(rayRadius, rayRadius, 0.5f * (pointer.transform.position - hitInfo.point).magnitude);
                    ray.LookAt(hitInfo.point);
                }

                if (orthogonal)
                {
                    // Angle between the surface normal and the direction back to the projector.
                    angle = Vector3.Angle(hitInfo.normal, transform.position - hitInfo.point);
                    if (angle < limitOrthogonalAngle)
                    {
                        var lp = transform.localPosition;
                        var lr = transform.localRotation;
                        var up = transform.up;
                        // Under the limit, the projector is moved onto the normal at the same
                        // distance and aimed at the hit, and the matrix is rebuilt from that pose.
                        // The pointer pose is then restored, so the next frame starts from the
                        // pointer again.
                        transform.position = hitInfo.point + hitInfo.normal * hitInfo.distance;
                        transform.LookAt(hitInfo.point, up);
                        JMonoSingleton<DecalManager>.Instance.projectorDecal.SetMatrix(target, transform);
                        transform.localPosition = lp;
                        transform.localRotation = lr;
                    }
                }
            }
            else
            {
                _ctrl.hitReceiver = null;
            }
        
            // Stored even on a miss, when hitInfo holds its default value.
            JMonoSingleton<DecalManager>.Instance.projectorHitPoint = hitInfo;

            switch (_ctrl.filterMode.Value)
            {
                case 0: // All
                    JMonoSingleton<DecalManager>.Instance.projectorDecal.filter = uint.MaxValue;
                    JMonoSingleton<DecalManager>.Instance.projectorDecal.mirroredFilter = uint.MaxValue;
                    break;
                case 1: // Only this one

                    // Only the mesh under the pointer and its mirror partner; with no hit, both
                    // masks are 0.
                    JMonoSingleton<DecalManager>.Instance.projectorDecal.filter = (uint)(_ctrl.hitReceiver != null ? 1 << _ctrl.hitReceiver.meshIndex : 0);
                    JMonoSingleton<DecalManager>.Instance.projectorDecal.mirroredFilter = (uint)(_ctrl.hitReceiver != null ? 1 << _ctrl.hitReceiver.MirroredIndex : 0);
                    break;
                case 2: // Custom
                    JMonoSingleton<DecalManager>.Instance.projectorDecal.filter = JMonoSingleton<DecalManager>.Instance.currentCustomFilter;
                    var currentCustomFilterMirrored = (uint)0;
                    // The mirrored mask gets the MirroredIndex bit of each receiver in the custom
                    // mask. Custom 011, with receiver 1 mirrored to 3 and receiver 0 unpaired,
                    // gives 1001.
                    uint toTestFilter = JMonoSingleton<DecalManager>.Instance.currentCustomFilter;
                    foreach(var receiver in JMonoSingleton<DecalRendering>.Instance.CurrentModelRoot.DecalReceiverList)
                    {
                        if((toTestFilter & (1 << receiver.meshIndex)) != 0)
                        {
                            currentCustomFilterMirrored += (uint)(1 << receiver.MirroredIndex);
                        }
                    }
                    JMonoSingleton<DecalManager>.Instance.projectorDecal.mirroredFilter = currentCustomFilterMirrored;
                    break;                    
            }

            if (ray)
                ray.gameObject.SetActive(_ctrl.hitReceiver != null);
        }


        void OnDestroy()
        {
            if (ray)
                Destroy(ray.gameObject);
        }
    }
}
