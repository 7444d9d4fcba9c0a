using System.Collections.Generic;
using System.Linq;

namespace VRHands
{
    public class HandPoseManager
    {
        private static HandPoseManager _instance;
        /// <summary>
        /// Lazily created on first access and never reset; the check is not thread-safe, so first
        /// access should happen on one thread.
        /// </summary>
        public static HandPoseManager Instance { get{
            if(_instance == null) {
                _instance = new HandPoseManager();
            }
            return _instance;
        }}

        /// <summary>
        /// all of the name of objs which want to be invisiable
        /// </summary>
        private static List<string> invisiableObjList = new List<string>();
        
        /// <summary>
        /// init invisiableObjList
        /// </summary>
        /// <param name="invisiableObjs"></param>
        public void Init(params string[] invisiableObjs){
            // Names are appended as given, so repeats passed to Init are stored twice; only Add
            // checks for duplicates. The list is static, so all callers share it.
            invisiableObjList.AddRange(invisiableObjs.ToList());
        }

        /// <summary>
        /// add a obj to invisiableObjList
        /// </summary>
        /// <param name="invisiableObj"></param>
        public void Add(string invisiableObj){
            if(!invisiableObjList.Contains(invisiableObj)){
                invisiableObjList.Add(invisiableObj);
            }
        }
        
        /// <summary>
        /// get hand pose type( preset, invisiable or free style ) of the grabbable obj
        /// </summary>
        /// <param name="grabbable"></param>
        /// <returns></returns>
        public HandPoseType GetSupportPoseType(Grabbable grabbable){
            // free style by default
            HandPoseType handPoseType = HandPoseType.FreeStyle;
            // name of the grabbable obj
            var name = grabbable.gameObject.name;

            // judge which of preset, invisiable and free style and return 
            // invisiable hand pose
            if(invisiableObjList.Contains(name)){
                // Matching is by exact GameObject name, so every object with that name is treated
                // as invisible, and the invisible rule wins over any GrabbablePose present.
                handPoseType = HandPoseType.Invisiable;
            }
            // preset hand pose
            else if (grabbable.GetComponents<GrabbablePose>().Length > 0){
                // Any GrabbablePose component on the object itself selects Preset; components on
                // children are not counted.
                handPoseType = HandPoseType.Preset;
            };

            return handPoseType;
        }
    }
}
