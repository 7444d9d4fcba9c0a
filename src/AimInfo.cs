using System.Collections.Generic;
using UnityEngine;

namespace VRHands
{
    //base aim info
    public class AimInfo
    {
        //aim grabble obj
        public Grabbable Obj;
        //result of the aimtype
        public AimType AimType = AimType.None;
        //the distance between the hand and grabble obj
        public float Distance2ObjCenter;
        public Vector3 GrabPoint;

        /// <summary>
        /// only useful when use overlap option to capture grabble obj
        /// judge whether capture obj is a child collider which is under root grabble obj
        /// </summary>
        public bool isHitProxyObj; 
    }

    //store information about all success aims
    public class AimInfoCollection
    {
        private List<AimInfo> aimInfos;

        private bool hasLimitedInteractiveObj;
        private bool hasGrabbableObj;

        //the closet grabble obj with limited interactive
        private AimInfo cloestLIObj; // closest limited Interactive

        //the closet grabble obj with no limited interactive
        private AimInfo cloestGrabbleObj;  

        //the closet grabble obj
        private AimInfo cloestObj;

        //method of capture grabble obj
        private AimType aimType;

        //the closet grabble obj with limited interactive under finger capture by raycast
        public AimInfo FingerPriorityClosetObj{
            get{
                // Finger preference: limited interactive objects win, then the plain grabbable.
                if(CloestLiObj != null)
                    return CloestLiObj;
                else
                    return CloestGrabbleObj;
            }
        }

        //the closet grabble obj with limited interactive under palm capture by raycast
        public AimInfo PalmPriorityClosetObj{
            get{
                // Palm preference is the reverse: plain grabbables win, then limited interactive.
                if(CloestGrabbleObj != null)
                    return CloestGrabbleObj;
                else
                    return CloestLiObj;
            }
        }

        /// <summary>
        /// set data
        /// </summary>
        /// <param name="aimInfos">all success capture grabble objs</param>
        /// <param name="aimType">method of the capture grabble obj</param>
        public AimInfoCollection(List<AimInfo> aimInfos, AimType aimType)
        {
            this.aimInfos = aimInfos;
            this.aimType = aimType;

            // Starting at MaxValue makes the first entry always become the closest; strict
            // less-than keeps the earlier entry on a distance tie.
            float cloestLIObjDis = float.MaxValue;
            float cloestGrabbleObjDis = float.MaxValue;
            float cloestObjDis = float.MaxValue;

            // This overwrites AimType on the shared AimInfo instances.
            aimInfos.ForEach(x =>
            {
                // set aim type
                x.AimType = aimType;

                // judge whether has grabble obj with limited interactive
                if (x.Obj.tsfmModifier.IsLimitInteractiveObj())
                {
                    hasLimitedInteractiveObj = true;
                    if (x.Distance2ObjCenter < cloestLIObjDis)
                    {
                        // get cloest grabble obj under limited interactive condition
                        cloestLIObj = x;
                        cloestLIObjDis = x.Distance2ObjCenter;
                    }
                }

                // judge whether has grabble obj under no limited interactive condition
                if (!x.Obj.tsfmModifier.IsLimitInteractiveObj())
                {
                    hasGrabbableObj = true;
                    if (x.Distance2ObjCenter < cloestGrabbleObjDis)
                    {
                        // get cloest grabble obj under no limited interactive condition
                        cloestGrabbleObj = x;
                        cloestGrabbleObjDis = x.Distance2ObjCenter;
                    }
                }

                // judge whether has grabble obj
                if (x.Distance2ObjCenter < cloestObjDis)
                {
                    // get cloest one
                    cloestObj = x;
                    cloestObjDis = x.Distance2ObjCenter;
                }
            });
        }

        /// <summary>
        /// judge whether capture any grabble obj
        /// </summary>
        /// <returns></returns>
        public bool HasAimSuccess()
        {
            // With an empty list everything stays false and all closest values stay null.
            return hasGrabbableObj || hasLimitedInteractiveObj;
        }

        public bool HasLimitedInteractiveObj
        {
            get
            {
                return hasLimitedInteractiveObj;
            }
        }
        public bool HasGrabbableObj
        {
            get
            {   
                return hasGrabbableObj;
            }
        }

        public AimInfo CloestLiObj{
            get{
                return cloestLIObj;
            }
            set{
                cloestLIObj = value;
            }
        }

        public AimInfo CloestGrabbleObj{
            get{
                return cloestGrabbleObj;
            }
            set{
                cloestGrabbleObj = value;
            }
        }
        public AimInfo CloestObj{
            get{
                return cloestObj;
            }
            set{
                cloestObj = value;
            }
        }
    
        
    }
}
