/*
 * Holds scene-wide references to the left and right hands and the shared adaptive pose template,
 * reached through a static Instance.
 */
using UnityEngine;

namespace VRHands
{
    [ExecuteInEditMode]
    public class HandContainerManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; later ones leave it unchanged. ExecuteInEditMode
        /// makes this happen outside play mode too.
        /// </summary>
        public static HandContainerManager Instance;
        public Hand LeftHand;
        public Hand RightHand;
        public AdaptivePoseTemplate AdaptivePoseTemplate;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }
        private void Update()
        {
        }
    }
}
