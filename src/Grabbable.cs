/*
 * Makes a scene object holdable by one or more hands. It records which hands hold it and switches
 * between two control modes. In BySelf mode the rigidbody is frozen while held, with gravity off
 * and velocities zeroed, and no joints are used. In ByHand mode each holding hand binds the object
 * by a joint, and a copy of the palm collider can be added as a stabilizer. A grab goes through
 * OnGrab; a release goes through RemoveHeldbyHand, which, once the last hand is gone, restores
 * gravity, mass, centre of mass and the default grab settings captured in Awake. Preset poses on
 * the same object can override hand type, single-hand and rotation-follow settings when a grab
 * starts, and colliders on supported layers in the children are linked as GrabbableChild half a
 * second after Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace VRHands
{
    public class Grabbable : MonoBehaviour
    {
        /// <summary>
        /// The default fields hold the settings captured by SetDefaultParam in Awake, so
        /// ParamRestore can undo whatever a preset pose overrode.
        /// </summary>
        [Space]
        private HandType defaultHandType = HandType.both;
        bool defaultSingleHandOnly = false;
        bool defaultIsFollowVRRotationEnabled = true;
        [Tooltip("Which hand this can be held by")]
        public HandType handType = HandType.both;
        [Tooltip("Whether or not this can be grabbed with more than one hand")]
        public bool singleHandOnly = false;
        [Tooltip("Whether or not hand follows the rotation of VR Ctrller")]
        public bool isFollowVRRotationEnabled = true;
        [Tooltip("Release this object when the hand leaves its max distance")]
        public bool releaseOnTeleport = false;

        /// <summary>
        /// BeThrown multiplies the hand's throw velocity by this value before adding it, so 1 adds
        /// the velocity unchanged.
        /// </summary>
        [Tooltip("Whether or not to apply hands velocity on release\n- Good for things that you can move/roll but not fully pickup")][HideInInspector]
        public float throwMultiplyer = 1;
        [Tooltip("Whether or not the break call made only when holding with multiple hands")][HideInInspector]
        public bool pullApartBreakOnly = true;
        [Tooltip("Adds and links a GrabbableChild to each child with a collider on start - So the hand can grab them")][HideInInspector]
        public bool makeChildrenGrabbable = true;



        [Space]
        [Tooltip("The required force to break the fixedJoint\n Turn this very high to disable (Might cause jitter)\nIdeal value depends on hand mass and velocity settings... Try between 1500-3000 for a 10 mass hand")]
        public int jointBreakForce = 1200;

        [Tooltip("The required torque to break the fixedJoint\n Turn this very high to disable (Might cause jitter)\nIdeal value depends on hand mass and velocity settings")]
        public int jointBreakTorque = 1000;

        [HideInInspector] public UnityEvent OnGrabbed;

        [HideInInspector] public UnityEvent OnReleased;

        [HideInInspector] public UnityEvent OnBeforeRelease;


        public UnityEvent OnBeforeFollow;

        [Header("Holding Settings")]
        public Vector3 heldPositionOffset;
        public Vector3 heldRotationOffset;



        /// <summary>
        /// True from the first OnGrab until heldBy becomes empty in RemoveHeldbyHand.
        /// </summary>
        protected bool beingHeld = false;
        /// <summary>
        /// Set by BeThrown so a throw impulse is applied once per release, and cleared again by the
        /// next OnGrab.
        /// </summary>
        private bool throwing;


        internal Rigidbody rb;

        /// <summary>
        /// Pose sampled in each physics step while held; GetVelocity and GetAngularVelocity compare
        /// the current transform against it.
        /// </summary>
        private Vector3 lastCenterOfMassPos;
        private Quaternion lastCenterOfMassRot;


        /// <summary>
        /// RemoveAllHeldbyHands walks this list from the end because each removal shrinks it.
        /// </summary>
        public List<Hand> heldBy = new List<Hand>();
        public List<GrabbableChild> grabbableChildren;
        public GrabbableProxy grabbableProxy;

        public IBeAimedBehaviour[] BeAimedBehaviours;
        public TransformModifier tsfmModifier;

        /// <summary>
        /// BySelf freezes the rigidbody while held and uses no joints; ByHand joins the object to
        /// each holding hand. UpdateHandsTsfm acts only in BySelf.
        /// </summary>
        public BeControlledMode beControlledMode = BeControlledMode.BySelf;

        
        public EventHandler EventHandler = new EventHandler();

        public List<GrabbablePose> PresetPoseList = new List<GrabbablePose>();
        public GrabbablePose CurrentPose = null;
        public String CurrentPoseAliasName = String.Empty;
        public HandPoseType poseType = HandPoseType.FreeStyle;

        /// <summary>
        /// Clone of a palm collider parented to this object in ByHand mode; while it exists, mass
        /// and centre of mass differ from the captured defaults.
        /// </summary>
        private GameObject stablizer;

        /// <summary>
        /// Captured by EnsureRigidbody and written back when the object is completely released.
        /// </summary>
        public bool defaultUseGravity;
        private Vector3 defaultCenterOfMass;
        private float defaultMass;

        
        /// <summary>
        /// In BySelf mode asks each holding hand to refresh its transform; in ByHand mode it does
        /// nothing.
        /// </summary>
        public void UpdateHandsTsfm()
        {
            if (beControlledMode == BeControlledMode.ByHand)
            {
                return;
            }
            
            this.heldBy.ForEach(h => h.UpdateHandTrans());
        }


        /// <summary>
        /// Switching to BySelf destroys every hand joint and, if the object is held, freezes it as
        /// OnGrab would. Switching to ByHand first ensures a rigidbody; EnsureRigidbody adds one
        /// only because beControlledMode was already set above. It then binds each hand by a joint
        /// and restores the captured gravity setting.
        /// </summary>
        public void SwitchMode(BeControlledMode newMode)
        {
            if (newMode == beControlledMode)
            {
                return;
            }

            beControlledMode = newMode;

            if (newMode == BeControlledMode.BySelf)
            {
                heldBy.ForEach(h => h.DestroyJoint());
                if (rb && heldBy.Count > 0)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                    rb.useGravity = false;
                }
            }

            if (newMode == BeControlledMode.ByHand)
            {
                if (!rb)
                {
                    EnsureRigidbody();
                }
                heldBy.ForEach(h => h.BindObjByJoint());
                if (rb)
                {
                    rb.useGravity = defaultUseGravity;
                }
            }
        }





        protected void Awake() => this.InitComps();

        /// <summary>
        /// Defaults are captured before anything else. In BySelf mode EnsureRigidbody adds no
        /// rigidbody, so an object without one keeps none, and later code checks rb before using
        /// it.
        /// </summary>
        public virtual void InitComps()
        {
            
            SetDefaultParam(handType, singleHandOnly,isFollowVRRotationEnabled);
            BeAimedBehaviours = GetComponents<IBeAimedBehaviour>();
            tsfmModifier = gameObject.GetComponent<TransformModifier>();
            if (!tsfmModifier)
            {
                tsfmModifier = gameObject.AddComponent<TransformModifier>();
            }
            EnsureRigidbody();
            FindChildren();
            FindPresetPoseList();
        }

        public void FindPresetPoseList()
        {
            PresetPoseList = gameObject.GetComponents<GrabbablePose>().ToList();
            // Reads the HandPoseManager singleton, so that manager must exist by the time Awake
            // runs.
            poseType = HandPoseManager.Instance.GetSupportPoseType(this);
        }

        public void DetermineCurrentPresetPose(Hand hand)
        {
            // Only the first grab chooses a pose, or every grab when singleHandOnly is set; a
            // second hand on a two-hand object keeps the current pose.
            if (singleHandOnly || heldBy.Count == 0)
            {
                switch (poseType)
                {
                    case HandPoseType.FreeStyle:
                        // freestyle do nothing
                        break;
                    case HandPoseType.Preset:
                        // Picks the preset whose stored hand offset (left or right data, chosen by
                        // hand.left) is nearest to the hand's middle-finger point in this object's
                        // local space. For offsets at distances 0.02 and 0.05, the squared values
                        // are 0.0004 and 0.0025, so the first preset wins. With one preset it is
                        // used directly; with an empty list, indexing [0] throws.
                        if (PresetPoseList.Count > 1)
                        {
                            GrabbablePose closestPose = null;
                            // Starting at float.MaxValue lets any finite distance replace it on
                            // the first comparison.
                            float sqrDistance = float.MaxValue;
                            PresetPoseList.ForEach(x =>
                            {
                                //grabbablePose的手部数据，取决于抓住物体的是左手还是右手
                                var poseData = hand.left ? x.HandSkeletonPose.LeftHandPoseData : x.HandSkeletonPose.RightHandPoseData;
                                var dist = (poseData.handOffset - this.transform.InverseTransformPoint(hand.middleFingerInit.transform.position)).sqrMagnitude;
                                if (dist < sqrDistance)
                                {
                                    sqrDistance = dist;
                                    closestPose = x;
                                }
                            });
                            CurrentPose = closestPose;
                            ParamsChangedByPoseData(CurrentPose);
                        }
                        else
                        {
                            CurrentPose = PresetPoseList[0];
                            ParamsChangedByPoseData(CurrentPose);
                        }
                        break;
                    case HandPoseType.Invisiable:
                        // do nothing
                        break;
                    default:
                        // Any HandPoseType value without its own case throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }



        /// <summary>
        /// Sets handType from which hand poses the preset has: right only gives right, left only
        /// gives left, and both give both. With neither, it logs an error and leaves handType
        /// unchanged, but still copies the remaining settings.
        /// </summary>
        public void ParamsChangedByPoseData(GrabbablePose pose)
        {
            if (pose.HandSkeletonPose==null || (!pose.HandSkeletonPose.HasLeftPose()&&!pose.HandSkeletonPose.HasRightPose()))
            {
                UnityEngine.Debug.LogError("Grabbable Pose has not been set for either hand", this);
            }
            else if (!pose.HandSkeletonPose.HasLeftPose() && pose.HandSkeletonPose.HasRightPose())
            {
                Debug.Log("Setting Grabbable to right hand only because left handed pose not set", this);
                this.handType = HandType.right;
            }
            else if (pose.HandSkeletonPose.HasLeftPose() && !pose.HandSkeletonPose.HasRightPose())
            {
                Debug.Log("Setting Grabbable to left hand only because right handed pose not set", this);
                this.handType = HandType.left;
            }
            else
            {
                this.handType = HandType.both;
            }

            singleHandOnly = pose.SupportMode == PoseSupportMode.SingleHand;
            isFollowVRRotationEnabled = pose.IsFollowVRRotationEnabled;
            CurrentPoseAliasName = pose.AliasName;
        }
        /// <summary>
        /// Reverses ParamsChangedByPoseData using the values stored by SetDefaultParam.
        /// </summary>
        public void ParamRestore()
        {
            handType = defaultHandType;
            singleHandOnly = defaultSingleHandOnly;
            isFollowVRRotationEnabled = defaultIsFollowVRRotationEnabled;
            CurrentPoseAliasName = String.Empty;
        }

        /// <summary>
        /// Stores the values as defaults and applies them at once, so later ParamRestore calls
        /// return to exactly these values.
        /// </summary>
        public void SetDefaultParam(HandType type, bool singleHandOnly,bool isFollowVRRotationEnabled)
        {
            defaultHandType=type;
            defaultSingleHandOnly=singleHandOnly;
            defaultIsFollowVRRotationEnabled = isFollowVRRotationEnabled;

            this.handType = defaultHandType;
            this.singleHandOnly = defaultSingleHandOnly;
            this.isFollowVRRotationEnabled = defaultIsFollowVRRotationEnabled;
        }

        /// <summary>
        /// The list is recreated empty, and the coroutine fills it only after 0.5 seconds, so it
        /// stays empty until then.
        /// </summary>
        private void FindChildren()
        {
            grabbableChildren = new List<GrabbableChild>();
            if (makeChildrenGrabbable)
            {
                StartCoroutine(MakeChildrenGrabbableAfterXSeconds(0.5f));
            }
        }

        private IEnumerator MakeChildrenGrabbableAfterXSeconds(float time)
        {
            yield return new WaitForSeconds(time);
            MakeChildrenGrabbable();
        }


        /// <summary>
        /// Records gravity, centre of mass and mass as they are at this call. ResetRigidbodyStatus
        /// and RemoveStablizer later write these values back.
        /// </summary>
        private void EnsureRigidbody()
        {
            rb = GetComponent<Rigidbody>();
            if (rb == null && beControlledMode == BeControlledMode.ByHand)
            {
                rb = gameObject.AddComponent<Rigidbody>();
            }
            if (rb) {
                defaultUseGravity = rb.useGravity;
                defaultCenterOfMass = rb.centerOfMass;
                defaultMass = rb.mass;
            }
        }

        /// <summary>
        /// When the hands let go, the last sample is the pose from the final held step, which
        /// BeThrown then uses.
        /// </summary>
        protected void FixedUpdate()
        {
            if (beingHeld)
            {
                lastCenterOfMassRot = transform.rotation;
                lastCenterOfMassPos = transform.position;
            }
        }

        public virtual void OnBeforeFollowVRControllor(Hand hand)
        {
            Debug.Log("OnBeforeFollowVRControllor");
            OnBeforeFollow?.Invoke();
        }

        /// <summary>
        /// 当hand进入hand，hand hold一个obj时的接口
        /// </summary>
        /// <param name="hand"></param>
        public void OnGrab(Hand hand)
        {
            heldBy?.Add(hand);
            throwing = false;
            beingHeld = true;
            // Only BySelf mode freezes the body on grab; in ByHand mode physics stays active for
            // the joints.
            if (beControlledMode == BeControlledMode.BySelf)
            {
                if (rb)
                {
                    rb.useGravity = false;
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
            OnGrabbed?.Invoke();
        }

        /// <summary>
        /// Applies the throw only after release and once per release. The existing velocity is
        /// increased by hand.ThrowVelocity() times throwMultiplyer, so 2 m/s with a multiplier of
        /// 1.5 adds 3 m/s. An exception from GetAngularVelocity leaves angular velocity unchanged.
        /// WakeUp runs even when no throw is applied.
        /// </summary>
        public void BeThrown(Hand hand)
        {
            if (this.rb != null)
            {
                if (!beingHeld && !throwing)
                {
                    throwing = true;
                    rb.velocity += hand.ThrowVelocity() * throwMultiplyer;
                    try
                    {
                        rb.angularVelocity = GetAngularVelocity();
                    }
                    catch
                    {
                    }
                }
                rb.WakeUp();
            }
        }

        /// <summary>
        /// Unity sends this message when a joint on this GameObject breaks; every holding hand is
        /// then released.
        /// </summary>
        private void OnJointBreak(float breakForce)
        {
            Debug.LogWarning("OnJointBreak");
            RemoveAllHeldbyHands();
        }

        public void RemoveAllHeldbyHands()
        {
            for (int i=heldBy.Count-1;i>=0;i--)
            {
                RemoveHeldbyHand(heldBy[i]);
            }
        }

        /// <summary>
        /// OnBeforeRelease fires before the hand lets go. Physics and pose settings are restored,
        /// and OnReleased is raised, only when the last hand leaves.
        /// </summary>
        public void RemoveHeldbyHand(Hand hand)
        {
            OnBeforeRelease?.Invoke();
            hand.ReleaseObj();
            heldBy.Remove(hand);

            if (heldBy.Count == 0)
            {
                beingHeld = false;
            }

            if (!beingHeld)
            {
                OnCompletelyRelease();
            }
        }

        /// <summary>
        /// Physics is reset before the pose settings and before OnReleased, so listeners see the
        /// restored state. WakeUp then makes restored gravity act immediately.
        /// </summary>
        public void OnCompletelyRelease()
        {
            ResetRigidbodyStatus();
            RestPoseMode();
            OnReleased?.Invoke();
            if (rb)
            {
                rb.WakeUp();
            }
        }

        private void ResetRigidbodyStatus()
        {
            // Gravity is restored only in BySelf, the only mode in which OnGrab turned it off; the
            // stabilizer is removed in either mode.
            if (beControlledMode == BeControlledMode.BySelf)
            {
                if (rb)
                {
                    rb.useGravity = defaultUseGravity;
                }
            }
            RemoveStablizer();
        }

        private void RestPoseMode()
        {
            CurrentPose = null;
            ParamRestore();
        }

        /// <summary>
        /// Runs only in ByHand mode and adds at most one stabilizer per hold. It clones the palm
        /// collider's object as a child at the palm's pose, sets mass to 1 and recomputes the
        /// centre of mass with the new collider included.
        /// </summary>
        public void AddStablizer2Obj(Collider palmBoxCollider)
        {
            // no stablizer in bySelf mode.
            if (beControlledMode == BeControlledMode.BySelf)
            {
                return;
            }
            if (stablizer)
            {
                return;
            }
            if (rb)
            {
                rb.mass = 1;
                this.stablizer = Instantiate(palmBoxCollider.gameObject);
                this.stablizer.name = "Stablizer";
                this.stablizer.transform.SetParent(this.transform);
                this.stablizer.transform.position = palmBoxCollider.transform.position;
                this.stablizer.transform.rotation = palmBoxCollider.transform.rotation;
                rb.ResetCenterOfMass();
            }
        }

        /// <summary>
        /// Writes back the mass and centre of mass captured by EnsureRigidbody.
        /// </summary>
        private void RemoveStablizer()
        {
            if (stablizer)
            {
                Destroy(this.stablizer.gameObject);
                rb.centerOfMass = defaultCenterOfMass;
                rb.mass = defaultMass;
                rb.WakeUp();
            }
        }

        public int HeldCount()
        {
            return this.heldBy.Count;
        }

        /// <summary>
        /// Releases every hand and removes the TransformModifier and the GrabbableChild components
        /// together with this object.
        /// </summary>
        private void OnDestroy()
        {
            RemoveAllHeldbyHands();
            Destroy(this.tsfmModifier);
            if (grabbableChildren != null && grabbableChildren.Count > 0)
                grabbableChildren.ForEach(c => { Destroy(c); });
        }

        public bool IsThrowing()
        {
            return this.throwing;
        }

        public Vector3 GetVelocity()
        {
            // Offset between the last sampled position and the current one, not divided by time.
            return lastCenterOfMassPos - transform.position;
        }

        /// <summary>
        /// Turns the rotation since the last FixedUpdate sample into radians per second about its
        /// axis. For example, 1 degree in a 0.02 s step gives 0.01745 / 0.02, about 0.87 rad/s.
        /// </summary>
        public Vector3 GetAngularVelocity()
        {
            Quaternion deltaRotation = transform.rotation * Quaternion.Inverse(lastCenterOfMassRot);
            deltaRotation.ToAngleAxis(out var angle, out var axis);
            angle *= Mathf.Deg2Rad;
            return (1.0f / Time.fixedDeltaTime) * angle * axis;
        }

        private void MakeChildrenGrabbable()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                // Direct children start at depth 1, and each deeper level adds one.
                AddChildGrabbableRecursive(transform.GetChild(i), 1);
            }
        }

        /// <summary>
        /// The recursion continues through nodes without a qualifying collider, so colliders nested
        /// further down are still found and linked.
        /// </summary>
        private void AddChildGrabbableRecursive(Transform obj, int i)
        {
            Collider collider = obj.GetComponent<Collider>();
            if (collider && LayerManager.IsSupportedLayer(collider.gameObject.layer))
            {
                GrabbableChild child = obj.gameObject.AddComponent<GrabbableChild>();
                child.SetUp(this, i, gameObject.name);
            }

            i += 1;
            foreach (Transform objChild in obj.transform)
            {
                AddChildGrabbableRecursive(objChild, i);
            }
        }

        [ContextMenu("test load pose cfg")]
        public void LoadCfg() {
            // Builds the path from the streaming-assets folder and the GameObject's name. Each
            // preset adds a GrabbablePose whose follow-rotation flag is the inverse of the
            // config's disable flag. PresetPoseList picks up the new poses only when
            // FindPresetPoseList is called again.
            string path = Application.streamingAssetsPath + "/VRHands/ElementPoseConfig/" + gameObject.name + "/PosesConfig.json";
            GrabbablePosesConfig poses= CfgFileUtils.LoadPoseCfgFromFile(path);
            if (poses) {
                poses.PresetPoses.ForEach(p => {
                    GrabbablePose grabbablePose= gameObject.AddComponent<GrabbablePose>();
                    grabbablePose.HandSkeletonPose = p.Pose;
                    grabbablePose.SupportMode = p.SupportMode;
                    grabbablePose.IsFollowVRRotationEnabled = !p.DisableFollowVRRotation;
                });
            }
        }



        /// <summary>
        /// Copies position and rotation from grabbableProxy, which must be assigned before this
        /// call.
        /// </summary>
        public void ReplaceProxyTsfm() {
            this.transform.position= grabbableProxy.transform.position;
            this.transform.rotation= grabbableProxy.transform.rotation;
        }

    }
}
