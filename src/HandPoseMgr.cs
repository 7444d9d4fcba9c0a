/*
 * Builds grab poses away from the scene and copies them onto the player's hands. A lazily created
 * singleton holds one pose-generator hand per side and a cache of collider proxies, each a single
 * combined mesh of a grabbable, all placed at the manager's own origin. TryToGrab shows only the
 * proxy for the held object and gives it the real object's rotation and scale. It places the
 * generator hand at the grab point, casts the palm box along handDir until it meets something, and
 * bends the fingers. CopyPose2Hand then moves the real hand and fingers to match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VRHands
{
    public class HandPoseMgr : MonoBehaviour
    {
        public Dictionary<string, PreciseMeshObj> ObjCacheDict = new Dictionary<string, PreciseMeshObj>();
        public RuntimeHandPoseGenerator LeftHand;
        public RuntimeHandPoseGenerator RightHand;

        bool isDebug = false;
        static HandPoseMgr _instance;
        /// <summary>
        /// Created on first access at y = -100 and kept across scene loads. Proxies and generator
        /// hands sit at its origin, so their local positions double as offsets from the proxied
        /// object's pivot.
        /// </summary>
        public static HandPoseMgr Instance
        {
            get
            {
                if (!_instance)
                {
                    var go = new GameObject("HandPoseMgr");
                    go.transform.localPosition = new Vector3(0, -100, 0);
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;
                    _instance = go.AddComponent<HandPoseMgr>();
                    GameObject.DontDestroyOnLoad(_instance);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only one hand per side is kept, so a second call for the same side replaces the
        /// reference. The hand is moved to the manager's origin, and later local positions are
        /// measured from there.
        /// </summary>
        public void AddHand(RuntimeHandPoseGenerator hand)
        {
            if (hand.left)
            {
                this.LeftHand = hand;
            }
            else
            {
                this.RightHand = hand;
            }
            hand.transform.SetParent(this.transform);
            hand.transform.localRotation = Quaternion.identity;
            hand.transform.localPosition = Vector3.zero;
        }

        public void AddObj(PreciseMeshObj obj)
        {

        }


        /// <summary>
        /// Proxies are cached by the grabbable's GameObject name, so objects sharing a name share
        /// one proxy. The first call for a name builds it with GenPreciseMesh.
        /// </summary>
        public PreciseMeshObj GetObj(Grabbable grabbable)
        {
            string key = grabbable.gameObject.name;
            if (!this.ObjCacheDict.TryGetValue(key, out var obj))
            {
                obj = GenPreciseMesh(grabbable.gameObject);
                this.ObjCacheDict.Add(key, obj);
            }

            return obj;
        }

        /// <summary>
        /// Merges every submesh of each child MeshFilter that has a mesh and a MeshRenderer with at
        /// least one material into one mesh, in the root's local space. The new object uses that
        /// mesh as its collider and renderer, sits at the manager's origin with the root's world
        /// scale, and is moved to the default object layer.
        /// </summary>
        public PreciseMeshObj GenPreciseMesh(GameObject go)
        {
            var key = go.name;
            var mesh = new Mesh();
            var meshFilters = go.GetComponentsInChildren<MeshFilter>();
            var combineLst = new List<CombineInstance>();
            foreach (var meshFilter in meshFilters)
            {
                if (meshFilter.sharedMesh == null) continue;
                var meshRenderer = meshFilter.gameObject.GetComponent<MeshRenderer>();
                if (meshRenderer == null || meshRenderer.materials == null || meshRenderer.materials.Length == 0) continue;
                // One CombineInstance per submesh. The matrix is root world-to-local times child
                // local-to-world, so each part keeps its place relative to the root: a child 0.1
                // above the root stays 0.1 above the new object's origin, in root units.
                for (int i = 0; i < meshFilter.sharedMesh.subMeshCount; i++)
                {
                    CombineInstance ci = new CombineInstance();
                    ci.mesh = meshFilter.sharedMesh;
                    ci.subMeshIndex = i;
                    ci.transform = go.transform.localToWorldMatrix.inverse * meshFilter.transform.localToWorldMatrix;
                    combineLst.Add(ci);
                }
            }
            mesh.CombineMeshes(combineLst.ToArray());
            var newGo = new GameObject(key);
            var collider = newGo.AddComponent<MeshCollider>();
            collider.sharedMesh = null;
            collider.sharedMesh = mesh;
            var meshFilter2 = newGo.AddComponent<MeshFilter>();
            meshFilter2.sharedMesh = mesh;
            var meshRend = newGo.AddComponent<MeshRenderer>();
            meshRend.material = new Material(Shader.Find("Standard"));
            var obj = newGo.AddComponent<PreciseMeshObj>();
            obj.key = key;
            newGo.transform.SetParent(this.transform);
            newGo.transform.localPosition = Vector3.zero;
            newGo.transform.localRotation = Quaternion.identity;
            // The combined vertices are in the root's unscaled local space, so the root's world
            // scale is put back here; TryToGrab sets it again for each grab.
            newGo.transform.localScale = go.transform.lossyScale;
            LayerManager.SetLayerRecursive(newGo.transform, LayerManager.DefaultObjLayer);
            return obj;
        }


        /// <summary>
        /// handDir is the direction the palm box is cast in, and moveDir is the direction the hand
        /// backs off along before the cast. Both are world directions applied as local ones, which
        /// works because the manager is created with no rotation.
        /// </summary>
        public void TryToGrab(Grabbable holdingObj, Hand hand, Vector3 handDir, Transform grabPoint, Vector3 moveDir)
        {
            moveDir = moveDir.normalized;
            var preciseMeshObj = GetObj(holdingObj);
            // Every other cached proxy is deactivated, so only this proxy is left active among the
            // cached ones.
            ObjCacheDict.ForEach(k_v_pair =>
            {
                if (k_v_pair.Key.Equals(preciseMeshObj.key))
                {
                    k_v_pair.Value.gameObject.SetActive(true);
                }
                else
                {
                    k_v_pair.Value.gameObject.SetActive(false);
                }
            });

            // The proxy's pivot is already at the manager's origin, so only its rotation and scale
            // need to follow the real object.
            preciseMeshObj.transform.localRotation = holdingObj.transform.rotation;
            preciseMeshObj.transform.localScale = holdingObj.transform.lossyScale;

            hand.handPoseGenerator.ResetHand();
            // Turns the hand position into a world-space offset from the object's pivot.
            // InverseTransformPoint removes position, rotation and scale; the rotation is then put
            // back and the scale reapplied. For an unrotated object of scale 2 with the hand 1
            // unit to its right, the local point is 0.5 and the offset is 1.
            var pos = holdingObj.transform.rotation * holdingObj.transform.InverseTransformPoint(hand.transform.position);
            var posExcludedScale = Vector3.Scale(pos, holdingObj.transform.lossyScale);
            Draw.Debug.CrossXZ(posExcludedScale + this.transform.position, Color.red, 0.03f);
            hand.handPoseGenerator.transform.localPosition = posExcludedScale;
            hand.handPoseGenerator.transform.localRotation = hand.transform.rotation;
            var body = hand.handPoseGenerator.body;
            var palmOffset = hand.handPoseGenerator.palmOffset;
            var grabPointLocalPosRef2Obj = holdingObj.transform.rotation * holdingObj.transform.InverseTransformPoint(grabPoint.position);
            var grabPointLocalPosRef2ObjExcludeScale = Vector3.Scale(grabPointLocalPosRef2Obj, holdingObj.transform.lossyScale); // 抵消缩放的影响
            // palmOffset is root minus palm, so this puts the palm, not the root, on the grab
            // point.
            hand.handPoseGenerator.transform.localPosition = grabPointLocalPosRef2ObjExcludeScale + palmOffset;
            Draw.Debug.CrossXZ(grabPointLocalPosRef2ObjExcludeScale + palmOffset + this.transform.position, Color.blue, 0.03f);
            Draw.Debug.CrossXZ(grabPointLocalPosRef2ObjExcludeScale + this.transform.position, Color.yellow, 0.03f);

            // Starts half a unit back along moveDir so the cast below reaches the surface from
            // outside.
            hand.handPoseGenerator.transform.position -= moveDir * 0.5f;
            var genPoseSuccess = false;
            var palmBoxCollider = hand.handPoseGenerator.palmBoxCollider;

            if (isDebug)
            {
                StartCoroutine(SlowlyGenPose(holdingObj, hand, handDir, body, grabPointLocalPosRef2ObjExcludeScale, palmOffset, genPoseSuccess, preciseMeshObj, palmBoxCollider));
            }
            else
            {
                // A left hand may be mirrored by a negative X scale; the cast box still takes a
                // positive X half extent.
                Vector3 halfExtents = Vector3.Scale(palmBoxCollider.transform.lossyScale, palmBoxCollider.size) / 2;
                if (hand.left)
                {
                    //左手边BoxCast一侧
                    halfExtents.x = Mathf.Abs(halfExtents.x);
                }
                // Runs about 80 steps, from 0 up to 80/60 in steps of 1/60. Each step casts the
                // palm box 0.2 along handDir against support layers. If the cast is clear, the
                // hand moves at most 2/60 toward the palm-on-grab-point target. On a hit, the hand
                // advances by the hit distance so the box touches the surface, and the search
                // ends.
                for (float i = 0; i < 80f / 60; i += 1f / 60)
                {
                    //检查锚定点能否移动
                    var center = palmBoxCollider.transform.TransformPoint(palmBoxCollider.center);
                    var result = Physics.BoxCast(center, halfExtents, handDir, out var sweepHit, palmBoxCollider.transform.rotation, 0.2f, LayerManager.GetMainSupportLayerMask());
                    if (!result)
                    {
                        var newLocalPos = Vector3.MoveTowards(hand.handPoseGenerator.transform.localPosition, grabPointLocalPosRef2ObjExcludeScale + palmOffset, 2f / 60);
                        hand.handPoseGenerator.transform.localPosition = newLocalPos;
                    }
                    else
                    {
                        var newLocalPos = hand.handPoseGenerator.transform.localPosition + handDir * sweepHit.distance;
                        hand.handPoseGenerator.transform.localPosition = newLocalPos;
                        genPoseSuccess = true;
                       
                        break;
                    }
                }

                // If nothing was hit, the palm is put straight on the grab point with the real
                // hand's rotation.
                if (!genPoseSuccess)
                {
                    hand.handPoseGenerator.transform.localPosition = grabPointLocalPosRef2ObjExcludeScale + palmOffset;
                    hand.handPoseGenerator.transform.localRotation = hand.transform.rotation;
                    Debug.LogError("注意：No deseried pose generated!!");
                }

                // Fingers bend against the active proxy before the result is copied to the real
                // hand.
                hand.handPoseGenerator.Try2Grab();
                this.CopyPose2Hand(preciseMeshObj.transform, hand.handPoseGenerator, hand, holdingObj);
            }
        }

        /// <summary>
        /// Step-by-step version of the TryToGrab loop, used when isDebug is set. It waits 0.5
        /// seconds per step, draws the cast origin, casts only 0.1 with the collider's unscaled
        /// half size, and finishes the same way. genPoseSuccess is passed by value, so the caller
        /// never sees it change.
        /// </summary>
        IEnumerator SlowlyGenPose(Grabbable holdingObj, Hand hand, Vector3 handDir, Rigidbody body, Vector3 grabPointLocalPosRef2ObjExcludeScale, Vector3 palmOffset, bool genPoseSuccess, PreciseMeshObj preciseMeshObj, BoxCollider boxCollider)
        {

            yield return null;
            for (float i = 0; i < 80f / 60; i += 1f / 60)
            {
                yield return new WaitForSeconds(0.5f);


                var center = boxCollider.transform.TransformPoint(boxCollider.center);
                Debug.DrawLine(center, center + handDir.normalized * 0.001f, Color.red, 5);
                var hit = Physics.BoxCast(center, boxCollider.size / 2, handDir, out var sweepHit, boxCollider.transform.rotation, 0.1f, LayerManager.GetMainSupportLayerMask());
                if (!hit)
                {
                    var newLocalPos = Vector3.MoveTowards(hand.handPoseGenerator.transform.localPosition, grabPointLocalPosRef2ObjExcludeScale + palmOffset, 2f / 60);
                    hand.handPoseGenerator.transform.localPosition = newLocalPos;
                }
                else
                {
                    var newLocalPos = hand.handPoseGenerator.transform.localPosition + handDir * sweepHit.distance;
                    hand.handPoseGenerator.transform.localPosition = newLocalPos;
                    genPoseSuccess = true;
                    Debug.Log("Hit!!!");
                    break;
                }
            }
            if (!genPoseSuccess)
            {
                hand.handPoseGenerator.transform.localPosition = grabPointLocalPosRef2ObjExcludeScale + palmOffset;
                hand.handPoseGenerator.transform.localRotation = hand.transform.rotation;
                Debug.LogError("注意：No deseried pose generated!!");
            }

            hand.handPoseGenerator.Try2Grab();
            this.CopyPose2Hand(preciseMeshObj.transform, hand.handPoseGenerator, hand, holdingObj);
        }

        /// <summary>
        /// Applies the generator hand's offset from the proxy to the position of
        /// realHand.holdingObj. This works because the proxy has the object's rotation and scale
        /// and its pivot at the manager's origin; world rotation is copied directly. Fingers are
        /// matched by index, so both hands need the same finger order.
        /// </summary>
        public void CopyPose2Hand(Transform fakeObj, RuntimeHandPoseGenerator fakeHand, Hand realHand, Grabbable realObj)
        {
           
            var posOffset = fakeHand.transform.position - fakeObj.position;
            realHand.transform.position = realHand.holdingObj.transform.position + posOffset;
            realHand.transform.rotation = fakeHand.transform.rotation;
            for (int i = 0; i < fakeHand.fingers.Length; i++)
            {
                Finger fakeFinger = fakeHand.fingers[i];
                Finger realFinger = realHand.fingers[i];
                CopyPose(fakeFinger.transform, realFinger.transform);
            }
        }

        /// <summary>
        /// Copies local position and rotation down the hierarchy by child index. Both trees need
        /// the same layout, and at every level the real finger must have at least as many children
        /// as the fake one.
        /// </summary>
        void CopyPose(Transform fakeFingerTrans, Transform realFingerTrans)
        {
            realFingerTrans.localPosition = fakeFingerTrans.localPosition;
            realFingerTrans.localRotation = fakeFingerTrans.localRotation;
            for (int i = 0; i < fakeFingerTrans.childCount; i++)
            {
                CopyPose(fakeFingerTrans.GetChild(i), realFingerTrans.GetChild(i));
            }
        }
    }
}
