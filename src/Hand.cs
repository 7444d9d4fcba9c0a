using Unity.Profiling;
using UnityEngine;


namespace VRHands
{
    public delegate void HandGrabEvent(Hand hand, Grabbable holding);

    /// <summary>
    /// None is first, so it is the default AimType value.
    /// </summary>
    public enum AimType
    {
        None,
        FingerOverlap,
        PalmOverlap,
        FingerRay,
        PalmRay
    }

    public enum HandPoseType
    {
        //根据抓取点实时计算手部姿态
        FreeStyle,
        //预设的手部姿态
        Preset,
        Invisiable
    }

    public enum BeControlledMode
    {
        ByHand,
        BySelf
    }
    
    public enum HandType
    {
        /// <summary>
        /// both is first, so it is the default HandType value.
        /// </summary>
        both,
        right,
        left
    }

    public enum PoseSupportMode
    {
        SingleHand,
        DoubleHand
    }
}
