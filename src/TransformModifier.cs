/*
 * Implements ITsfmModifier through optional delegates that may change the wanted pose in place,
 * given the previous pose; with no delegate the pose passes through unchanged.
 */
using UnityEngine;

namespace VRHands
{
    public class TransformModifier : MonoBehaviour, ITsfmModifier
    {
        public delegate void Modifier<T>(ref T current, T previous);

        public Modifier<Vector3> PosModifier;
        public Modifier<Quaternion> RotModifier;

        /// <summary>
        /// Set separately from the delegates; only IsLimitInteractiveObj reads them.
        /// </summary>
        public bool isPosModified = false;
        public bool isRotModified = false;
        

        public bool IsLimitInteractiveObj()
        {
            return isPosModified || isRotModified;
        }
        public Vector3 ModifyPos(Vector3 currentP, Vector3 previousP)
        {
            if (PosModifier != null)
            {
                PosModifier(ref currentP,previousP);
            }
            return currentP;
        }
        public Quaternion ModifyRot(Quaternion currentQ, Quaternion previousQ)
        {
            if (RotModifier != null)
            {
                RotModifier(ref currentQ,previousQ);
            }
            return currentQ;
        }
    }
}
