using System;
using System.Linq;
using UnityEngine;

namespace VRHands
{
    public class HandAimMgr
    {
        public Grabbable CurrentAimTarget;

        Hand hand;
        SphereRaycaster palmCaster;
        SphereRaycaster indexFingerCaster;
        public SphereOverlapChecker fingerOverlapChecker;
        public BoxOverlapChecker palmOverlapChecker;

        public HandAimMgr(Hand hand, 
                SphereRaycaster palmCaster, 
                SphereRaycaster indexFingerCaster, 
                SphereOverlapChecker fingerOverlapChecker, 
                BoxOverlapChecker palmOverlapChecker)
        {
            this.hand = hand;
            this.palmCaster = palmCaster;
            this.indexFingerCaster = indexFingerCaster;
            this.fingerOverlapChecker = fingerOverlapChecker;
            this.palmOverlapChecker = palmOverlapChecker;
        }

        /// <summary>
        /// determine capture priority and get closet grabble obj
        /// </summary>
        /// <param name="aimObjInfo"></param>
        /// <param name="layerMask"></param>
        /// <param name="debugBreak"></param>
        /// <returns></returns>
        public bool GetClosestAimObj_V0_4_2(out AimInfo aimObjInfo, int layerMask, bool debugBreak = false)
        {
            // All four probes run every call, even though only the highest-priority one with a hit
            // is used.
            var palmRayInfo = palmCaster.GetAllHitInfo(layerMask);
            var indexFingerRayInfo = indexFingerCaster.GetAllHitInfo(layerMask);
            var palmOverlapInfo = palmOverlapChecker.GetAllOverlap(layerMask);
            var fingerOverlapInfo = fingerOverlapChecker.GetAllOverlap(layerMask);

            bool hasGrabbedTarget = false;
            aimObjInfo = null;

            AimInfoCollection palmRayInfoCol = new AimInfoCollection(palmRayInfo, AimType.PalmRay);
            AimInfoCollection indexFingerRayInfoCol = new AimInfoCollection(indexFingerRayInfo, AimType.FingerRay);
            AimInfoCollection palmOverlapInfoCol = new AimInfoCollection(palmOverlapInfo, AimType.PalmOverlap);
            AimInfoCollection fingerOverlapInfoCol = new AimInfoCollection(fingerOverlapInfo, AimType.FingerOverlap);

            //capture pirority: 
            //0. finger overlap => limited interactive grabble obj first
            //1. palm overlap => grabble obj first
            //2. finger raycast => limited interactive grabble obj first
            //3. palm raycast => grabble obj first


            if (fingerOverlapInfoCol.HasAimSuccess())
            {
                // Finger probes prefer limited interactive objects, palm probes prefer plain
                // grabbables, matching FingerPriorityClosetObj and PalmPriorityClosetObj.
                if (!fingerOverlapInfoCol.HasLimitedInteractiveObj)
                {
                    aimObjInfo = fingerOverlapInfoCol.CloestGrabbleObj;
                }
                else
                {
                    aimObjInfo = fingerOverlapInfoCol.CloestLiObj;
                }

                hasGrabbedTarget = true;
            }
            else if (palmOverlapInfoCol.HasAimSuccess())
            {
                if (!palmOverlapInfoCol.HasGrabbableObj)
                {
                    aimObjInfo = palmOverlapInfoCol.CloestLiObj;
                }
                else
                {
                    aimObjInfo = palmOverlapInfoCol.CloestGrabbleObj;
                }

                hasGrabbedTarget = true;
            }
            else if (indexFingerRayInfoCol.HasAimSuccess())
            {
                if (!indexFingerRayInfoCol.HasLimitedInteractiveObj)
                {
                    aimObjInfo = indexFingerRayInfoCol.CloestGrabbleObj;
                }
                else
                {
                    aimObjInfo = indexFingerRayInfoCol.CloestLiObj;
                }

                hasGrabbedTarget = true;
            }
            else if (palmRayInfoCol.HasAimSuccess())
            {
                if (!palmRayInfoCol.HasGrabbableObj)
                {
                    aimObjInfo = palmRayInfoCol.CloestLiObj;
                }
                else
                {
                    aimObjInfo = palmRayInfoCol.CloestGrabbleObj;
                }

                hasGrabbedTarget = true;
            }
            return hasGrabbedTarget;
        }

