/*
 * Supplies the box shape for the shared overlap checker: the base GetAllOverlap calls
 * GetOverlappedColliders and measures grab distances from checkerCenter, both read from the
 * assigned BoxCollider in world space.
 */
using System;
using UnityEngine;

namespace VRHands
{
    public class BoxOverlapChecker : OverlapChecker<BoxCollider>
    {
        protected static Mesh boxMesh;
        
        private Vector3 _checkerCenter;
        protected override Vector3 checkerCenter
        {
            get
            {
                if(collider)
                    return collider.transform.TransformPoint(collider.center);
                else throw new NullReferenceException("Collider is Null");
            }
        }

        protected override Collider[] GetOverlappedColliders(int layerMask)
        {
            // OverlapBox takes half extents, so a local size of (0.1, 0.2, 0.1) at lossy scale 2
            // gives half extents of (0.1, 0.2, 0.1).
            var colliders = Physics.OverlapBox(collider.transform.TransformPoint(collider.center),
                Vector3.Scale(collider.transform.lossyScale, collider.size) / 2f,
                collider.transform.rotation, 
                layerMask);

            return colliders;
        }

        protected override void OnDrawGizmos()
        {
            
        }
    }
}
