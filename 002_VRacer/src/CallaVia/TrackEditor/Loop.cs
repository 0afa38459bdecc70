/*
 * Defines a track segment that traces a vertical circle of radius extraData.radius while drifting
 * sideways by extraData.sideOffset, so the path can pass beside its own entry. LocalPosition
 * places each sample on that circle and applies roll along the direction toward the circle's
 * centre. Editor handles resize the radius, the sideways drift and the height, and report each
 * change through _onDrag. Save and Load store the base and loop settings together as JSON.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace CallaVia.TrackEditor {
    public class Loop : CustomSegmentBase {
        public SettingsLoop extraData;

        public override int Type => 1;

        public override void Init() {
            extraData.radius = 100;
            extraData.sideOffset = 40;
            base.Init();
        }

        /// <summary>
        /// The length is the circle's circumference and ignores the sideways drift: radius 100
        /// gives about 628.3.
        /// </summary>
        public override float Length => extraData.radius * Mathf.PI * 2f;

        public override Vector3 LocalPosition(float t, float offset = 0.5f) {
            var right_offset = RightOffset(t, offset);
            // loopMove is the unit vector from the track toward the circle's centre; at t = 0 it
            // is up, giving position 0, and at t = 0.5 it is down, giving height 2 × radius.
            var loopMove = -(Quaternion.Euler(-t * 360, 0, 0) * Vector3.down);
            var loopPosition = (Vector3.up - loopMove) * extraData.radius
            + CurveUtils.EaseInOut(t) * extraData.sideOffset * Vector3.right;
            var roll = RollRad(t);
            // The roll tilt's vertical part is applied along loopMove, so it follows the circle's
            // inward direction, while the height curve is added straight up.
            return loopPosition + (
            new Vector3(
                right_offset * Mathf.Cos(roll),
                0,
                0
            ) + (right_offset * Mathf.Sin(-roll) + RollVerticalOffset(t, roll)) * loopMove
            ) + heightController.Value(t) * Vector3.up;
        }

        public override void CreateGizmo(int mode, Action<CustomSegmentBase> OnDrag) {
            _onDrag = OnDrag;

            RemoveGizmos();
            // Only modes 0, 1 and 4 build handles; modes 2 and 3 end with none.
            switch (mode) {
                case 0: CreateShapeGizmo(); break;
                case 1: CreateHeightGizmo(); break;
                case 4:
                    CreateShapeGizmo();
                    CreateHeightGizmo();
                    break;
            }
            AddGizmos();
        }

        private void CreateShapeGizmo() {
            var r = new AxisMoveGizmo(transform);
            r.OnRefresh += (h) => {
                // The radius handle stands at half the side offset and spans the full diameter,
                // which OnRadiusGizmoDrag halves again.
                h.position = (.5f * extraData.sideOffset) * Vector3.right;
                (h as AxisMoveGizmo).direction = Vector3.up;
                (h as AxisMoveGizmo).distance = extraData.radius * 2;
            };
            r.NotifyRefresh();
            r.OnDrag += OnRadiusGizmoDrag;
            _gizmoList.Add(r);

            var side = new AxisMoveGizmo(transform);
            side.OnRefresh += (h) => {
                h.position = Vector3.zero;
                (h as AxisMoveGizmo).direction = Vector3.right;
                (h as AxisMoveGizmo).distance = extraData.sideOffset;
            };
            side.NotifyRefresh();
            side.OnDrag += OnSideOffsetGizmoDrag;
            _gizmoList.Add(side);
        }

        private void CreateHeightGizmo() {
            var h = new AxisMoveGizmo(transform);
            h.color = red;
            h.colorHover = redHover;
            h.OnRefresh += (e) => {
                // The height handle stands at the full side offset and, unlike Jump's, has no
                // extra length added.
                e.position = extraData.sideOffset * Vector3.right;
                (e as AxisMoveGizmo).direction = Vector3.up;
                (e as AxisMoveGizmo).distance = data.height;
            };
            h.NotifyRefresh();
            h.OnDrag += OnHeightGizmoDrag;
            _gizmoList.Add(h);
        }

        // move vertically
        private void OnRadiusGizmoDrag(BaseGizmo g, Vector3 position) {
            // The radius is at least 40: a diameter of 300 gives 150, while one of 50 gives 40.
            extraData.radius = Mathf.Max(40, (g as AxisMoveGizmo).distance / 2);
            _onDrag?.Invoke(this);
        }

        // move horizontally
        private void OnSideOffsetGizmoDrag(BaseGizmo g, Vector3 position) {
            var minOffset = 40;
            extraData.sideOffset = (g as AxisMoveGizmo).distance;
            // The magnitude is pushed to at least 40 while keeping the sign: 10 becomes 40, -5
            // becomes -40, and 0 becomes 40 because Mathf.Sign(0) returns 1.
            if (Mathf.Abs(extraData.sideOffset) < minOffset)
                extraData.sideOffset = Mathf.Sign(extraData.sideOffset) * minOffset;
            _onDrag?.Invoke(this);
        }

        private void OnHeightGizmoDrag(BaseGizmo g, Vector3 position) {
            data.height = (g as AxisMoveGizmo).distance;
            _onDrag?.Invoke(this);
        }

        public override SaveSegment Save() {
            ToSave toSave = new ToSave(data, extraData);
            return new SaveSegment(Type, JsonConvert.SerializeObject(toSave));
        }

        public override void Load(SaveSegment d) {
            var g = JsonConvert.DeserializeObject<ToSave>(d.data);
            data = g.data;
            // Only the base settings go through FixDefaultValues; radius and sideOffset come
            // straight from the JSON with no minimum applied.
            data.FixDefaultValues();
            extraData = g.extraData;
        }

        [Serializable]
        private struct ToSave {
            public SettingsBase data;
            public SettingsLoop extraData;

            public ToSave(SettingsBase d, SettingsLoop e) {
                data = d;
                extraData = e;
            }
        }

        [Serializable]
        public struct SettingsLoop {
            public float radius;
            public float sideOffset;
        }
    }
}
