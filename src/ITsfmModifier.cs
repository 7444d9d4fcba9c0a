/*
 * Hand.HoldBySelf passes the wanted and previous pose and applies what is returned.
 */
using UnityEngine;

namespace VRHands
{
    public interface ITsfmModifier
    {
        Vector3 ModifyPos(Vector3 currentP, Vector3 previousP);
        Quaternion ModifyRot(Quaternion currentQ, Quaternion previousQ);
    }
    
}
