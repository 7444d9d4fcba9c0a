/*
 * Unit and scene checks for helper code: taking a rotation's twist about an axis, choosing which
 * layers count as grabbable, relayering a transform tree, and the hand pose generator's open,
 * close, reset and contact-driven grab. The scene tests start from the fresh scene SceneTest
 * builds. The layer test restores the grabbable layers it changes, because LayerManager is used
 * through static members.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace VRHands.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void TwistAboutAnAxisKeepsOnlyTheTurnAboutIt()
        {
            // Unity's Euler applies 30° about X and 50° about Y, so only the 50° turn about Y must
            // be left.
            var twist = TransformUtils.GetRotationComponentAboutAxis(Quaternion.Euler(30, 50, 0), Vector3.up);
            Assert.True(Quaternion.Angle(Quaternion.AngleAxis(50, Vector3.up), twist) < 0.01f);
            // a half turn about X has no twist about Y
            twist = TransformUtils.GetRotationComponentAboutAxis(new Quaternion(1, 0, 0, 0), Vector3.up);
            Assert.Equal((0f, 0f, 0f, 1f), (twist.x, twist.y, twist.z, twist.w));
        }
    }

    public class SceneUtilityTests : SceneTest
    {
        [Fact]
        public void GrabbableLayerMaskHoldsOnlyTheListedKnownLayers()
        {
            // The finally block puts the grabbable layers back to Default, so later tests, which
            // run one at a time, see the usual mask.
            try
            {
                // the main layer is the default one but joins the mask only when listed
                Assert.Equal(1, LayerManager.SetGrabbableLayerMask("Water", "Default", "NoSuchLayer"));
                Assert.Equal(4, LayerManager.DefaultObjLayer);
                Assert.True(LayerManager.IsSupportedLayer(0));
                Assert.False(LayerManager.IsSupportedLayer(4));
            }
            finally
            {
                LayerManager.SetGrabbableLayerMask("Default", "Default");
            }
        }

        [Fact]
        public void SetLayerRecursiveFromALayerChangesOnlyNodesOnIt()
        {
            var root = new GameObject("Root").transform;
            var middle = new GameObject("Middle") { layer = 4 }.transform;
            var leaf = new GameObject("Leaf").transform;
            middle.SetParent(root);
            leaf.SetParent(middle);

            // With the third argument, only nodes on layer 0 move to HandLayer (8 per the assert).
            // Middle, on layer 4, keeps its layer, yet its child leaf is still reached and
            // changed.
            LayerManager.SetLayerRecursive(root, 0, LayerManager.HandLayer);
            Assert.Equal((8, 4, 8), (root.gameObject.layer, middle.gameObject.layer, leaf.gameObject.layer));
            // Without the third argument, every node gets layer 0 whatever it had.
            LayerManager.SetLayerRecursive(root, 0);
            Assert.Equal((0, 0, 0), (root.gameObject.layer, middle.gameObject.layer, leaf.gameObject.layer));
        }

        static float Bend(Finger finger)
        {
            // Bend in degrees from the rest rotation; the asserts treat 60 as fully closed and 0
            // as open.
            return Quaternion.Angle(Quaternion.identity, finger.transform.localRotation);
        }

        [Fact]
        public void PoseGeneratorOpensClosesAndResetsItsFingers()
        {
            var generator = hand.handPoseGenerator;
            // CloseHand bends each finger to 60°, while OpenHand and ResetHand both bring it back
            // to 0°, compared to two decimal places.
            generator.CloseHand();
            Assert.All(generator.fingers, f => Assert.Equal(60, Bend(f), 2));
            generator.OpenHand();
            Assert.All(generator.fingers, f => Assert.Equal(0, Bend(f), 2));
            generator.CloseHand();
            generator.ResetHand();
            Assert.All(generator.fingers, f => Assert.Equal(0, Bend(f), 2));
        }

        [Fact]
        public void PoseGeneratorGrabSweepsToContactAndBendsFingersUntilTheyTouch()
        {
            var generator = hand.handPoseGenerator;
            // a block under the palm, thumb, index and middle, short of the open tips; after six
            // steps of 1/30 m the palm is 0.5 mm above it and must stop short of the grab point
            var block = new GameObject("Block").AddComponent<BoxCollider>();
            // Placed near y = -100, far from the hand and box that SceneTest builds near the
            // origin.
            block.transform.position = new Vector3(0.045f, -100.2605f, 0.02f);
            block.size = new Vector3(0.08f, 0.1f, 0.14f);

            // The aim point lies inside the block, below its top at -100.2105, so the sweep has to
            // stop on contact above it.
            generator.Grab(new Vector3(0, -100.25f, 0.05f), Vector3.down);
            Near(new Vector3(0, -100.2f, 0.05f), generator.palmTransform.position, 2e-4f);
            var mask = LayerManager.GetAllSupportLayerMask();
            // Each of the first three fingers stops part way, between 1° and 59°, with its tip
            // sphere touching a collider on a supported layer.
            foreach (var finger in generator.fingers.Take(3))
            {
                Assert.InRange(Bend(finger), 1, 59);
                Assert.True(Physics.CheckSphere(finger.Tip.position, finger.tipRadius, mask), finger.name);
            }
            // The remaining fingers meet nothing and close fully to 60°.
            Assert.All(generator.fingers.Skip(3), f => Assert.Equal(60, Bend(f), 2));
        }
    }
}
