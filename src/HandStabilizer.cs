/*
 * Forwards camera pre-render and post-render callbacks to the Hand objects found at Start; hands
 * created later are not in the cached array.
 */
using UnityEngine;

namespace VRHands
{
    public class HandStabilizer: MonoBehaviour
    {
        private Hand[] hands;
        private void Start()
        {
            hands = FindObjectsOfType<Hand>();
        }

        /// <summary>
        /// Unity sends this only to scripts on a camera, so this component must sit on one.
        /// </summary>
        private void OnPostRender()
        {
            foreach(Hand hand in hands)
            {
                hand.OnPostRender();
            }
        }

        private void OnPreRender()
        {
            foreach (Hand hand in hands)
            {
                hand.OnPreRender();
            }
        }
    }
}
