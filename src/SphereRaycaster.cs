/*
 * Casts a fixed fan of 100 rays from a transform to find what a hand is aiming at. Init builds the
 * ray directions once in a local frame. Each query turns them by the center's rotation and the
 * main-direction offset, casts them up to lineLength, and draws the rays and the chosen hit as
 * debug lines. GetAllHitInfo keeps only hits on grabbable objects and does nothing while inactive,
 * while the obsolete GetClosestHit picks one hit with a slight bias toward earlier rays.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace VRHands
{
    public class SphereRaycaster
    {
        public Transform center;
        List<Vector3> raysDirection;
        public GameObject debugLineParent;
        List<LineRenderer> lines;
        LineRenderer hitLine;
        bool active = true;
        Material lineMat;
        /// <summary>
        /// Euler offset, in degrees, of the fan's axis from the center's rotation. The constructor
        /// converts it to mainDirectionRelRotaion, and the casts read only that, so changing this
        /// field later does not turn the rays.
        /// </summary>
        public Vector3 mainDirectionRelEulerAngle = Vector3.zero;
        Quaternion mainDirectionRelRotaion = Quaternion.identity;

        /// <summary>
        /// Ray length used for both the casts and the drawn lines; the constructor sets it from
        /// reachDistance.
        /// </summary>
        public float lineLength = 0.3f;
        public bool showGizmos = false;
        public bool ShowLineInEditorMode = true;
        public bool ShowLineInPlayMode = false;

        public SphereRaycaster(Transform center, Vector3 forwardRelEulerAngle, float reachDistance, bool showGizmos)
        {
            this.showGizmos = showGizmos;
            this.center = center;
            this.mainDirectionRelEulerAngle = forwardRelEulerAngle;
            this.mainDirectionRelRotaion = Quaternion.Euler(this.mainDirectionRelEulerAngle);
            this.lineLength = reachDistance;
            this.Init();

            // ShowLineInPlayMode defaults to false here; when it is set later, ShowLineCluster
            // makes the lines and hitLine on its first call.
            if (this.ShowLineInPlayMode && Application.isPlaying)
            {
                this.InitDebugLine();
            }
        }

        void Init()
        {
            this.raysDirection = new List<Vector3>();
            for (int i = 0; i < 100; i++)
            {
                // d is the ray's angle from the axis in degrees and grows with i: 0 for ray 0,
                // about 0.4 for ray 1 and about 50 for ray 99, so the rays spread outward as i
                // rises.
                float d = Mathf.Pow(i, 1.05f) / (Mathf.PI * 0.8f);// the bigger the sparser

                // cos(i) and sin(i) split d into yaw and roll around a base yaw of 90, so the rays
                // wind around the axis in a spiral. With d = 0, that base turns -right into +Z, so
                // ray 0 points straight along the fan's axis.
                var hitVector = Quaternion.Euler(0, Mathf.Cos(i) * d + 90, Mathf.Sin(i) * d) * -Vector3.right;
                this.raysDirection.Add(hitVector);
            }
        }

        /// <summary>
        /// 设置激活状态
        /// </summary>
        public void SetActive(bool active)
        {
            this.active = active;
        }

        /// <param name="closestHit">For feedback purposes, use this to gather the point in wich the ray hit</param>
        /// <param name="layerMask">You can filter what layers to check</param>
        /// <returns>Whether any ray hit the wanted target</returns>
        [Obsolete]
        public bool GetClosestHit(out RaycastHit closestHit, int layerMask, Predicate<RaycastHit> hasHitDesiredObj = null)
        {
            // closestHit stays default when nothing qualifies, so its point is zero.
            closestHit = new RaycastHit();

            bool result = false;
            var hitList = new List<RaycastHit>();
            foreach (var dir in this.raysDirection)
            {
                RaycastHit hit;
                if (Physics.Raycast(this.center.position, this.center.rotation * this.mainDirectionRelRotaion * dir, out hit, this.lineLength, layerMask))
                {
                    // When a predicate is given, only the hits it accepts are kept.
                    if (hasHitDesiredObj != null)
                    {
                        var desired = hasHitDesiredObj(hit);
                        if (desired)
                        {
                            hitList.Add(hit);
                            continue;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    hitList.Add(hit);
                }
            }

            if (hitList.Count > 0)
            {
                closestHit = hitList[0];
                var closestIndex = 0;

                // Each kept hit's distance is weighted from 1 at the first kept hit up to nearly
                // 1.1 at the last, so a later ray must be clearly nearer to win. With 10 hits,
                // index 5 (weight 1.05) at 0.20 beats index 0 at 0.22, since 0.21 < 0.22, but it
                // does not beat index 0 at 0.20.
                var distCoff = new Vector2(1f, 1.1f);
                for (int i = 0; i < hitList.Count; i++)
                {
                    var k1 = Mathf.Lerp(distCoff.x, distCoff.y, ((float)closestIndex / hitList.Count));
                    var k2 = Mathf.Lerp(distCoff.x, distCoff.y, ((float)i / hitList.Count));
                    if (hitList[i].distance * k2 < closestHit.distance * k1)
                    {
                        closestHit = hitList[i];
                        closestIndex = i;
                    };
                }
                result = true;
            }

            this.ShowLineCluster();
            this.ShowHitLine(result, closestHit.point);


            return result;
        }

        /// <summary>
        /// Returns one entry per ray whose hit HandAimMgr traces to a grabbable, so the same object
        /// can appear many times. Distance2ObjCenter is the ray's hit distance from the center.
        /// While inactive, it returns an empty list and draws nothing.
        /// </summary>
        public List<AimInfo> GetAllHitInfo(int layerMask)
        {
            List<AimInfo> hitLst = new List<AimInfo>();
            if (!active)
            {
                return hitLst;
            }
            foreach (var dir in this.raysDirection)
            {
                if (Physics.Raycast(this.center.position, this.center.rotation
                    * this.mainDirectionRelRotaion * dir, out RaycastHit hit, this.lineLength, layerMask))
                {
                    var result = HandAimMgr.HasHitGrabbableObjectByHierarchy(hit, out var grabbableObj, out var proxyObj);
                    if (result)
                    {
                        hitLst.Add(
                            new AimInfo()
                            {
                                Obj = grabbableObj,
                                Distance2ObjCenter = hit.distance,
                                GrabPoint = hit.point,
                                isHitProxyObj = proxyObj != null,
                            }
                        );
                    }
                }
            }
            this.ShowLineCluster();
            this.ShowHitLine(hitLst);
           
            return hitLst;
        }

        /// <summary>
        /// Picks the hit to draw through AimInfoCollection: palm priority when the center object's
        /// name contains Palm, finger priority otherwise. With no hit, the hit line is collapsed to
        /// the origin.
        /// </summary>
        void ShowHitLine(List<AimInfo> aimInfo)
        {
            AimInfoCollection aimInfoCollector = new AimInfoCollection(aimInfo, AimType.None);

            AimInfo closestHitObjInfo = null;
            if (this.center.gameObject.name.Contains("Palm"))
            {
                closestHitObjInfo = aimInfoCollector.PalmPriorityClosetObj;
            }
            else
            {
                closestHitObjInfo = aimInfoCollector.FingerPriorityClosetObj;
            }

            var hasHit = closestHitObjInfo != null && closestHitObjInfo.Obj != null;
            if (!hasHit)
            {
                if (this.hitLine)
                {
                    this.hitLine.SetPosition(0, Vector3.zero);
                    this.hitLine.SetPosition(1, Vector3.zero);
                }
                return;
            }
            Vector3 closestHitPoint = closestHitObjInfo.GrabPoint;

            if (this.ShowLineInPlayMode)
            {
                if (hasHit)
                {
                    this.hitLine.SetPosition(0, this.center.position);
                    this.hitLine.SetPosition(1, closestHitPoint);
                }
                else
                {
                    this.hitLine.SetPosition(0, Vector3.zero);
                    this.hitLine.SetPosition(1, Vector3.zero);
                }
            }

            if (hasHit)
            {
                Debug.DrawRay(closestHitPoint, this.center.position - closestHitPoint, Color.white);
            }

        }

        /// <summary>
        /// Draws the hit line from the center to closestHitPoint when hasHit is true and collapses
        /// it otherwise. The debug ray runs from the hit back toward the center.
        /// </summary>
        public void ShowHitLine(bool hasHit, Vector3 closestHitPoint)
        {
            if (this.ShowLineInPlayMode && Application.isPlaying)
            {
                if (hasHit)
                {
                    this.hitLine.SetPosition(0, this.center.position);
                    this.hitLine.SetPosition(1, closestHitPoint);

                }
                else
                {
                    this.hitLine.SetPosition(0, Vector3.zero);
                    this.hitLine.SetPosition(1, Vector3.zero);
                }
            }

            if (hasHit)
            {
                Debug.DrawRay(closestHitPoint, this.center.position - closestHitPoint, Color.white);
            }
        }

        /// <summary>
        /// Creates the line renderers on the first call made in play mode with ShowLineInPlayMode
        /// on. endPos is the ray's direction times lineLength, an offset rather than a point, so
        /// the renderer's far end is startPos plus endPos.
        /// </summary>
        public void ShowLineCluster()
        {
            if (this.ShowLineInPlayMode && Application.isPlaying && this.lines == null)
            {
                this.InitDebugLine();
            }
            for (int i = 0; i < this.raysDirection.Count; i++)
            {
                var dir = this.raysDirection[i];
                var startPos = center.position;
                var endPos = this.center.rotation * this.mainDirectionRelRotaion * dir * this.lineLength;
                if (this.showGizmos && this.ShowLineInEditorMode)
                {
                    Debug.DrawRay(startPos, endPos, Color.white);
                }
                if (this.ShowLineInPlayMode && Application.isPlaying)
                {
                    lines[i].SetPosition(0, startPos);
                    lines[i].SetPosition(1, startPos + endPos);
                }
            }
        }

        /// <summary>
        /// Collapses every ray line and the hit line to the origin instead of destroying them.
        /// </summary>
        public void HideLine()
        {
            for (int i = 0; i < this.raysDirection.Count; i++)
            {
                if (this.ShowLineInPlayMode && this.lines != null)
                {
                    lines[i].SetPosition(0, Vector3.zero);
                    lines[i].SetPosition(1, Vector3.zero);
                }
            }
            if (this.hitLine)
            {
                this.hitLine.SetPosition(0, Vector3.zero);
                this.hitLine.SetPosition(1, Vector3.zero);
            }
        }

        /// <summary>
        /// Loads the line material from Resources and gives it a translucent red color. It then
        /// makes one thin LineRenderer per ray and a thicker hit line, all under a new
        /// debugLineParent.
        /// </summary>
        private void InitDebugLine()
        {
            this.lineMat = Resources.Load("Materials/LineMaterial") as Material;
            this.lineMat.color = new Color(1f, 0, 0, 0.25f);

            lines = new List<LineRenderer>(this.raysDirection.Count);

            debugLineParent = new GameObject("debugLineParent");
            for (int i = 0; i < this.raysDirection.Count; i++)
            {
                var lineObj = new GameObject("Line-" + i);
                lineObj.transform.SetParent(debugLineParent.transform);
                var line = lineObj.AddComponent<LineRenderer>();
                line.material = this.lineMat;
                line.startColor = line.endColor = Color.white;
                line.startWidth = line.endWidth = 0.002f;
                lines.Add(line);
            }

            var go = new GameObject("hitLine");
            go.transform.SetParent(debugLineParent.transform);
            this.hitLine = go.AddComponent<LineRenderer>();
            this.hitLine.material = this.lineMat;
            this.hitLine.material.color = Color.yellow;
            this.hitLine.startColor = this.hitLine.endColor = Color.white;
            this.hitLine.startWidth = this.hitLine.endWidth = 0.004f;
        }

        /// <summary>
        /// SphereRaycaster is not a MonoBehaviour, so Unity never calls this; the owner has to call
        /// it to remove the debug lines.
        /// </summary>
        public void OnDestroy()
        {
            GameObject.DestroyImmediate(this.debugLineParent);
        }

    }


}
