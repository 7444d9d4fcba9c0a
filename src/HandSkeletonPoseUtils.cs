/*
 * Saves and restores a hand's finger pose as flat lists of local positions and rotations. Storing
 * walks each finger's transform tree depth-first, parent before children, skipping nodes marked
 * GrabbablePoseIgnore while still visiting their children; restoring walks the same trees in the
 * stored finger order with one shared index. A restore matches only when the hand has the
 * hierarchy and ignore markers it had when stored. A pose can also carry the hand's offset from a
 * reference transform.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VRHands
{
    public class HandSkeletonPoseUtils
    {
        public static void StoreHandPoseToDataFile(Hand hand,HandSkeletonPose poseData, bool isLeft = false,bool saveHandOffset=false,Transform refObj = null)
        {
            var pose = new PoseData();
            List<Vector3> tmpPositions = new List<Vector3>();
            List<Quaternion> tmpRotations = new List<Quaternion>();
            
            //save offset
            if (saveHandOffset)
            {
                // A temporary copy is parented to refObj so its local pose gives the hand's offset
                // from refObj; Unity keeps the world pose when the parent is assigned.
                var tmpHand2 = Object.Instantiate(hand, hand.transform.position, hand.transform.rotation);
                tmpHand2.transform.parent = refObj;
                pose.handOffset = tmpHand2.transform.localPosition;
                pose.rotationOffset = tmpHand2.transform.localRotation;
                Object.DestroyImmediate(tmpHand2.gameObject);
            }
            
            foreach (var finger in hand.fingers)
            {
                // The counts before and after the walk give this finger's node count; 10 entries
                // before and 14 after records 4.
                var startCount = tmpPositions.Count;
                StoreChildrenPose(finger.transform, ref tmpPositions, ref tmpRotations);
                var endCount = tmpPositions.Count;
                pose.fingerNodeCount.Add(endCount - startCount);
                pose.fingerName.Add(finger.gameObject.name);
            }

            pose.posePositions.AddRange(tmpPositions);
            pose.poseRotations.AddRange(tmpRotations);
            
            if (isLeft)
            {
                poseData.LeftHandPoseData = pose;
            }
            else
            {
                poseData.RightHandPoseData = pose;
            }

        }


        private static void StoreChildrenPose(Transform obj,ref List<Vector3> posePositionsList,ref List<Quaternion> poseRotationsList)
        {
            if (!obj.gameObject.GetComponent<GrabbablePoseIgnore>())
            {
                posePositionsList.Add(obj.localPosition);
                poseRotationsList.Add(obj.localRotation);
            }
            for (int i = 0; i < obj.childCount; i++)
            {
                StoreChildrenPose(obj.GetChild(i), ref posePositionsList, ref poseRotationsList);
            }
        }
        
        
        public static void RestoreHandPoseByData(Hand hand, HandSkeletonPose poseData,bool restoreHandOffset=false,Transform offsetPivot = null)
        {
            // A pose with no stored positions leaves the hand unchanged.
            var pose = hand.left ? poseData.LeftHandPoseData : poseData.RightHandPoseData;
            if (pose.posePositions == null || pose.posePositions.Count == 0) return;
            if (restoreHandOffset)
            {
                // Parenting to the pivot, setting the local pose and then restoring the old parent
                // places the hand at the stored offset from the pivot in world space.
                var tmpOldParent = hand.transform.parent;
                hand.transform.parent = offsetPivot;
                hand.transform.localPosition = pose.handOffset;
                hand.transform.localRotation = pose.rotationOffset;
                hand.transform.parent = tmpOldParent;
            }
            // Fingers are reordered by stored name so the shared index reads entries in stored
            // order; a stored name with no matching finger adds null, which throws below.
            List<Finger> sortedFingers = new List<Finger>();
            pose.fingerName.ForEach((f) =>
            {
                var tmpf=hand.fingers.ToList().Find(tmp => tmp.name.Equals(f));
                sortedFingers.Add(tmpf);
            });
            // Starts at -1 because each restored node increments it before reading; fingers
            // storing 4 then 3 nodes read entries 0-3, then 4-6.
            int index = -1;
            foreach (var f in sortedFingers)
            {
                RestoreChildrenPoseByData(f.transform, ref index, pose);
            }
            
        }

        public static void RestoreChildrenPoseByData(Transform obj,ref int i, PoseData pose)
        {
            // An ignored node has no entry, as in StoreChildrenPose, but its children still do.
            if (!obj.GetComponent<GrabbablePoseIgnore>())
            {
                i++;
                obj.localPosition = pose.posePositions[i];
                obj.localRotation = pose.poseRotations[i];
            }
            for (int j = 0; j < obj.childCount; j++)
            {
                RestoreChildrenPoseByData(obj.GetChild(j),ref i, pose);
            }
        }
    }
}
