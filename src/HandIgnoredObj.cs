using System.Collections.Generic;
using UnityEngine;

namespace VRHands
{
    public class HandIgnoredObj : MonoBehaviour
    {
        /// <summary>
        /// choose whether to record all child colliders
        /// </summary>
        public bool MakeChildIgnored = true;

        /// <summary>
        /// if MakeChildIgnored is true, then records child colliders
        /// </summary>
        public List<HandIgnoredObjChild> children = new List<HandIgnoredObjChild>();

        private void Awake() 
        {
            // Children are collected once in Awake; colliders added later are not marked.
            if (MakeChildIgnored)
            {
                MakeChildrenIgnored();
            }
        }

        private void OnDestroy() 
        {
            // destroy all the recorded child components
            if(children != null && children.Count > 0)
            {
                children.ForEach(c => {
                    // DestroyImmediate removes the markers in the same frame, so nothing can still
                    // resolve this object through a child after it is gone.
                    DestroyImmediate(c);
                });
            }
        }

        /// <summary>
        /// find all child object which has collider
        /// </summary>
        private void MakeChildrenIgnored()
        {
            for(int index=0; index<this.transform.childCount; ++index)
            {
                AddChildIgnoredRecursive(this.transform.GetChild(index));
            }
        }

        /// <summary>
        /// add HandIgnoredObjChild to child that has collider
        /// </summary>
        /// <param name="obj"></param>
        private void AddChildIgnoredRecursive(Transform obj) 
        {
            var col = obj.GetComponent<Collider>();
            // Trigger colliders are skipped; only solid colliders are marked.
            if (col && !col.isTrigger)
            {
                var childIgnored = obj.GetComponent<HandIgnoredObjChild>();
                // A child that already has a marker keeps it, and its existing Parent is not
                // overwritten or recorded here.
                if (!childIgnored) {
                    var c = obj.gameObject.AddComponent<HandIgnoredObjChild>();
                    c.Parent = this;
                    children.Add(c);
                }
            }

            // Recursion goes past unmarked nodes, so colliders at any depth are reached.
            for(int index=0; index<obj.childCount; ++index)
            {
                AddChildIgnoredRecursive(obj.GetChild(index));
            }
        }
    }

    public class HandIgnoredObjChild: MonoBehaviour
    {
        /// <summary>
        /// records parent HandIgnoredObj
        /// </summary>
        public HandIgnoredObj Parent;
    }
}
