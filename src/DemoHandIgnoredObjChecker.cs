using UnityEngine;

namespace VRHands
{
    public class DemoHandIgnoredObjChecker : MonoBehaviour, IHandIgnoredObjChecker
    {
        // the tracking hand
        private Hand handTarget;
        public bool DetectObj = false;

        /// <summary>
        /// detect whether hand has overlap with any HandIgnoredObj
        /// if true, then disable hand's bone colliders
        /// </summary>
        /// <param name="hand"></param>
        /// <returns></returns>
        public bool DetectIgnoredObj(Hand hand)
        {
            // Only the first hand passed is remembered; later calls with another hand still test
            // that hand but leave handTarget unchanged.
            if(handTarget == null)
            {
                handTarget = hand;
            }
            
            bool hasOverlap = false;
            // The sphere sits at the index finger's initial transform, with the tip radius of the
            // finger named "index_01", and only checks the grabbable layers.
            var cols = Physics.OverlapSphere(hand.indexFingerInit.transform.position, hand.FindFinger("index_01").tipRadius, LayerManager.GetAllSupportLayerMask());

            // Every collider is visited even after a match; the result is true if any one of them
            // belongs to an ignored object.
            cols.ForEach(c =>
            {
                HandIgnoredObj obj = null;
                var isOverlap = HasOverlapIgnoredObject(c, out obj);
                if (isOverlap)
                {
                    hasOverlap = true;
                }
            });

            // Mirrors the last result so it can be seen in the inspector.
            DetectObj = hasOverlap;
            return hasOverlap;
        }

        /// <summary>
        /// destroy yourself when hand be destoryed
        /// </summary>
        public void BeDestroyed()
        {
            Destroy(this);
        }

        /// <summary>
        /// judge whether the collider is HandIgnoredObj 
        /// or collider is the child of the one that has HandIgnoredObj
        /// </summary>
        /// <param name="collider">target collider</param>
        /// <param name="obj">out param, corresponding obj</param>
        /// <returns></returns>
        public bool HasOverlapIgnoredObject(Collider collider, out HandIgnoredObj obj)
        {
            bool hasOverlap = false;
            HandIgnoredObj handIgnoredObj = collider.gameObject.GetComponent<HandIgnoredObj>();

            if(handIgnoredObj == null)
            {
                // overlap child of ignored object
                if (collider.gameObject.GetComponent<HandIgnoredObjChild>())
                {
                    // Child markers point to their root HandIgnoredObj, so a hit on any marked
                    // child reports the root.
                    handIgnoredObj = collider.gameObject.GetComponent<HandIgnoredObjChild>().Parent;
                }
            }
            // overlap ignored object
            hasOverlap = handIgnoredObj != null;
            obj = handIgnoredObj;
            return hasOverlap;
        }
    }
}
