using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VRHands
{
    /// <summary>
    /// One finger's chain of bones, on its first bone. Its bend runs from the adaptive template's
    /// StartPose (0) to its EndPose (1) for the hand's side.
    /// </summary>
    public class Finger : MonoBehaviour
    {
        public float tipRadius = 0.01f;

        private AdaptivePoseTemplate poseTemplate;
        private bool left;

        /// <summary>
        /// The last bone of the chain, where the tip sphere sits.
        /// </summary>
        public Transform Tip
        {
            get
            {
                var tip = transform;
                while (tip.childCount > 0)
                {
                    tip = tip.GetChild(0);
                }
                return tip;
            }
        }

        public void SetAdativePoseTemplate(AdaptivePoseTemplate template, bool left)
        {
            this.poseTemplate = template;
            this.left = left;
        }

        /// <summary>
        /// This finger's nodes are found by its name in the poses and set in the order that
        /// HandSkeletonPoseUtils stores them.
        /// </summary>
        public void SetFingerBend(float bend)
        {
            var start = left ? poseTemplate.StartPose.LeftHandPoseData : poseTemplate.StartPose.RightHandPoseData;
            var end = left ? poseTemplate.EndPose.LeftHandPoseData : poseTemplate.EndPose.RightHandPoseData;
            var first = start.fingerNodeCount.Take(start.fingerName.IndexOf(name)).Sum();
            var nodes = Nodes(transform).ToList();
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].localPosition = Vector3.Lerp(start.posePositions[first + i], end.posePositions[first + i], bend);
                nodes[i].localRotation = Quaternion.Slerp(start.poseRotations[first + i], end.poseRotations[first + i], bend);
            }
        }

        /// <summary>
        /// Parent before children; a node with GrabbablePoseIgnore is left out, its children are not.
        /// </summary>
        private static IEnumerable<Transform> Nodes(Transform node)
        {
            var self = node.GetComponent<GrabbablePoseIgnore>() ? new Transform[0] : new[] { node };
            return self.Concat(Enumerable.Range(0, node.childCount).SelectMany(i => Nodes(node.GetChild(i))));
        }

        public void ResetBend()
        {
            SetFingerBend(0);
        }

        /// <summary>
        /// Bends step by step from open until the tip sphere touches a collider in the mask; with no
        /// touch the finger ends fully bent.
        /// </summary>
        public void BendFingerUntilHit(int steps, int layerMask)
        {
            for (int i = 0; i <= steps; i++)
            {
                SetFingerBend((float)i / steps);
                if (Physics.CheckSphere(Tip.position, tipRadius, layerMask, QueryTriggerInteraction.Ignore))
                {
                    return;
                }
            }
        }
    }
}
