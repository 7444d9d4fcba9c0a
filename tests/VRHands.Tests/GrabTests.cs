/*
 * Exercises grabbing in the SceneTest scene. It covers a ByHand hold that tracks the controller
 * and throws on release, and a free-style grab that bends the fingers onto a cached copy of the
 * object built by the hand's pose generator. It also checks the rules that let two hands share one
 * object.
 */
using System.Linq;
using UnityEngine;
using VRHands.Example;
using Xunit;

namespace VRHands.Tests
{
    public class GrabTests : SceneTest
    {
        [Fact]
        public void ByHandHoldFollowsTheControllerAndReleaseThrows()
        {
            box.beControlledMode = BeControlledMode.ByHand;
            var events = "";
            box.OnGrabbed.AddListener(() => events += "grabbed ");
            box.OnReleased.AddListener(() => events += "released");
            var body = box.GetComponent<Rigidbody>();

            GrabBox();
            Assert.Equal(box, hand.holdingObj);
            Assert.Equal(1, body.mass);
            var start = box.transform.position;
            MoveController(controller.position + new Vector3(0.1f, 0.05f, 0));
            Near(start + new Vector3(0.1f, 0.05f, 0), box.transform.position);

            // Five steps of 0.02 upward, one per frame, are the motion that release turns into the
            // throw velocity of (0, 1, 0) checked below.
            for (int i = 0; i < 5; i++)
            {
                controller.position += new Vector3(0, 0.02f, 0);
                Frames(1);
            }
            hand.Release();
            Frames(1);
            Assert.Null(hand.holdingObj);
            Assert.Equal("grabbed released", events);
            Assert.Equal(2, body.mass);
            Near(new Vector3(0, 1, 0), body.velocity, 1e-3f);
            Assert.True(box.IsThrowing());
        }

        [Fact]
        public void AFreeStyleGrabBendsTheFingersOntoTheObjectsCopy()
        {
            GrabBox();
            var generator = hand.handPoseGenerator;
            Assert.True(HandPoseMgr.Instance.ObjCacheDict.ContainsKey("Box"));
            // the palm lies on the box's top and the fingers copy the generator's bends
            Assert.Equal(0.11f, hand.palmTransform.position.y, 3);
            for (int i = 0; i < hand.fingers.Length; i++)
            {
                // Each finger tip, measured from its own hand's root, must match the generator's
                // exactly.
                Assert.True(hand.fingers[i].Tip.position - hand.transform.position == generator.fingers[i].Tip.position - generator.transform.position);
            }
            var index = generator.fingers[1].Tip;
            // The generator's index tip must touch a collider within 0.011, showing the fingers
            // closed onto the copy.
            Assert.True(Physics.CheckSphere(index.position, 0.011f, LayerManager.GetAllSupportLayerMask()));
            var bend = Quaternion.Angle(Quaternion.identity, hand.fingers[1].transform.GetChild(0).localRotation);
            // The index finger's first joint is bent, but by less than 60 degrees.
            Assert.InRange(bend, 1, 59);

            hand.Release();
            Assert.True(hand.fingers[1].transform.GetChild(0).localRotation == Quaternion.identity);

            // under a scaled parent the copy takes the box's world size
            var parent = new GameObject("Scaled").transform;
            parent.localScale = Vector3.one * 2;
            // SetParent keeps the box's world pose, so its world size is unchanged; the palm stays
            // at 0.11 only if the copy is sized from the world scale.
            box.transform.SetParent(parent);
            GrabBox();
            Assert.Equal(0.11f, hand.palmTransform.position.y, 3);
        }

        [Fact]
        public void TwoHandsShareAnObjectUnlessItIsSingleHandedOrMadeForOneSide()
        {
            var leftController = DemoScene.BuildController("LeftController", controller.position);
            var leftHand = DemoScene.BuildHand(true, leftController);
            Frames(1);
            var released = 0;
            box.OnReleased.AddListener(() => released++);
            leftController.position = new Vector3(0, 0.2f, -0.05f);

            box.handType = HandType.right;
            GrabBox();
            leftHand.Grab();
            // A box made for the right hand refuses the left hand.
            Assert.Null(leftHand.holdingObj);

            box.handType = HandType.both;
            leftHand.Grab();
            Assert.Equal(new[] { hand, leftHand }, box.heldBy);
            hand.Release();
            // With another hand still holding, release fires no OnReleased; it fires once the last
            // hand lets go.
            Assert.Equal(0, released);
            Assert.Equal(box, leftHand.holdingObj);
            leftHand.Release();
            Assert.Equal(1, released);

            box.singleHandOnly = true;
            GrabBox();
            leftHand.Grab();
            // With singleHandOnly, the second grab takes the box from the first hand instead of
            // sharing it.
            Assert.Null(hand.holdingObj);
            Assert.Equal(new[] { leftHand }, box.heldBy);
        }
    }
}
