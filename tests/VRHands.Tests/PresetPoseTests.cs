/*
 * Checks how preset hand poses on a grabbable steer a grab. Each pose is recorded by placing one
 * or more hands at an offset from the object with a given finger curl, then stored as a
 * GrabbablePose component. The tests grab from chosen controller positions and check which pose is
 * picked, where the hand lands and how far its fingers bend. They also check the settings the pose
 * pushes onto the Grabbable while it is held, and that the last release puts them back.
 */
using UnityEngine;
using VRHands.Example;
using Xunit;

namespace VRHands.Tests
{
    public class PresetPoseTests : SceneTest
    {
        /// <summary>
        /// Centre of the posed object, 0.6 m to the side of the box SceneTest builds at the origin.
        /// </summary>
        static readonly Vector3 At = new Vector3(0.6f, 0.05f, -1.5f);
        readonly GameObject obj;

        public PresetPoseTests()
        {
            // built inactive so the Grabbable's Awake sees the poses added by the tests
            obj = new GameObject("PresetBox");
            obj.SetActive(false);
            obj.transform.position = At;
            obj.transform.localScale = Vector3.one * 0.1f;
            obj.AddComponent<BoxCollider>();
            obj.AddComponent<Grabbable>();
        }

        /// <summary>
        /// Records each given hand at At + handOffset, curled by curl, storing its pose relative to
        /// obj. Each hand is then uncurled so the next hand or check starts open. The skeleton's
        /// name becomes the pose's alias.
        /// </summary>
        GrabbablePose AddPose(string name, Vector3 handOffset, float curl, params Hand[] hands)
        {
            var skeleton = ScriptableObject.CreateInstance<HandSkeletonPose>();
            skeleton.name = name;
            foreach (var h in hands)
            {
                h.transform.position = At + handOffset;
                DemoScene.Curl(h, curl);
                HandSkeletonPoseUtils.StoreHandPoseToDataFile(h, skeleton, h.left, true, obj.transform);
                DemoScene.Curl(h, 0);
            }
            var pose = obj.AddComponent<GrabbablePose>();
            pose.HandSkeletonPose = skeleton;
            return pose;
        }

        /// <summary>
        /// Local rotation of the first joint under finger entry 2. After a curl of 50 the asserts
        /// expect Euler(50, 0, 0) here, and identity once the hand is open.
        /// </summary>
        static Quaternion Bend(Hand h) => h.fingers[2].transform.GetChild(0).localRotation;

        [Fact]
        public void TheNearestPoseShapesTheHandAndItsSettingsLastUntilRelease()
        {
            // Top is DoubleHand, while Pinch keeps its unset SupportMode, which the singleHandOnly
            // check below shows to mean one hand only.
            AddPose("Top", new Vector3(0, 0.15f, -0.2f), 20, hand).SupportMode = PoseSupportMode.DoubleHand;
            var pinch = AddPose("Pinch", new Vector3(0, 0.15f, -0.05f), 50, hand);
            pinch.IsFollowVRRotationEnabled = false;
            obj.SetActive(true);
            var grabbable = obj.GetComponent<Grabbable>();

            // the hand's root is nearer Top's offset, its middle finger nearer Pinch's
            MoveController(At + new Vector3(0, 0.15f, -0.14f));
            hand.Grab();
            Frames(1);
            Assert.Equal(grabbable, hand.holdingObj);
            Assert.Same(pinch, grabbable.CurrentPose);
            // The hand is moved to Pinch's stored offset, 0.09 m along z from where the controller
            // put it.
            Near(At + new Vector3(0, 0.15f, -0.05f), hand.transform.position);
            Assert.True(Bend(hand) == Quaternion.Euler(50, 0, 0));
            // Pinch was recorded only from the right hand, and while it is held the Grabbable's
            // hand type, single-hand flag and rotation-follow flag take Pinch's values.
            Assert.Equal(HandType.right, grabbable.handType);
            Assert.True(grabbable.singleHandOnly);
            Assert.False(grabbable.isFollowVRRotationEnabled);
            Assert.Equal("Pinch", grabbable.CurrentPoseAliasName);

            // Release must restore the values the Grabbable had before the grab (both hands, not
            // single-hand, rotation follow on), clear the alias and open the fingers.
            hand.Release();
            Frames(1);
            Assert.Null(grabbable.CurrentPose);
            Assert.Equal(HandType.both, grabbable.handType);
            Assert.False(grabbable.singleHandOnly);
            Assert.True(grabbable.isFollowVRRotationEnabled);
            Assert.Equal("", grabbable.CurrentPoseAliasName);
            Assert.True(Bend(hand) == Quaternion.identity);
        }

        [Fact]
        public void ASecondHandTakesTheFirstHandsPoseAndTheDefaultsWaitForTheLastHand()
        {
            // A left hand on its own controller, so both hands can be recorded into the same poses
            // and hold the object together.
            var leftController = DemoScene.BuildController("LeftController", new Vector3(-0.6f, 0.6f, 0));
            var left = DemoScene.BuildHand(true, leftController);
            AddPose("Side", new Vector3(-0.1f, 0.15f, -0.05f), 20, hand, left).SupportMode = PoseSupportMode.DoubleHand;
            var pinch = AddPose("Pinch", new Vector3(0, 0.15f, -0.05f), 50, hand, left);
            pinch.SupportMode = PoseSupportMode.DoubleHand;
            pinch.IsFollowVRRotationEnabled = false;
            obj.SetActive(true);
            var grabbable = obj.GetComponent<Grabbable>();

            MoveController(At + new Vector3(0, 0.15f, -0.15f));
            hand.Grab();
            // the left hand's middle finger is nearest Side's offset, yet it gets Pinch
            leftController.position = At + new Vector3(-0.1f, 0.15f, -0.15f);
            // Two frames, as in MoveController, because the hand's joint follows its controller
            // one frame late.
            Frames(2);
            left.Grab();
            Frames(1);
            Assert.Equal(grabbable, left.holdingObj);
            // The left hand takes the pose already in use, and handType now reads both, since both
            // hands were recorded into Pinch.
            Assert.Same(pinch, grabbable.CurrentPose);
            Assert.Equal(HandType.both, grabbable.handType);
            Near(At + new Vector3(0, 0.15f, -0.05f), left.transform.position);
            Assert.True(Bend(left) == Quaternion.Euler(50, 0, 0));

            // After the first hand lets go, Pinch and its settings stay while the left hand still
            // holds.
            hand.Release();
            Frames(1);
            Assert.Same(pinch, grabbable.CurrentPose);
            Assert.False(grabbable.isFollowVRRotationEnabled);
            // No frame runs here, so the pose and the defaults are reset within the last hand's
            // Release.
            left.Release();
            Assert.Null(grabbable.CurrentPose);
            Assert.True(grabbable.isFollowVRRotationEnabled);
            Assert.Equal("", grabbable.CurrentPoseAliasName);
        }
    }
}
