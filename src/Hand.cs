/*
 * Drives one VR hand each frame: it follows its controller, records its recent positions, aims at
 * grabbables while empty-handed, and grabs or releases the aim target on request. Grab stores the
 * hand's offset from the object and from the controller, so the posed hand keeps its place while
 * holding. A held object moves in one of two ways: ByHand ties it to the hand with a FixedJoint,
 * while BySelf has the first holding hand place it through its transform modifier during Update.
 * Release goes through the Grabbable, and the recorded positions give the throw velocity.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace VRHands
{
    /// <summary>
    /// Raised with the hand and the object; OnReleased fires after holdingObj has already been
    /// cleared.
    /// </summary>
    public delegate void HandGrabEvent(Hand hand, Grabbable holding);

    /// <summary>
    /// A tracked VR hand: follows its controller, aims at grabbables, and grabs, poses on, holds,
    /// releases and throws them.
    /// </summary>
    public class Hand : MonoBehaviour
    {
        /// <summary>
        /// Picks the left or right stored pose and decides which HandType targets this hand may
        /// grab.
        /// </summary>
        public bool left;
        [Tooltip("The tracked controller transform that the hand follows")]
        public Transform follow;
        public Finger[] fingers;
        public Transform palmTransform;
        public BoxCollider palmBoxCollider;
        public Transform indexFingerInit;
        public Transform middleFingerInit;
        /// <summary>
        /// Reach of the palm caster; fingerReach is the reach of the index fingertip caster.
        /// </summary>
        public float palmReach = 0.3f;
        public float fingerReach = 0.1f;
        [Tooltip("How far a holding hand may be kept from where the controller wants it")]
        public float maxFollowDistance = 0.5f;

        /// <summary>
        /// Null while empty-handed; set in Grab and cleared in ReleaseObj.
        /// </summary>
        [HideInInspector] public Grabbable holdingObj;
        [HideInInspector] public RuntimeHandPoseGenerator handPoseGenerator;
        /// <summary>
        /// When set, OnDestroy leaves the overlap checkers and casters in place.
        /// </summary>
        [HideInInspector] public bool dontDestroyComps;

        public event HandGrabEvent OnGrabbed;
        public event HandGrabEvent OnReleased;

        public HandAimMgr AimMgr { get; private set; }
        /// <summary>
        /// Result of the last aim in Update; Grab reads its proxy flag and grab point, so it relies
        /// on an earlier Update having aimed.
        /// </summary>
        private AimInfo aimInfo;
        private IHandIgnoredObjChecker ignoredObjChecker;
        private SphereRaycaster palmCaster;
        private SphereRaycaster indexFingerCaster;
        /// <summary>
        /// Exists only while holding a ByHand object.
        /// </summary>
        private FixedJoint joint;
        // grab point, then the wanted pose of a held object
        private GameObject helper;

        // the hand's pose relative to the controller while holding, and relative to the held object
        private Vector3 followPosOffset;
        /// <summary>
        /// Zero offsets while empty-handed put the hand exactly on the controller.
        /// </summary>
        private Quaternion followRotOffset = Quaternion.identity;
        private Vector3 grabPosOffset;
        private Quaternion grabRotOffset;
        // the held object's pose when it was grabbed
        private Vector3 beginPos;
        private Quaternion beginRot;
        private Vector3 renderPos;
        private Quaternion renderRot;
        /// <summary>
        /// The hand's last five positions with their times, read by ThrowVelocity.
        /// </summary>
        private readonly Queue<(Vector3 pos, float time)> track = new Queue<(Vector3 pos, float time)>();

        /// <summary>
        /// The offset is in the controller's local frame, so it turns with the controller.
        /// </summary>
        private Vector3 followPos => follow.position + follow.rotation * followPosOffset;
        private Quaternion followRot => follow.rotation * followRotOffset;

        private void Awake()
        {
            // Must run first: it adds the SphereCollider on the index tip that the finger checker
            // is given below. With no finger named index_01 the lookup returns null and the next
            // access throws.
            EnsureFingerComps();
            var indexTip = FindFinger("index_01").Tip;
            palmCaster = new SphereRaycaster(palmTransform, Vector3.zero, palmReach, false);
            indexFingerCaster = new SphereRaycaster(indexTip, Vector3.zero, fingerReach, false);
            // a copy of a hand already carries its checkers
            var fingerChecker = GetComponent<SphereOverlapChecker>() ?? gameObject.AddComponent<SphereOverlapChecker>();
            fingerChecker.SetPosition(indexTip.GetComponent<SphereCollider>(), palmTransform, false);
            var palmChecker = GetComponent<BoxOverlapChecker>() ?? gameObject.AddComponent<BoxOverlapChecker>();
            palmChecker.SetPosition(palmBoxCollider, palmTransform, false);
            AimMgr = new HandAimMgr(this, palmCaster, indexFingerCaster, fingerChecker, palmChecker);
            ignoredObjChecker = GetComponent<IHandIgnoredObjChecker>();
            // Reused by Grab and HoldBySelf, and destroyed in OnDestroy.
            helper = new GameObject(name + "-Helper");
        }

        /// <summary>
        /// The pose generator is a copy of this hand; SetUp removes the copy's Hand before it can
        /// start.
        /// </summary>
        private void Start()
        {
            handPoseGenerator = Instantiate(this).gameObject.AddComponent<RuntimeHandPoseGenerator>();
            handPoseGenerator.SetUp();
        }

        private void Update()
        {
            // Runs before the follow step, so a hand that lets go here returns to the controller
            // this same frame.
            if (holdingObj && holdingObj.beControlledMode == BeControlledMode.BySelf)
            {
                HoldBySelf();
            }
            // a hand that let go in HoldBySelf returns to the controller at once
            if (!holdingObj || holdingObj.beControlledMode == BeControlledMode.ByHand)
            {
                // In ByHand mode the hand follows the controller and the FixedJoint pulls the
                // object along.
                transform.position = followPos;
                transform.rotation = followRot;
            }
            track.Enqueue((transform.position, Time.time));
            // Capped at five entries, so the throw velocity spans about the last four frames.
            if (track.Count > 5)
            {
                track.Dequeue();
            }
            // Aiming runs only while empty-handed, which freezes the aim target during a hold.
            if (!holdingObj)
            {
                if (AimMgr.GetClosestAimObj_V0_4_2(out aimInfo, LayerManager.GetAllSupportLayerMask()))
                {
                    AimMgr.CaptureTarget(aimInfo);
                }
                else
                {
                    AimMgr.CaptureNothing();
                }
            }
            if (ignoredObjChecker != null)
            {
                var ignoring = ignoredObjChecker.DetectIgnoredObj(this);
                // Every solid collider under the hand is switched off while the checker reports an
                // ignored object, and back on otherwise, each frame.
                GetComponentsInChildren<Collider>().Where(c => !c.isTrigger).ForEach(c => c.enabled = !ignoring);
            }
        }

        /// <summary>
        /// The first holding hand moves the object where the controller wants it, through its
        /// modifier; each holding hand then sits at its grab offset on the object.
        /// </summary>
        private void HoldBySelf()
        {
            var obj = holdingObj.transform;
            // Only the first holding hand moves the object, so two hands never set its pose in the
            // same frame.
            if (holdingObj.heldBy[0] == this)
            {
                // Inverts hand rotation = object rotation × grabRotOffset; with follow rotation
                // off the object keeps its rotation.
                var wantedRot = holdingObj.isFollowVRRotationEnabled ? followRot * Quaternion.Inverse(grabRotOffset) : obj.rotation;
                // grabPosOffset is in the object's scaled local space, hence the scale: offset
                // (0,0,0.5) at scale 2 and no rotation puts the object 1 m behind followPos on z.
                helper.transform.position = followPos - wantedRot * Vector3.Scale(grabPosOffset, obj.lossyScale);
                helper.transform.rotation = wantedRot;
                var previousPos = obj.position;
                var previousRot = obj.rotation;
                // The modifier sees the previous pose, so it can limit how far the object moves
                // this frame.
                obj.position = holdingObj.tsfmModifier.ModifyPos(helper.transform.position, previousPos);
                obj.rotation = holdingObj.tsfmModifier.ModifyRot(wantedRot, previousRot);
                holdingObj.EventHandler.OnTsfming(holdingObj.gameObject, helper, obj.position, previousPos, obj.rotation, previousRot);
                holdingObj.UpdateHandsTsfm();
            }
            // With the default 0.5, a gap above 0.5 m between the hand and where the controller
            // wants it releases, but only on objects with releaseOnTeleport.
            if (Vector3.Distance(transform.position, followPos) > maxFollowDistance && holdingObj.releaseOnTeleport)
            {
                Release();
            }
        }

        /// <summary>
        /// Grabs the current aim target, as a trigger press does.
        /// </summary>
        public void Grab()
        {
            var target = AimMgr.CurrentAimTarget;
            // Ignored when already holding, when nothing is aimed at, or when the target accepts
            // only the other side; HandType.both accepts either.
            if (holdingObj || !target || (target.handType != HandType.both && target.handType != (left ? HandType.left : HandType.right)))
            {
                return;
            }
            // A single-hand object is first taken from any hands already holding it.
            if (target.singleHandOnly)
            {
                target.RemoveAllHeldbyHands();
            }
            holdingObj = target;
            if (aimInfo.isHitProxyObj)
            {
                target.ReplaceProxyTsfm();
            }
            target.DetermineCurrentPresetPose(this);
            // Preset restores the stored skeleton pose, moving the hand relative to the object;
            // FreeStyle puts the helper at the grab point and hands shaping to HandPoseMgr;
            // Invisiable hides the hand.
            switch (target.poseType)
            {
                case HandPoseType.Preset:
                    HandSkeletonPoseUtils.RestoreHandPoseByData(this, target.CurrentPose.HandSkeletonPose, true, target.transform);
                    break;
                case HandPoseType.FreeStyle:
                    helper.transform.position = aimInfo.GrabPoint;
                    HandPoseMgr.Instance.TryToGrab(target, this, palmTransform.forward, helper.transform, aimInfo.GrabPoint - palmTransform.position);
                    break;
                case HandPoseType.Invisiable:
                    SetRenderersEnabled(false);
                    break;
            }
            // Taken after posing, since a Preset pose moves the hand; the held hand then keeps
            // this posed offset from both object and controller instead of snapping back.
            grabPosOffset = target.transform.InverseTransformPoint(transform.position);
            grabRotOffset = Quaternion.Inverse(target.transform.rotation) * transform.rotation;
            followPosOffset = Quaternion.Inverse(follow.rotation) * (transform.position - follow.position);
            followRotOffset = Quaternion.Inverse(follow.rotation) * transform.rotation;
            target.OnBeforeFollowVRControllor(this);
            target.OnGrab(this);
            // ByHand binds by joint; BySelf records the begin pose in the helper, which Release
            // reports again in OnEndTsfm.
            if (target.beControlledMode == BeControlledMode.ByHand)
            {
                BindObjByJoint();
                target.AddStablizer2Obj(palmBoxCollider);
            }
            else
            {
                beginPos = helper.transform.position = target.transform.position;
                beginRot = helper.transform.rotation = target.transform.rotation;
                target.EventHandler.OnBeginTsfm(target.gameObject, helper, beginPos, beginPos, beginRot, beginRot);
            }
            OnGrabbed?.Invoke(this, target);
        }

        /// <summary>
        /// Lets go and throws the held object, as a trigger release does.
        /// </summary>
        public void Release()
        {
            var obj = holdingObj;
            if (!obj)
            {
                return;
            }
            // Only BySelf objects got OnBeginTsfm in Grab, so only they get the matching end
            // event.
            if (obj.beControlledMode == BeControlledMode.BySelf)
            {
                obj.EventHandler.OnEndTsfm(obj.gameObject, helper, obj.transform.position, beginPos, obj.transform.rotation, beginRot);
            }
            // The hand is removed from the object before the object is thrown.
            obj.RemoveHeldbyHand(this);
            obj.BeThrown(this);
        }

        /// <summary>
        /// Called back by the Grabbable when this hand is removed from it.
        /// </summary>
        public void ReleaseObj()
        {
            var obj = holdingObj;
            // Resets everything Grab changed: joint, hidden renderers, finger bends and controller
            // offsets.
            DestroyJoint();
            SetRenderersEnabled(true);
            fingers.ForEach(f => f.ResetBend());
            holdingObj = null;
            followPosOffset = Vector3.zero;
            followRotOffset = Quaternion.identity;
            OnReleased?.Invoke(this, obj);
        }

        public void BindObjByJoint()
        {
            // Destroying any old joint first keeps at most one joint on the hand.
            DestroyJoint();
            joint = gameObject.AddComponent<FixedJoint>();
            joint.connectedBody = holdingObj.rb;
            joint.breakForce = holdingObj.jointBreakForce;
            joint.breakTorque = holdingObj.jointBreakTorque;
        }

        public void DestroyJoint()
        {
            if (joint)
            {
                // Unity destroys the component later, so the field is cleared here at once.
                Destroy(joint);
            }
            joint = null;
        }

        /// <summary>
        /// Puts the hand at its grab offset on the held object.
        /// </summary>
        public void UpdateHandTrans()
        {
            // The inverse of the offsets captured in Grab, putting the hand back at its grab place
            // on the object.
            transform.position = holdingObj.transform.TransformPoint(grabPosOffset);
            transform.rotation = holdingObj.transform.rotation * grabRotOffset;
        }

        /// <summary>
        /// The hand's velocity per second over its last frames.
        /// </summary>
        public Vector3 ThrowVelocity()
        {
            // Peek throws on an empty queue, so this needs at least one Update first. Entries 0.4
            // m apart over 0.08 s give 5 m/s; a zero time span gives zero.
            var first = track.Peek();
            var last = track.Last();
            return last.time > first.time ? (last.pos - first.pos) / (last.time - first.time) : Vector3.zero;
        }

        public Finger FindFinger(string fingerName)
        {
            // Returns null when no finger has that name.
            return fingers.FirstOrDefault(f => f.name == fingerName);
        }

        /// <summary>
        /// Gives each finger a tip sphere (a trigger of its tipRadius) and the adaptive pose
        /// template for this hand's side.
        /// </summary>
        public void EnsureFingerComps()
        {
            foreach (var finger in fingers)
            {
                // The collider is added only when missing, so repeated calls do not stack them;
                // the template is set on every call.
                if (!finger.Tip.GetComponent<SphereCollider>())
                {
                    var tip = finger.Tip.gameObject.AddComponent<SphereCollider>();
                    tip.radius = finger.tipRadius;
                    tip.isTrigger = true;
                }
                finger.SetAdativePoseTemplate(GetAdaptivePoseTemplate(), left);
            }
        }

        public AdaptivePoseTemplate GetAdaptivePoseTemplate()
        {
            // Needs HandContainerManager.Instance to be set already, since Awake reaches this
            // through EnsureFingerComps.
            return HandContainerManager.Instance.AdaptivePoseTemplate;
        }

        private void SetRenderersEnabled(bool value)
        {
            GetComponentsInChildren<Renderer>().ForEach(r => r.enabled = value);
        }

        /// <summary>
        /// Forwarded by HandStabilizer: a holding hand is drawn at its exact place on the object.
        /// </summary>
        public void OnPreRender()
        {
            if (holdingObj)
            {
                renderPos = transform.position;
                renderRot = transform.rotation;
                UpdateHandTrans();
            }
        }

        /// <summary>
        /// Restores the pose saved in OnPreRender, so the snap is seen only in the rendered frame.
        /// </summary>
        public void OnPostRender()
        {
            if (holdingObj)
            {
                transform.position = renderPos;
                transform.rotation = renderRot;
            }
        }

        private void OnDestroy()
        {
            Destroy(helper);
            if (!dontDestroyComps)
            {
                Destroy(GetComponent<SphereOverlapChecker>());
                Destroy(GetComponent<BoxOverlapChecker>());
                palmCaster.OnDestroy();
                indexFingerCaster.OnDestroy();
            }
        }
    }

    /// <summary>
    /// Kinds of aim a hand can make: overlap or ray, from the finger or the palm.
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
        /// <summary>
        /// The hand's renderers are hidden while holding.
        /// </summary>
        Invisiable
    }

    /// <summary>
    /// ByHand holds the object with a FixedJoint; BySelf has the hand set the object's transform
    /// directly.
    /// </summary>
    public enum BeControlledMode
    {
        ByHand,
        BySelf
    }
    
    /// <summary>
    /// Which hand may grab an object; both accepts either.
    /// </summary>
    public enum HandType
    {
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
