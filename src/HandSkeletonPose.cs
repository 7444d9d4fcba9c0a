using System.Collections.Generic;
using UnityEngine;

namespace VRHands
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "Data", menuName = "VR Hand Pose/Create HandSkeletonPose", order = 1)]
    public class HandSkeletonPose : ScriptableObject
    {
        public PoseData LeftHandPoseData;
        public PoseData RightHandPoseData;

        public bool HasRightPose()
        {
            // A pose counts as present only if it holds at least one finger position; rotations
            // are not checked here, unlike ValidatedData.
            return RightHandPoseData != null && RightHandPoseData.posePositions.Count > 0;
        }
        public bool HasLeftPose()
        {
            return LeftHandPoseData != null && LeftHandPoseData.posePositions.Count > 0;
        }
        public bool HasBothPose()
        {
            // True only when both hands have data; a one-handed pose returns false.
            return HasRightPose() && HasLeftPose();
        }
    }

    [System.Serializable]
    public class PoseData
    {
        public Vector3 handOffset;                         //Initial offset of hand
        public Quaternion rotationOffset;                  //Intial offset of hand rotation
        /// <summary>
        /// fingerName and fingerNodeCount are parallel lists, one entry per finger.
        /// </summary>
        public List<string> fingerName = new List<string>();
        public List<int> fingerNodeCount = new List<int>();

        //Store finger transform data under local coordinate system of hand root node
        public List<Vector3> posePositions = new List<Vector3>();         //fingers postions
        public List<Quaternion> poseRotations = new List<Quaternion>();   //fingers rotations

        /// <summary>
        /// judge whether the data is valid
        /// </summary>
        /// <returns></returns>
        public bool ValidatedData()
        {
            // Checks only that both lists are non-empty, not that their lengths match each other
            // or the finger node counts.
            return posePositions.Count > 0 && poseRotations.Count > 0;
        }
    }
}
