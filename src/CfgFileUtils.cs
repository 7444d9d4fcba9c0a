/*
 * Loads hand-pose configuration from JSON files on disk. LoadPoseCfgFromFile reads a
 * GrabbablePosesConfig and then reads one more JSON file for each preset it lists, which holds
 * that preset's HandSkeletonPose. LoadSubPartMapper reads a SubPartMapper in one step. Both return
 * null when the given path does not exist.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace VRHands
{
    public static class CfgFileUtils
    {
        /// <summary>
        /// load config from path
        /// <para> 和InitConfigAndPose不同的是 这个直接作用于路径 而不需要传进来文件名 </para>
        /// </summary>
        /// <returns></returns>
        public static GrabbablePosesConfig LoadPoseCfgFromFile(string cfgFilePath)
        {
            var fileExist = File.Exists(cfgFilePath);
            if (!fileExist)
            {
                return null; //config doesn't exist
            }
            string fileContents = FileUtils.ReadFromFile(cfgFilePath);
            var posesConfig = JsonUtils.FromJsonString<GrabbablePosesConfig>(fileContents);
            // Pose is left out of the config JSON, so it is filled here from a separate file. For
            // a config at poses/cup.json and a PresetPoseFile of grip, the file read is
            // poses/grip.json.
            posesConfig.PresetPoses.ForEach(p =>
            {
                // The pose file sits beside the config file and takes its extension.
                string jsonPath = Path.Combine(Path.GetDirectoryName(cfgFilePath), p.PresetPoseFile + Path.GetExtension(cfgFilePath));
                var jsonText = FileUtils.ReadFromFile(jsonPath);
                var pose = JsonUtils.FromJsonString<HandSkeletonPose>(jsonText);
                p.Pose = pose;
            });
            return posesConfig;
        }

        public static SubPartMapper LoadSubPartMapper(string mapperPath)
        {
            var fileExist = File.Exists(mapperPath);
            if (!fileExist)
            {
                return null; //config doesn't exist
            }
            string fileContents = FileUtils.ReadFromFile(mapperPath);
            var mapper = JsonUtils.FromJsonString<SubPartMapper>(fileContents);
            return mapper;
        }
    }
}
