/*
 * Hand.Update asks this each frame; true switches the hand's solid colliders off.
 */
using UnityEngine;

namespace VRHands
{
    public interface IHandIgnoredObjChecker
    {
        bool DetectIgnoredObj(Hand hand);
        void BeDestroyed();
    }
}
