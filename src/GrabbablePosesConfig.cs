/*
 * Data for one grabbable object's preset hand poses. It can be created as an asset from the editor
 * menu and is also loaded from JSON by CfgFileUtils.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;

namespace VRHands
{
    [CreateAssetMenu(fileName = "PosesConfig", menuName = "VR Hand Pose/Create Preset Pose Cfg File", order = 1)]
    public class GrabbablePosesConfig : ScriptableObject
    {
        public string GrabbableName;
        public string GUID;
        public bool DontUseHand;
        public List<GrabbablePresetPoseConfig> PresetPoses;

        /// <summary>
        /// Each new instance gets a fresh GUID and an empty preset list.
        /// </summary>
        public GrabbablePosesConfig()
        {
            GUID = System.Guid.NewGuid().ToString();
            PresetPoses = new List<GrabbablePresetPoseConfig>();
        }
    }

    [Serializable]
    public class GrabbablePresetPoseConfig
    {
        public string Name;
        [HideInInspector]
        public string PresetPoseFile;
        /// <summary>
        /// Kept out of the JSON; CfgFileUtils loads it from the file named by PresetPoseFile.
        /// </summary>
        [JsonIgnore]
        public HandSkeletonPose Pose;
        public bool DisableFollowVRRotation;
        public PoseSupportMode SupportMode = PoseSupportMode.SingleHand;
    }
    // Preset pose bw hands and grabbable
}
