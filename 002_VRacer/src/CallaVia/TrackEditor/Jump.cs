/*
 * Defines a track segment that runs straight forward over data.length while sitting lowered by
 * extraData.gap along its whole length. LocalPosition builds the sampled path from the base
 * class's offset, roll and height helpers plus that gap. CreateGizmo attaches editor handles whose
 * drag callbacks write into data or extraData and then report the change through _onDrag. Save and
 * Load round-trip both settings blocks as one JSON object.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace CallaVia.TrackEditor {
    public class Jump : CustomSegmentBase {

        /// <summary>
        /// Added to the height handle's length on refresh and subtracted again on drag, so the
        /// handle tip sits 10 units beyond data.height.
        /// </summary>
        private float heightGizmoOffset = 10;

        public SettingsJump extraData;


        public override int Type => 2;

        public override void Init() {
            // Starts the gap at -10, the largest value OnGapGizmoDrag allows, before the base
            // initialization runs.
            extraData.gap = -10;
            base.Init();
        }

        public override Vector3 LocalPosition(float t, float offset = 0.5f) {
            var right_offset = RightOffset(t, offset);
            var roll = RollRad(t);
            // Lateral offset and roll tilt come from the base helpers; y also adds the height
            // curve and the constant gap, and z grows linearly, so t = 0.5 with length 100 gives z
            // = 50.
            return new Vector3(
                right_offset * Mathf.Cos(roll),
                right_offset * Mathf.Sin(-roll) + RollVerticalOffset(t, roll) + heightController.Value(t) + extraData.gap,
                data.length * t
            );
        }

        public override void CreateGizmo(int mode, Action<CustomSegmentBase> OnDrag) {
            _onDrag = OnDrag;

            RemoveGizmos();
            // Modes 0 to 3 pick shape, height, roll or slope handles and mode 4 builds all of
            // them; any other mode leaves the segment with no handles once the old ones are
            // removed.
            switch (mode) {
                case 0: CreateShapeGizmo(); break;
                case 1: CreateHeightGizmo(); break;
                case 2: CreateRollGizmo(); break;
                case 3: CreateSlopeGizmo(); break;
                case 4:
                    CreateShapeGizmo();
                    CreateHeightGizmo();
                    CreateRollGizmo();
                    CreateSlopeGizmo();
                    break;
            }
            AddGizmos();
        }

        private void CreateShapeGizmo() {
            var xz = new AxisMoveGizmo(transform);
            xz.color = blue;
            xz.colorHover = blueHover;
            xz.OnRefresh += (e) => {
                // The length handle starts at the lowered origin and points forward with the
                // current length as its distance.
                e.position = extraData.gap * Vector3.up;
                (e as AxisMoveGizmo).direction = Vector3.forward;
                (e as AxisMoveGizmo).distance = data.length;
            };
            xz.NotifyRefresh();
            xz.OnDrag += OnEndGizmoDrag;
            _gizmoList.Add(xz);
        }

        private void CreateHeightGizmo() {
            var h = new AxisMoveGizmo(transform);
            h.color = red;
            h.colorHover = redHover;
            h.OnRefresh += (e) => {
                e.position = EndPositionForHeightGizmo();
                (e as AxisMoveGizmo).direction = Vector3.up;
                (e as AxisMoveGizmo).distance = data.height + heightGizmoOffset;
            };
            h.NotifyRefresh();
            h.OnDrag += OnHeightGizmoDrag;
            _gizmoList.Add(h);
            // A second upward axis controls the gap; it starts at the lowered origin and its
            // distance is the gap value itself.
            var gap = new AxisMoveGizmo(transform);
            gap.OnRefresh += (e) => {
                e.position = extraData.gap * Vector3.up;
                (e as AxisMoveGizmo).direction = Vector3.up;
                (e as AxisMoveGizmo).distance = extraData.gap;
            };
            gap.NotifyRefresh();
            gap.OnDrag += OnGapGizmoDrag;
            _gizmoList.Add(gap);
        }

        private void CreateRollGizmo() {
            var rr = new RotateGizmo(transform);
            rr.OnRefresh += (r) => {
                r.position = EndPositionForGizmo();
                (r as RotateGizmo).forward = Vector3.up;
                (r as RotateGizmo).right = Vector3.Cross(Vector3.up, LocalForward(1, 0.5f)).normalized;
            };
            rr.NotifyRefresh();
            // The roll range is symmetric around zero and the handle starts at the stored exit
            // roll.
            rr.minAngle = -rollLimit;
            rr.maxAngle = rollLimit;
            rr.currentAngle = data.outRoll;
            rr.OnDrag += OnRollGizmoDrag;
            _gizmoList.Add(rr);
        }

        private void CreateSlopeGizmo() {
            var sr = new RotateGizmo(transform);
            sr.OnRefresh += (s) => {
                s.position = EndPositionForGizmo();
                (s as RotateGizmo).forward = Vector3.Scale(new Vector3(1, 0, 1), LocalForward(1, 0.5f)).normalized;
                (s as RotateGizmo).right = -Vector3.up;
            };
            sr.NotifyRefresh();
            sr.minAngle = -slopeLimit;
            sr.maxAngle = slopeLimit;
            sr.currentAngle = OutTangentToAngle();
            sr.OnDrag += OnTangentGizmoDrag;
            _gizmoList.Add(sr);
        }

        /// <summary>
        /// Converts the exit tangent to a handle angle in degrees with a sign flip: outTangent -1
        /// gives atan(1) = 45; AngleToOutTangent is its inverse, mapping 45 back to -1.
        /// </summary>
        private float OutTangentToAngle()
        => Mathf.Atan(-data.outTangent) * Mathf.Rad2Deg;

        private float AngleToOutTangent(float angle)
        => -Mathf.Tan(angle * Mathf.Deg2Rad);

        /// <summary>
        /// Anchors the roll and slope handles at the segment end, raised by the height curve at t =
        /// 1 and lowered by the gap.
        /// </summary>
        private Vector3 EndPositionForGizmo()
        => new Vector3(0, extraData.gap + heightController.Value(1), data.length);

        /// <summary>
        /// The height handle starts at the gap level instead, so its length measures the height
        /// from there.
        /// </summary>
        private Vector3 EndPositionForHeightGizmo()
        => new Vector3(0, extraData.gap, data.length);

        private void OnRollGizmoDrag(BaseGizmo g, Vector3 position) {
            data.outRoll = (g as RotateGizmo).currentAngle;
            // Angles within 2 degrees of zero snap to exactly 0: 1.5 becomes 0 while 2.5 stays.
            if (Mathf.Abs(data.outRoll) < 2)
                data.outRoll = 0;
            _onDrag?.Invoke(this);
        }

        private void OnTangentGizmoDrag(BaseGizmo g, Vector3 position) {
            data.outTangent = AngleToOutTangent((g as RotateGizmo).currentAngle);
            _onDrag?.Invoke(this);
        }

        private void OnHeightGizmoDrag(BaseGizmo g, Vector3 position) {
            // Removes the heightGizmoOffset added on refresh, so a handle length of 35 stores
            // height 25.
            data.height = (g as AxisMoveGizmo).distance - heightGizmoOffset;
            _onDrag?.Invoke(this);
        }

        private void OnGapGizmoDrag(BaseGizmo g, Vector3 position) {
            // Caps the gap at -10: dragging to -4 or higher still stores -10, while -30 is kept.
            extraData.gap = Mathf.Min(-10, (g as AxisMoveGizmo).distance);
            _onDrag?.Invoke(this);
        }

        private void OnEndGizmoDrag(BaseGizmo g, Vector3 position) {
            // Length follows the dragged z but never falls below 10.
            data.length = Mathf.Max(10, position.z);
            _onDrag?.Invoke(this);
        }

        public override SaveSegment Save() {
            // Both settings blocks are wrapped in ToSave so one JSON string carries them, tagged
            // with Type 2.
            ToSave toSave = new ToSave(data, extraData);
            return new SaveSegment(Type, JsonConvert.SerializeObject(toSave));
        }

        public override void Load(SaveSegment d) {
            // Load restores from that JSON without calling Init; FixDefaultValues runs on data
            // only, so extraData.gap keeps whatever the JSON held.
            var s = JsonConvert.DeserializeObject<ToSave>(d.data);
            data = s.data;
            data.FixDefaultValues();
            extraData = s.extraData;
        }


        [Serializable]
        private struct ToSave {
            public SettingsBase data;
            public SettingsJump extraData;

            public ToSave(SettingsBase d, SettingsJump e) {
                data = d;
                extraData = e;
            }
        }

        [Serializable]
        public struct SettingsJump {
            public float gap;
        }
    }
}
