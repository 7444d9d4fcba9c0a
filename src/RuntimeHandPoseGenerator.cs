/*
 * A stripped-down copy of a hand that poses itself against proxy meshes. SetUp turns a Hand into
 * this generator and registers it with HandPoseMgr. Grab and Try2Grab then bend each finger until
 * it hits something, and the context-menu methods open, close or reset the fingers.
 */
using UnityEngine;

namespace VRHands
{
    public class RuntimeHandPoseGenerator : MonoBehaviour
    {
        public Finger[] fingers;
        public Rigidbody body;
        /// <summary>
        /// Vector from palm to root: adding it to a point gives the root position that puts the
        /// palm on that point.
        /// </summary>
        public Vector3 palmOffset
        {
            get
            {
                return transform.position - palmTransform.position;
            }
        }
        public Transform palmTransform;
        public BoxCollider palmBoxCollider;
        public bool left;
        /// <summary>
        /// Takes the fingers, palm and collider from the Hand and prepares each finger with the
        /// adaptive pose template. It then destroys the Hand component and the ignored-object
        /// checker so that only the generator drives this object. All references are read before
        /// the Hand is destroyed.
        /// </summary>
        public void SetUp()
        {
            var hand = GetComponent<Hand>();
            fingers = hand.fingers;
            body = GetComponent<Rigidbody>();
            palmTransform = hand.palmTransform;
            palmBoxCollider = hand.palmBoxCollider;
            left = hand.left;
            hand.EnsureFingerComps();
            foreach (var finger in fingers)
            {
                finger.SetAdativePoseTemplate(hand.GetAdaptivePoseTemplate(), hand.left);
            }
            hand.dontDestroyComps = true;
            GameObject.DestroyImmediate(hand);
            var ignoredObjChecker = GetComponent<IHandIgnoredObjChecker>();
            if (ignoredObjChecker != null)
            {
                ignoredObjChecker.BeDestroyed();
            }
            HandPoseMgr.Instance.AddHand(this);
        }

        public void Grab(Vector3 grabPoint, Vector3 handDir)
        {
            foreach (var finger in this.fingers)
            {
                finger.ResetBend();
            }
            bool succ = false;
            // Sweeps the rigidbody along handDir about 80 times. A step of at most 2/60 toward the
            // palm-on-grabPoint position happens only when a sweep is clear. The loop does not
            // stop at a hit, so succ is true if any sweep hit.
            for (float i = 0; i < 80f / 60; i += 1f / 60)
            {
                var hit = body.SweepTest(handDir, out var sweepHit, 0.001f, QueryTriggerInteraction.Ignore);
                if (!hit)
                {
                    transform.position =
                        Vector3.MoveTowards(transform.position, grabPoint + palmOffset, 2f / 60);
                }
                succ |= hit;
            }
            if (!succ)
            {
                Debug.LogWarning("No deseried pose generated!!");
                // On failure the palm is put at grabPoint, as in HandPoseMgr.
                transform.position = grabPoint + palmOffset;
            }
            foreach (var finger in this.fingers)
            {
                var layerMask = LayerManager.GetAllSupportLayerMask();
                finger.BendFingerUntilHit(100, layerMask);
            }
        }

        [ContextMenu("Try to Grab")]
        public void Try2Grab()
        {
            foreach (var finger in this.fingers)
            {
                var layerMask = LayerManager.GetAllSupportLayerMask();
                finger.BendFingerUntilHit(100, layerMask);
            }
        }

        [ContextMenu("Opened Hand")]
        public void OpenHand()
        {
            foreach (var finger in this.fingers) finger.SetFingerBend(0);
        }

        [ContextMenu("Closed Hand")]
        public void CloseHand()
        {
            foreach (var finger in this.fingers) finger.SetFingerBend(1);
        }

        [ContextMenu("Reset Hand")]
        public void ResetHand()
        {
            foreach (var finger in this.fingers)
            {
                // 释放手时会调用重置
                finger.ResetBend();
            }
        }
    }

}
