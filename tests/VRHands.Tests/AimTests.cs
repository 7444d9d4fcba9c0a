/*
 * Checks how the hand picks and announces its aim target. A target change must reach the object's
 * IBeAimedBehaviour components, and GetClosestAimObj_V0_4_2 must rank finger overlap over palm
 * overlap over finger ray over palm ray. AimInfoCollection must order entries differently for
 * fingers and palms. Boxes from Box are marked limited through isPosModified, which both rankings
 * treat specially.
 */
using System.Collections.Generic;
using UnityEngine;
using VRHands.Example;
using Xunit;

namespace VRHands.Tests
{
    public class AimTests : SceneTest
    {
        /// <summary>
        /// Appends to one string in call order, so a single equality check covers both which
        /// callbacks ran and in what sequence.
        /// </summary>
        class AimListener : MonoBehaviour, IBeAimedBehaviour
        {
            public string log = "";
            public void OnBeAimed() => log += "aimed ";
            public void OnLostAimed() => log += "lost";
        }

        [Fact]
        public void ABoxNearTheHandIsAimedAtAndLostWhenTheHandLeaves()
        {
            var listener = box.gameObject.AddComponent<AimListener>();
            // Refreshes the box's list of aim listeners after the component is added, so the new
            // listener is in it.
            box.BeAimedBehaviours = box.GetComponents<IBeAimedBehaviour>();
            MoveController(new Vector3(0, 0.35f, -0.05f));
            Assert.Equal(box, hand.AimMgr.CurrentAimTarget);
            Assert.Equal("aimed ", listener.log);
            MoveController(new Vector3(0, 0.6f, -0.05f));
            Assert.Null(hand.AimMgr.CurrentAimTarget);
            Assert.Equal("aimed lost", listener.log);

            // an aim without an object clears the target
            MoveController(new Vector3(0, 0.35f, -0.05f));
            // A default AimInfo carries no Obj, so capturing it clears the box just aimed at again
            // and logs a second "lost".
            hand.AimMgr.CaptureTarget(new AimInfo());
            Assert.Null(hand.AimMgr.CurrentAimTarget);
            Assert.Equal("aimed lostaimed lost", listener.log);

            // lines shown after the raycaster is made are drawn from its first query
            var caster = new SphereRaycaster(hand.palmTransform, Vector3.zero, 0.3f, false);
            caster.ShowLineInPlayMode = true;
            Assert.NotEmpty(caster.GetAllHitInfo(LayerManager.GetAllSupportLayerMask()));
            // One query with lines shown must leave exactly this many line objects under the debug
            // parent.
            Assert.Equal(101, caster.debugLineParent.transform.childCount);
        }

        Grabbable Box(string name, Vector3 position, float size, bool limited = false)
        {
            var grabbable = DemoScene.BuildBox(name, position, size);
            grabbable.tsfmModifier.isPosModified = limited;
            return grabbable;
        }

        [Fact]
        public void FingerOverlapBeatsPalmOverlapBeatsFingerRayBeatsPalmRay()
        {
            // the palm is at (0, 1, 0.05) facing down, the index tip at (0.03, 1, 0.175) pointing +Z
            MoveController(new Vector3(0, 1, 0));
            // Re-queries on each call, so both asserts after each new box see the scene as it now
            // stands, and fails the test if no aim succeeds.
            AimInfo Aim()
            {
                Assert.True(hand.AimMgr.GetClosestAimObj_V0_4_2(out var info, LayerManager.GetAllSupportLayerMask()));
                return info;
            }

            // a nearer limited-interactive box beside a plain one: palm probes prefer the plain one
            var palmRayTarget = Box("PalmRay", new Vector3(0.06f, 0.8f, 0.05f), 0.1f);
            Box("PalmRayLimited", new Vector3(-0.06f, 0.85f, 0.05f), 0.1f, true);
            Assert.Equal(AimType.PalmRay, Aim().AimType);
            Assert.Equal(palmRayTarget, Aim().Obj);

            var fingerRayTarget = Box("FingerRay", new Vector3(0.03f, 1, 0.25f), 0.1f);
            Assert.Equal(AimType.FingerRay, Aim().AimType);
            Assert.Equal(fingerRayTarget, Aim().Obj);

            // Sits just under the palm, and the palm overlap that results outranks both rays.
            var palmOverlapTarget = Box("PalmOverlap", new Vector3(0, 0.945f, 0.05f), 0.1f);
            Assert.Equal(AimType.PalmOverlap, Aim().AimType);
            Assert.Equal(palmOverlapTarget, Aim().Obj);

            // the finger prefers a limited-interactive box to a nearer plain one
            Box("FingerOverlap", new Vector3(0.03f, 1, 0.18f), 0.02f);
            var fingerOverlapTarget = Box("FingerOverlapLimited", new Vector3(0.03f, 1, 0.2f), 0.05f, true);
            // Finger overlap now beats palm overlap; the limited box wins although the plain one
            // sits nearer the tip, at z 0.18 against 0.2.
            Assert.Equal(AimType.FingerOverlap, Aim().AimType);
            Assert.Equal(fingerOverlapTarget, Aim().Obj);
        }

        [Fact]
        public void CollectionsRankLimitedInteractiveObjectsFirstForFingersAndLastForPalms()
        {
            var limited = Box("Limited", new Vector3(1, 0, 0), 0.1f, true);
            var infos = new List<AimInfo>
            {
                new AimInfo { Obj = box, Distance2ObjCenter = 0.2f },
                new AimInfo { Obj = limited, Distance2ObjCenter = 0.3f },
                new AimInfo { Obj = box, Distance2ObjCenter = 0.1f },
            };
            var collection = new AimInfoCollection(infos, AimType.FingerRay);
            Assert.True(collection.HasAimSuccess());
            // For fingers the limited entry wins although its distance, 0.3, is the largest; the
            // palm ranking and the overall nearest both pick the plain infos[2] at 0.1.
            Assert.Equal(limited, collection.FingerPriorityClosetObj.Obj);
            Assert.Same(infos[2], collection.PalmPriorityClosetObj);
            Assert.Same(infos[2], collection.CloestObj);
            Assert.All(infos, i => Assert.Equal(AimType.FingerRay, i.AimType));
            Assert.False(new AimInfoCollection(new List<AimInfo>(), AimType.PalmRay).HasAimSuccess());
        }
    }
}
