/*
 * Covers the hand's special-case rules. Registered names give the invisible pose, which hides the
 * hand while it holds. An index finger touching a HandIgnoredObj, or its solid child, turns the
 * hand's solid colliders off. Colliders under a Grabbable get a GrabbableChild with a depth, so
 * grabbing them grabs the parent. A GrabbableProxy brings its mandator to the grab, and during
 * rendering a holding hand is drawn at its place on the object.
 */
using System.Linq;
using UnityEngine;
using VRHands.Example;
using Xunit;

namespace VRHands.Tests
{
    public class HandRuleTests : SceneTest
    {
        /// <summary>
        /// Added to the camera so OnPreRender records where the hand is at the moment the camera
        /// renders, which may differ from where it sits after the frame.
        /// </summary>
        class RenderProbe : MonoBehaviour
        {
            public Hand hand;
            public Vector3 seen;

            private void OnPreRender() => seen = hand.transform.position;
        }

        /// <summary>
        /// When active is false the cube stays inactive, so components added afterwards start up
        /// together once the caller activates it.
        /// </summary>
        static GameObject Cube(string name, Vector3 position, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            go.SetActive(active);
            go.transform.position = position;
            go.transform.localScale = Vector3.one * 0.05f;
            go.AddComponent<BoxCollider>();
            go.transform.SetParent(parent);
            return go;
        }

        bool SolidCollidersOn() => hand.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger).All(c => c.enabled);

        [Fact]
        public void GrabbingAnInvisibleObjectHidesTheHandUntilRelease()
        {
            // Registers the name before the box is built, so the box reads it when it starts and
            // takes the invisible pose.
            HandPoseManager.Instance.Add("RuleGhost");
            var ghost = DemoScene.BuildBox("RuleGhost", new Vector3(0.5f, 0.05f, 0), 0.1f);
            Assert.Equal(HandPoseType.Invisiable, ghost.poseType);
            MoveController(new Vector3(0.5f, 0.2f, -0.05f));
            hand.Grab();
            Frames(1);
            Assert.Equal(ghost, hand.holdingObj);
            Assert.DoesNotContain(hand.GetComponentsInChildren<Renderer>(), r => r.enabled);
            hand.Release();
            Frames(1);
            Assert.True(hand.GetComponentsInChildren<Renderer>().All(r => r.enabled));
        }

        [Fact]
        public void NamesGivenToInitAreInvisibleEvenWithAPresetPose()
        {
            HandPoseManager.Instance.Init("RuleLamp", "RuleCup");
            Assert.Equal(HandPoseType.Invisiable, DemoScene.BuildBox("RuleLamp", Vector3.one, 0.1f).poseType);
            // Built inactive so Grabbable and GrabbablePose are both present when it starts; the
            // name from Init still wins over the preset pose.
            var cup = Cube("RuleCup", -Vector3.one, null, false);
            var grabbable = cup.AddComponent<Grabbable>();
            cup.AddComponent<GrabbablePose>();
            cup.SetActive(true);
            Assert.Equal(HandPoseType.Invisiable, grabbable.poseType);
        }

        [Fact]
        public void AnIndexFingerOnAnIgnoredObjectTurnsTheHandsSolidCollidersOff()
        {
            var wall = Cube("Wall", new Vector3(0.5f, 0.6f, 0));
            wall.AddComponent<HandIgnoredObj>();
            // the index finger's first bone sits 0.03 right and 0.1 ahead of the hand's root
            MoveController(new Vector3(0.47f, 0.6f, -0.1f));
            // The index finger's first bone lands at (0.47 + 0.03, 0.6, -0.1 + 0.1) = (0.5, 0.6,
            // 0), inside the wall, so solid colliders go off while the index tip's sphere collider
            // stays on.
            Assert.False(SolidCollidersOn());
            Assert.True(hand.fingers[1].Tip.GetComponent<SphereCollider>().enabled);
            MoveController(new Vector3(0, 0.6f, -0.05f));
            Assert.True(SolidCollidersOn());
        }

