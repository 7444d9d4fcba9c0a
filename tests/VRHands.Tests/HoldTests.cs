/*
 * Drives BySelf holding through the SceneTest scene. A position modifier clamps where the box may
 * go, and the box's EventHandler reports each move and turn as begin, ongoing and end events.
 * Rotation following can be turned off, and SwitchMode hands control to a FixedJoint on the hand
 * and back. A hand dragged beyond maxFollowDistance lets go only of objects marked
 * releaseOnTeleport.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace VRHands.Tests
{
    /// <summary>
    /// Objects held BySelf (the box's default mode) move themselves toward where the controller
    /// wants them, through their TransformModifier.
    /// </summary>
    public class HoldTests : SceneTest
    {
        void LimitHeight(float maxY)
        {
            box.tsfmModifier.isPosModified = true;
            // The modifier edits the proposed position in place: with maxY 0.2 a proposed y of
            // 0.55 becomes 0.2, while anything lower passes unchanged.
            box.tsfmModifier.PosModifier = (ref Vector3 current, Vector3 previous) => current.y = Mathf.Min(current.y, maxY);
        }

        [Fact]
        public void AModifiedObjectStopsAtItsLimitAndRaisesMoveAndRotateEvents()
        {
            LimitHeight(0.2f);
            var moves = new List<EventData<Vector3>>();
            var turns = new List<EventData<Quaternion>>();
            box.EventHandler.PosEvent += moves.Add;
            box.EventHandler.RotEvent += turns.Add;
            GrabBox();
            var start = box.transform.position;
            // The palm's place in the box's local space, used later to show the hand stays on the
            // box even when the box stops.
            var palmOnBox = box.transform.InverseTransformPoint(hand.palmTransform.position);

            controller.position += new Vector3(0.05f, 0, 0);
            Frames(1);
            var moving = moves.Last();
            Assert.Equal("Moving", moving.Name);
            Near(new Vector3(0.05f, 0, 0), moving.Delta);
            Near(box.transform.position, moving.Current);
            Near(start + new Vector3(0.05f, 0, 0), box.transform.position);

            controller.rotation = Quaternion.Euler(0, 30, 0);
            Frames(1);
            Assert.Equal("Rotating", turns.Last().Name);
            Assert.True(turns.Last().Delta == Quaternion.Euler(0, 30, 0));
            Assert.True(box.transform.rotation == Quaternion.Euler(0, 30, 0));

            controller.position += new Vector3(0, 0.5f, 0);
            Frames(2);
            Assert.Equal(0.2f, box.transform.position.y, 4);
            // The event carries the unclamped target as well as the clamped position.
            Assert.Equal(start.y + 0.5f, moves.Last().HoldingObjDesiredTrans.transform.position.y, 3);
            Near(palmOnBox, box.transform.InverseTransformPoint(hand.palmTransform.position));

            hand.Release();
            // Distinct keeps first-seen order, so each stream's first events must be begin, then
            // ongoing, then end.
            Assert.Equal(new[] { "BeginMove", "Moving", "EndMove" }, moves.Select(m => m.Name).Distinct());
            Assert.Equal(new[] { "BeginRotate", "Rotating", "EndRotate" }, turns.Select(m => m.Name).Distinct());
            // The end event's delta spans the whole hold: the box's total shift from its start and
            // the full 30-degree turn.
            Near(box.transform.position - start, moves.Last().Delta);
            Assert.True(turns.Last().Delta == Quaternion.Euler(0, 30, 0));
        }

        [Fact]
        public void WithoutFollowingRotationTheObjectKeepsItsRotation()
        {
            box.isFollowVRRotationEnabled = false;
            GrabBox();
            controller.rotation = Quaternion.Euler(0, 45, 0);
            controller.position += Vector3.up * 0.1f;
            Frames(1);
            Assert.True(box.transform.rotation == Quaternion.identity);
            Assert.Equal(0.15f, box.transform.position.y, 3);
        }

        [Fact]
        public void SwitchModeMovesControlBetweenTheObjectAndTheHandsJoint()
        {
            GrabBox();
            var body = box.GetComponent<Rigidbody>();
            box.SwitchMode(BeControlledMode.ByHand);
            // ByHand control works through a FixedJoint added to the hand; switching back to
            // BySelf removes it and zeroes the body's velocity.
            Assert.NotNull(hand.GetComponent<FixedJoint>());
            var start = box.transform.position;
            MoveController(controller.position + Vector3.right * 0.1f);
            Near(start + Vector3.right * 0.1f, box.transform.position);

            body.velocity = Vector3.one;
            box.SwitchMode(BeControlledMode.BySelf);
            Frames(1);
            Assert.Null(hand.GetComponent<FixedJoint>());
            Assert.True(body.velocity == Vector3.zero);
        }

        [Fact]
        public void AHandPulledPastItsMaximumDistanceLetsGoOnlyOfATeleportReleasedObject()
        {
            LimitHeight(0.2f);
            GrabBox();
            controller.position += Vector3.up;
            Frames(2);
            Assert.Equal(box, hand.holdingObj);
            // Pulled 1 up while the box is clamped at 0.2, the hand stays with the box beyond
            // maxFollowDistance and keeps holding, since the box is not set to releaseOnTeleport.
            Assert.True(Vector3.Distance(hand.transform.position, controller.position) > hand.maxFollowDistance);

            box.releaseOnTeleport = true;
            Frames(1);
            Assert.Null(hand.holdingObj);
            Assert.Equal(0, box.HeldCount());
            // Once releaseOnTeleport is set, the next frame drops the box and the hand jumps back
            // to the controller.
            Near(controller.position, hand.transform.position);
        }
    }
}
