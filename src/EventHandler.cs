/*
 * Turns the caller's current and previous position and rotation of a held object into named
 * events. Each public entry point gets a position delta by subtraction and a rotation delta as
 * Inverse(previous) * current. It then raises a position event followed by a rotation event. Each
 * event carries the stage name, both objects, and the current, previous and delta values. The
 * class keeps no state between calls, and an event with no subscribers is skipped.
 */
namespace VRHands {
    using System;
    using UnityEngine;
/// <summary>
/// 这个类只是用来处理事件分发
/// </summary>
    public class EventHandler {
        /// <summary>
        /// Receives BeginMove, Moving and EndMove payloads, so handlers tell the stages apart by
        /// the Name field.
        /// </summary>
        public Action<EventData<Vector3>> PosEvent; //位置事件
        public Action<EventData<Quaternion>> RotEvent;//方向事件

        /// <summary>
        /// These strings go into EventData.Name, and subscribers must compare against these exact
        /// values to recognise a stage.
        /// </summary>
        private static string BeginMove = "BeginMove";
        private static string EndMove = "EndMove";
        private static string Moving = "Moving";

        private static string BeginRotate = "BeginRotate";
        private static string EndRotate = "EndRotate";
        private static string Rotating = "Rotating";

        public void OnBeginTsfm(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Vector3 currentPos, Vector3 previousPos, Quaternion currentRot, Quaternion previousRot) {
            Vector3 detlaPos = currentPos - previousPos;
            // This is the rotation from previous to current in previous's local frame, so previous
            // * delta gives current. For example, previous 90° about Y and current 120° about Y
            // give a delta of 30° about Y.
            Quaternion detlaRot = Quaternion.Inverse(previousRot) * currentRot;
            // The move is raised before the rotate, so a handler listening to both sees the
            // position change first.
            OnBeginMove(holdingObj, holdingObjDesiredTrans, currentPos, previousPos, detlaPos);
            OnBeginRotate(holdingObj, holdingObjDesiredTrans, currentRot, previousRot, detlaRot);
        }

        /// <summary>
        /// Same delta computation as OnBeginTsfm, but the events are tagged EndMove and EndRotate.
        /// </summary>
        public void OnEndTsfm(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Vector3 currentPos, Vector3 previousPos, Quaternion currentRot, Quaternion previousRot) {
            Vector3 detlaPos = currentPos - previousPos;
            Quaternion deltaRot = Quaternion.Inverse(previousRot) * currentRot;
            OnEndMove(holdingObj, holdingObjDesiredTrans, currentPos, previousPos, detlaPos);
            OnEndRotate(holdingObj, holdingObjDesiredTrans, currentRot, previousRot, deltaRot);
        }

        /// <summary>
        /// The caller supplies the previous values, so each delta is relative to whatever was
        /// passed in, not to an earlier call.
        /// </summary>
        public void OnTsfming(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Vector3 currentPos, Vector3 previousPos, Quaternion currentRot, Quaternion previousRot) {
            Vector3 detlaPos = currentPos - previousPos;
            Quaternion deltaRot = Quaternion.Inverse(previousRot) * currentRot;
            OnMoving(holdingObj, holdingObjDesiredTrans, currentPos, previousPos, detlaPos);
            OnRotating(holdingObj, holdingObjDesiredTrans, currentRot, previousRot, deltaRot);
        }

        private void OnBeginMove(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Vector3 current, Vector3 previous, Vector3 delta) {
            // With no subscribers nothing is allocated or called, and each call builds a fresh
            // payload rather than reusing one.
            if (PosEvent != null) {
                PosEvent(new EventData<Vector3>() {
                    Name = BeginMove,
                    HoldingObj = holdingObj,
                    HoldingObjDesiredTrans = holdingObjDesiredTrans,
                    Current = current,
                    Previous = previous,
                    Delta = delta
                });
            }
        }

        private void OnEndMove(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Vector3 current, Vector3 previous, Vector3 delta) {
            if (PosEvent != null) {
                PosEvent(new EventData<Vector3>() {
                    Name = EndMove,
                    HoldingObj = holdingObj,
                    HoldingObjDesiredTrans = holdingObjDesiredTrans,
                    Current = current,
                    Previous = previous,
                    Delta = delta
                });
            }
        }

        private void OnMoving(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Vector3 current, Vector3 previous, Vector3 delta) {
            if (PosEvent != null) {
                PosEvent(new EventData<Vector3>() {
                    Name = Moving,
                    HoldingObj = holdingObj,
                    HoldingObjDesiredTrans = holdingObjDesiredTrans,
                    Current = current,
                    Previous = previous,
                    Delta = delta
                });
            }
        }

        private void OnBeginRotate(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Quaternion current, Quaternion previous, Quaternion delta) {
            // Rotation payloads mirror the move payloads, with Quaternion values in place of
            // Vector3.
            if (RotEvent != null) {
                RotEvent(new EventData<Quaternion>() {
                    Name = BeginRotate,
                    HoldingObj = holdingObj,
                    HoldingObjDesiredTrans = holdingObjDesiredTrans,
                    Current = current,
                    Previous = previous,
                    Delta = delta
                });
            }
        }

        private void OnEndRotate(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Quaternion current, Quaternion previous, Quaternion delta) {
            if (RotEvent != null) {
                RotEvent(new EventData<Quaternion>() {
                    Name = EndRotate,
                    HoldingObj = holdingObj,
                    HoldingObjDesiredTrans = holdingObjDesiredTrans,
                    Current = current,
                    Previous = previous,
                    Delta = delta
                });
            }
        }

        private void OnRotating(
            GameObject holdingObj, GameObject holdingObjDesiredTrans,
            Quaternion current, Quaternion previous, Quaternion delta) {
            if (RotEvent != null) {
                RotEvent(new EventData<Quaternion>() {
                    Name = Rotating,
                    HoldingObj = holdingObj,
                    HoldingObjDesiredTrans = holdingObjDesiredTrans,
                    Current = current,
                    Previous = previous,
                    Delta = delta
                });
            }
        }
    }

    /// <summary>
    /// The same payload shape serves both events: T is Vector3 for moves and Quaternion for
    /// rotations. The sender derives Delta from Current and Previous.
    /// </summary>
    public class EventData<T> {
        public string Name;
        /// <summary>
        /// Both objects are passed through as the caller gave them, and this class never reads or
        /// changes them.
        /// </summary>
        public GameObject HoldingObj;
        public GameObject HoldingObjDesiredTrans;
        public T Current;
        public T Previous;
        public T Delta;
    }
}
