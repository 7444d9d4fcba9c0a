/*
 * Holds one preset hand pose for the Grabbable on the same object, together with its hand-support
 * mode and rotation-follow flag. On Start it copies the skeleton pose's name into AliasName and
 * logs an error if neither hand pose is set.
 */
using UnityEngine;

namespace VRHands
{
	[RequireComponent(typeof(Grabbable))]
	public class GrabbablePose : MonoBehaviour
	{
        public string AliasName;
		public HandSkeletonPose HandSkeletonPose;
		public PoseSupportMode SupportMode = PoseSupportMode.SingleHand;
        public bool IsFollowVRRotationEnabled = true;

        private void Start()
        {
            if (this.HandSkeletonPose != null) {
                AliasName = this.HandSkeletonPose.name;
            }

            if (this.HandSkeletonPose==null || (!this.HandSkeletonPose.HasLeftPose() && !this.HandSkeletonPose.HasRightPose()))
            {
                Debug.LogError("Grabbable Pose has not been set for either hand", this);
            }
        }

	}
}