        [Fact]
        public void ASolidChildOfAnIgnoredObjectCountsButATriggerChildDoesNot()
        {
            var rack = new GameObject("Rack");
            // Kept inactive until HandIgnoredObj is added, so both children exist when it starts
            // and each gets a HandIgnoredObjChild pointing back to it.
            rack.SetActive(false);
            var bar = Cube("Bar", new Vector3(0.5f, 0.6f, 0), rack.transform);
            var sensor = Cube("Sensor", new Vector3(0.5f, 0.6f, 0.03f), rack.transform);
            sensor.GetComponent<Collider>().isTrigger = true;
            var ignored = rack.AddComponent<HandIgnoredObj>();
            rack.SetActive(true);
            Assert.Equal(ignored, bar.GetComponent<HandIgnoredObjChild>().Parent);

            // touching both the bar and the sensor, then only the sensor
            MoveController(new Vector3(0.47f, 0.6f, -0.1f));
            Assert.False(SolidCollidersOn());
            // Moving 0.05 forward puts the index bone at z 0.05, past the bar (z -0.025 to 0.025)
            // but still in the sensor (0.005 to 0.055), and a trigger alone leaves the solid
            // colliders on.
            MoveController(new Vector3(0.47f, 0.6f, -0.05f));
            Assert.True(SolidCollidersOn());
        }

        [Fact]
        public void AHandAimingAtAChildColliderGrabsItsGrabbableParent()
        {
            var handle = Cube("Handle", new Vector3(0, 0.05f, 0.5f), box.transform);
            Frames(25);
            var child = handle.GetComponent<GrabbableChild>();
            Assert.Equal(box, child.grabParent);
            Assert.Equal(1, child.depth);
            // the palm is over the handle, out of reach of the box itself
            MoveController(new Vector3(0, 0.2f, 0.45f));
            hand.Grab();
            Frames(1);
            Assert.Equal(box, hand.holdingObj);
        }

        [Fact]
        public void DeeperCollidersGetTheirDepthAndOnlyGrabbableLayersAreMarked()
        {
            var arm = new GameObject("Arm").transform;
            arm.SetParent(box.transform, false);
            var grip = Cube("Grip", new Vector3(0, 0.05f, 0.3f), arm);
            var glow = Cube("Glow", new Vector3(0, 0.05f, -0.3f), box.transform);
            glow.layer = LayerManager.HandLayer;
            Frames(25);
            // Two levels down through Arm gives depth 2; Glow on the hand layer and Arm, which has
            // no collider, get no marker.
            Assert.Equal(2, grip.GetComponent<GrabbableChild>().depth);
            Assert.Null(glow.GetComponent<GrabbableChild>());
            Assert.Null(arm.GetComponent<GrabbableChild>());
        }

        [Fact]
        public void GrabbingThroughAProxyPutsItsMandatorInTheProxysPlace()
        {
            var proxyObj = Cube("Proxy", new Vector3(0.5f, 0.05f, 0));
            proxyObj.transform.localScale = Vector3.one * 0.1f;
            proxyObj.transform.rotation = Quaternion.Euler(0, 30, 0);
            var proxy = proxyObj.AddComponent<GrabbableProxy>();
            MoveController(new Vector3(0.5f, 0.2f, -0.05f));
            // a proxy without a mandator is not aimed at
            Assert.Null(hand.AimMgr.CurrentAimTarget);

            proxy.mandator = box;
            box.grabbableProxy = proxy;
            Frames(1);
            hand.Grab();
            Frames(1);
            Assert.Equal(box, hand.holdingObj);
            Near(proxyObj.transform.position, box.transform.position);
            // The box takes the proxy's position and its 30-degree turn about Y.
            Assert.True(box.transform.rotation == proxyObj.transform.rotation);
        }

        [Fact]
        public void AHoldingHandIsRenderedAtItsPlaceOnTheObjectAndPutBackAfter()
        {
            var camera = Object.FindObjectsOfType<HandStabilizer>()[0].gameObject;
            var probe = camera.AddComponent<RenderProbe>();
            probe.hand = hand;
            box.beControlledMode = BeControlledMode.ByHand;
            GrabBox();
            // The hand's position in the box's local space, that is, its place on the box.
            var onBox = box.transform.InverseTransformPoint(hand.transform.position);

            // the joint moves the box one frame late, so the hand is ahead of its place this frame
            controller.position += new Vector3(0.1f, 0, 0);
            Frames(1);
            Near(box.transform.TransformPoint(onBox), probe.seen);
            // During rendering the hand stood at its place on the box, and afterwards it is back
            // 0.1 further along X, where the controller moved it.
            Near(probe.seen + new Vector3(0.1f, 0, 0), hand.transform.position);
        }
    }
}