        /// <summary>
        /// find GrabbableChild which has highest priority
        /// </summary>
        /// <param name="go"></param>
        /// <param name="firstPriorityChild"></param>
        /// <returns></returns>
        public static bool GetFirstPriorityChild(GameObject go,out GrabbableChild firstPriorityChild)
        {
            bool hasChild = false;
            firstPriorityChild = null;
            if(go.GetComponent<GrabbableChild>())
            {
                hasChild = true;
                var grabbableChildren = go.GetComponents<GrabbableChild>();
                if(grabbableChildren.Length == 1)
                {
                    firstPriorityChild = grabbableChildren[0];
                }
                else
                {
                    var grabbableChildrenList = grabbableChildren.ToList();
                    // Sorts ascending by depth, so the lowest depth wins; equal depths give no
                    // guaranteed order.
                    grabbableChildrenList.Sort((x,y)=> x.depth.CompareTo(y.depth));
                    firstPriorityChild = grabbableChildrenList.FirstOrDefault();
                }
            }
            return hasChild;
        }

        /// <summary>
        /// judge whether the collider belongs to any grabble obj
        /// </summary>
        /// <param name="collider">target collider which generated by overlapchecker</param>
        /// <param name="obj">out param, corresponding result grabble obj</param>
        /// <returns></returns>
        public static bool HasOverlapGrabbableObject(Collider collider, out Grabbable obj)
        {
            bool hasOverlap = false;
            var grabbable = collider.gameObject.GetComponent<Grabbable>();
            // Falls back to a GrabbableChild link when the collider has no Grabbable of its own.
            if(grabbable == null) // according for ignored obj
                grabbable = GetFirstPriorityGrabbable(collider.gameObject);

            hasOverlap = grabbable != null;
            obj = grabbable;
            return hasOverlap;
        }

        /// <summary>
        /// judge whether the RaycastHit passed belongs to any grabble obj
        /// </summary>
        /// <param name="hit">target raycasthit which generated by raycaster</param>
        /// <param name="obj">out param, corresponding result grabble obj</param>
        /// <returns></returns>
        public static bool HasHitGrabbableObject(RaycastHit hit, out Grabbable obj)
        {
            bool hasOverlap = false;
            Grabbable tempObj = null;
            // Reached when either the collider or the transform is present, but the next line uses
            // the collider, so a hit without a collider would throw.
            if (hit.collider || hit.transform)
            {
                tempObj = hit.collider.gameObject.GetComponent<Grabbable>();
                if (tempObj == null) // according for ignored obj
                    tempObj = GetFirstPriorityGrabbable(hit.collider.gameObject);
                // The transform is tried after the collider, and for rigidbody hits it can be the
                // body's object rather than the collider's.
                if(tempObj == null) // according for ignored obj
                    tempObj= hit.transform.gameObject.GetComponent<Grabbable>();
                if (tempObj == null) // according for ignored obj
                    tempObj = GetFirstPriorityGrabbable(hit.transform.gameObject);

                hasOverlap = tempObj != null;
            }
            obj = tempObj;
            return hasOverlap;
        }

