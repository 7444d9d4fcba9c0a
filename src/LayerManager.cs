using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace VRHands
{
    public static class LayerManager
    {
        // Hand Layer
        private static string Hand = "Hand";
        
        // GrabbingObj layer ( discarded )
        [Obsolete]
        static string GrabbingObj = "GrabbingObj";

        // Default layer which grabble objs are in. Usually it is Default.
        private static string DefaultObj = "Default";

        /// <summary>
        /// These are resolved once from the names at static initialisation; NameToLayer gives -1 if
        /// a layer does not exist.
        /// </summary>
        public static int HandLayer = LayerMask.NameToLayer(Hand);

        [Obsolete]
        public static int GrabbingObjLayer = LayerMask.NameToLayer(GrabbingObj);

        // grabble objs are in this layer by default
        public static int DefaultObjLayer = LayerMask.NameToLayer(DefaultObj);

        // after be grabbed, grabble obj still in the source layer. notice that default layer haved been as default
        private static int AllGrabbableObjLayerMask = LayerMask.GetMask(DefaultObj); 

        public static int GetMainSupportLayerMask()
        {
            // Always reads the current DefaultObj name, so it follows SetGrabbableObjDefaultLayer.
            return LayerMask.GetMask(DefaultObj);
        }

        public static int GetAllSupportLayerMask()
        {
            return AllGrabbableObjLayerMask;
        }

        /// <summary>
        /// set grabble obj layers which are supported to be handled
        /// </summary>
        /// <param name="mainLayerName">unity default layer name</param>
        /// <param name="layerNames">layer names</param>
        /// <returns></returns>
        public static int SetGrabbableLayerMask(string mainLayerName, params string[] layerNames)
        {
            // The main layer is only stored as the default; it is added to the mask only if it
            // also appears in layerNames.
            DefaultObj = mainLayerName;
            DefaultObjLayer = LayerMask.NameToLayer(DefaultObj);

            // GetMask ignores names with no layer, so unknown names simply add no bits.
            AllGrabbableObjLayerMask = LayerMask.GetMask(layerNames);
            return AllGrabbableObjLayerMask;
        }

        /// <summary>
        /// set grabble obj default layer name
        /// </summary>
        /// <param name="name"></param>
        public static void SetGrabbableObjDefaultLayer(string name)
        {
            DefaultObj = name;
            DefaultObjLayer = LayerMask.NameToLayer(DefaultObj);
        }

        /// <summary>
        /// judge whether the layer is supported grabble obj layer
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static bool IsSupportedLayer(int layer)
        {
            // True when the layer's bit is already set in the mask. For example, a mask of 0b101
            // and layer 2 gives 0b101 | 0b100, which equals the mask, so it is supported.
            return AllGrabbableObjLayerMask == (AllGrabbableObjLayerMask | (1 << layer));
        }

        /// <summary>
        /// set the recursive layer for objects
        /// </summary>
        /// <param name="obj">start object</param>
        /// <param name="newLayer">target layer</param>
        public static void SetLayerRecursive(Transform obj, int newLayer)
        {
            obj.gameObject.layer = newLayer;
            for (int i = 0; i < obj.childCount; i++)
            {
                SetLayerRecursive(obj.GetChild(i), newLayer);
            }
        }

        /// <summary>
        /// set layer recursively
        /// </summary>
        /// <param name="obj">start transform</param>
        /// <param name="fromLayer">structure that layer change from</param>
        /// <param name="toLayer">structure that layer change to</param>
        public static void SetLayerRecursive(Transform obj, int fromLayer, int toLayer)
        {
            // Only nodes currently on fromLayer change; children are still visited whatever their
            // parent's layer.
            if (obj.gameObject.layer == fromLayer)
            {
                obj.gameObject.layer = toLayer;
            }
            for (int i = 0; i < obj.childCount; i++)
            {
                SetLayerRecursive(obj.GetChild(i), fromLayer, toLayer);
            }
        }

        /// <summary>
        /// discarded
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="seconds"></param>
        /// <param name="startLayer"></param>
        /// <param name="resetLayer"></param>
        /// <returns></returns>
        public static IEnumerator TimedResetLayer(Transform obj, float seconds, string startLayer, string resetLayer)
        {
            // Must be run with StartCoroutine; the reset happens after the given seconds of scaled
            // time.
            SetLayerRecursive(obj, LayerMask.NameToLayer(startLayer));
            yield return new WaitForSeconds(seconds);
            SetLayerRecursive(obj, LayerMask.NameToLayer(resetLayer));
        }
    }
}
