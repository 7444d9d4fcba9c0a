/*
 * Asset holding a name and a pair of hand skeleton poses, start and end, created from Unity's
 * asset menu.
 */
namespace VRHands {
    using UnityEngine;

    [System.Serializable]
    [CreateAssetMenu(
    fileName = "Template-Default",
    menuName = "VR Hand Pose/Create Adaptive Pose Template",
    order = 1)]
    public class AdaptivePoseTemplate : ScriptableObject {
        public string Name;
        public HandSkeletonPose StartPose;
        public HandSkeletonPose EndPose;
    }
}
