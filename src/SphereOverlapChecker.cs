/*
 * Supplies the sphere shape for the shared overlap checker: the base GetAllOverlap uses these
 * overlapped colliders and the world-space SphereCollider center, which throws if SetPosition has
 * not assigned a collider.
 */
using System;
using System.Linq;
using UnityEngine;

namespace VRHands
{
    public class SphereOverlapChecker : OverlapChecker<SphereCollider>
    {
        private Vector3 _checkerCenter;

        protected override Vector3 checkerCenter
        {
            get
            {
                if (collider)
                    return collider.transform.TransformPoint(collider.center);
                else throw new NullReferenceException("Collider is Null");
            }
        }

         /// <summary>
        /// get the biggest scale to determine overlap range of overlapchecker
        /// </summary>
        /// <returns></returns>
        private float GetMaxScale()
        {
            // Uses the largest axis of the lossy scale, so a sphere scaled (1, 2, 0.5) gets a
            // radius multiplier of 2.
            return Mathf.Max(
                Mathf.Max(this.collider.transform.lossyScale.x, this.collider.transform.lossyScale.y),
                this.collider.transform.lossyScale.z);
        }

        protected override Collider[] GetOverlappedColliders(int layerMask)
        {
            // A radius of 0.05 with that multiplier queries a sphere of radius 0.1 around the
            // center.
            return Physics.OverlapSphere(
                checkerCenter, 
                collider.radius * GetMaxScale(),
                layerMask);
        }
    }
}
