using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRHands
{
    public abstract class OverlapChecker<T> : MonoBehaviour where T : Collider
    {
        private bool active = true;
        private Transform forwardTrans; //direction of capture
        protected T collider;
        protected bool showGizmos;


        /// <summary>
        /// position of overlap checker( center of the collider )
        /// </summary>
        protected abstract Vector3 checkerCenter { get; } //center of the collider.

        /// <summary>
        /// get all colliders which overlap the collider
        /// </summary>
        /// <param name="layerMask">detect layer</param>
        /// <returns></returns>
        protected abstract Collider[] GetOverlappedColliders(int layerMask);

        /// <summary>
        /// set some basic data
        /// </summary>
        /// <param name="collider">overlap checker, actually it is a collider</param>
        /// <param name="forwardTrans">direction of caputre</param>
        /// <param name="showGizmos">whether to show debug hint</param>
        public void SetPosition(T collider, Transform forwardTrans, bool showGizmos)
        {
            this.showGizmos = showGizmos;
            this.collider = collider;
            this.forwardTrans = forwardTrans;
        }

        /// <summary>
        /// about whether to show debug hints
        /// </summary>
        /// <param name="show"></param>
        public void UpdateGizmos(bool show)
        {
            showGizmos = show;
        }

        protected virtual void OnDrawGizmos()
        {
        }

        /// <summary>
        /// set capture checker enable/disable.
        /// </summary>
        /// <param name="active"></param>
        public void SetActive(bool active)
        {
            this.active = active;
        }

        /// <summary>
        /// get all capture grabble objs
        /// </summary>
        /// <param name="layerMask">detect layer</param>
        /// <returns></returns>
        public List<AimInfo> GetAllOverlap(int layerMask)
        {
            List<AimInfo> aimInfos = new List<AimInfo>();
            // not be actived 
            if (!active) return aimInfos;

            var cols = GetOverlappedColliders(layerMask);

            cols.ForEach(c =>
            {
                Grabbable grabbable = null;
                GrabbableProxy grabbableProxy = null; 
                if (HandAimMgr.HasOverlapGrabbableObjectByHierarchy(c, out grabbable, out grabbableProxy))
                {
                    // 重叠检测
                    // 检测方式为找到overlap的collider上离手心最近的点P，
                    // 然后P沿手心朝向的反方向位移，从该点沿手心朝向发射射线

                    RaycastHit colliderHit = new RaycastHit();
                    // This finds the closest point on the overlapped collider to the checker
                    // centre; if the centre is inside the collider, ClosestPoint returns the
                    // centre itself.
                    Vector3 checkerClosestPointOnCollider = c.ClosestPoint(checkerCenter);
                    // Backs the ray start off by one unit against the forward direction so the
                    // 2-unit ray can reach the surface from outside. For example, a point at z=0
                    // with forward +z starts the ray at z=-1 and checks up to z=1.
                    var startPoint = checkerClosestPointOnCollider - forwardTrans.forward;
                    var dir = forwardTrans.forward;
                    var overlapCheckRay = new Ray(startPoint, dir);
                    var rayRet = Physics.RaycastAll(overlapCheckRay, 2, layerMask);

                    colliderHit = new RaycastHit();
                    // Only hits on this collider count; if it is hit more than once, the last hit
                    // listed wins.
                    rayRet.ForEach(r =>
                    {
                        if (r.collider == c)
                        {
                            colliderHit = r;
                        }
                    });

                    // A default RaycastHit means "no hit". The retry aims from the same start
                    // point towards the collider's bounds centre instead.
                    if (colliderHit.Equals(new RaycastHit()))
                    {
                        // if not success, then use collider center replacing the closest point on collider
                        startPoint = checkerClosestPointOnCollider - forwardTrans.forward;
                        dir = (c.bounds.center - startPoint).normalized;
                        overlapCheckRay = new Ray(startPoint, dir);
                        rayRet = Physics.RaycastAll(overlapCheckRay, 2, layerMask);
                        rayRet.ForEach(r =>
                        {
                            if (r.collider == c)
                            {
                                colliderHit = r;
                            }
                        });
                    }

                    // Distance is measured to the grabbable's pivot, not to the contact point, so
                    // it can differ from the GrabPoint distance.
                    var distance = Vector3.Distance(grabbable.transform.position, checkerCenter);
                    if (colliderHit.Equals(new RaycastHit()))
                    {
                        // When both rays miss, the closest point is used as the grab point.
                        aimInfos.Add(new AimInfo()
                        {
                            Obj = grabbable,
                            Distance2ObjCenter = distance,
                            GrabPoint = checkerClosestPointOnCollider,
                            isHitProxyObj = grabbableProxy != null,
                        });
                    }
                    else
                    {
                        aimInfos.Add(new AimInfo()
                        {
                            Obj = grabbable,
                            Distance2ObjCenter = distance,
                            GrabPoint = colliderHit.point,
                            isHitProxyObj = grabbableProxy != null,
                        });
                    }
                }
            });

            return aimInfos;
        }
    }
}
