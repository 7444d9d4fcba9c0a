/*
 * An asset listing sub-part entries, each a relative path plus a folder name.
 * CfgFileUtils.LoadSubPartMapper can also read it from JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace VRHands
{

    [Serializable]
    public class SubPartInfo
    {
        /// <summary>
        /// 相对SubParts 父文件夹的路径RelativePath
        /// </summary>
        public string RelativePath;
        /// <summary>
        /// FolderName
        /// </summary>
        public string FolderName;
    }

    [CreateAssetMenu(fileName = "SubPartMapper", menuName = "VR Hand Pose/Create SubPart Mapper", order = 1)]
    public class SubPartMapper : ScriptableObject
    {
        public List<SubPartInfo> SubPartInfoList;
    }

}