        /// <summary>
        /// find the Grabble obj of the hit collider
        /// </summary>
        /// <param name="collider">target collider which generated by overlapchecker</param>
        /// <param name="obj">out param, corresponding result grabble obj</param>
        /// <param name="objProxy">out param, corresponding proxy obj</param>
        /// <returns></returns>
        public static bool HasOverlapGrabbableObjectByHierarchy(Collider collider, out Grabbable obj, out GrabbableProxy objProxy)
        {
            obj = null;
            objProxy = null;
            bool hasOverlap = false;

            if (collider)
            {
                var objProxyTemp = collider.gameObject.GetComponent<GrabbableProxy>();
                // A proxy with no mandator is ignored and the search continues up the hierarchy.
                if (objProxyTemp != null && objProxyTemp.mandator != null)
                {
                    obj = objProxyTemp.mandator;
                    objProxy = objProxyTemp;
                    return true;
                }

                // without a proxy, find the grabbable obj on this object or its parents
                var temp = collider.gameObject;
                // Walks up to the root and stops at the nearest Grabbable, so nested grabbables
                // resolve to the innermost one.
                while (temp != null)
                {
                    var grabbable = temp.GetComponent<Grabbable>();
                    if (grabbable)
                    {
                        obj = grabbable;
                        hasOverlap = true;
                        break;
                    }
                    temp = temp.transform.parent?.gameObject;
                }
            }

            return hasOverlap;
        }

        /// <summary>
        /// find the Grabble obj of the hit raycasthit
        /// </summary>
        /// <param name="hit">target raycasthit which generated by raycaster</param>
        /// <param name="obj">out param, corresponding result grabble obj</param>
        /// <param name="objProxy">out param, corresponding result grabble obj proxy</param>
        /// <returns></returns>
        public static bool HasHitGrabbableObjectByHierarchy(RaycastHit hit, out Grabbable obj, out GrabbableProxy objProxy)
        {
            obj = null;
            objProxy = null;
            bool hasOverlap = false;

            if (hit.collider)
            {
                var objProxyTemp = hit.collider.gameObject.GetComponent<GrabbableProxy>();
                if (objProxyTemp != null && objProxyTemp.mandator != null)
                {
                    obj = objProxyTemp.mandator;
                    objProxy = objProxyTemp;
                    return true;
                }

                var temp = hit.collider.gameObject;
                while (temp != null)
                {
                    var grabbable = temp.GetComponent<Grabbable>();
                    if (grabbable)
                    {
                        obj = grabbable;
                        hasOverlap = true;
                        break;
                    }
                    temp = temp.transform.parent?.gameObject;
                }
            }

            return hasOverlap;
        }
        
        /// <summary>
        /// find grabble object in the obj's child
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        private static Grabbable GetFirstPriorityGrabbable(GameObject go)
        {
            Grabbable grabbable = null;
            if(GetFirstPriorityChild(go, out var grabChild))
            {
                grabbable = grabChild.grabParent;
            }
            
            return grabbable;
        }

        /// <summary>
        /// set CurrentAimTarget
        /// </summary>
        /// <param name="aimObjInfo"></param>
        public void CaptureTarget(AimInfo aimObjInfo)
        {
            Grabbable grabbable = aimObjInfo.Obj;
            if (grabbable != CurrentAimTarget)
            {
                SwitchCurrentTarget(grabbable);
            }
            else
            {
                // Reached when the aim target and the current target are the same; if both are
                // null, CaptureNothing runs with no lost event to send.
                if(aimObjInfo.Obj == null)
                    CaptureNothing();
            }
        }

        /// <summary>
        /// The lost event is sent to the old target, then the aimed event to the new one; given
        /// null, it clears the target.
        /// </summary>
        private void SwitchCurrentTarget(Grabbable grabbable)
        {
            if (CurrentAimTarget != null && CurrentAimTarget.BeAimedBehaviours != null)
                CurrentAimTarget.BeAimedBehaviours.ForEach(b => b.OnLostAimed());
            if (grabbable != null && grabbable.BeAimedBehaviours != null)
                grabbable.BeAimedBehaviours.ForEach(b => b.OnBeAimed());
            CurrentAimTarget = grabbable;
        }

        public void CaptureNothing()
        {
            if (CurrentAimTarget != null && CurrentAimTarget.BeAimedBehaviours != null)
                CurrentAimTarget.BeAimedBehaviours.ForEach(b => b.OnLostAimed());
            CurrentAimTarget = null;
        }
    }
}
