/*
 * Tests saving hand skeleton poses and pose configs to files and reading them back. CurledPose
 * curls the scene's hand and stores it into a new HandSkeletonPose. SameBones compares every
 * finger bone of two hands pair by pair, so a restore onto a second hand from OtherHand can be
 * checked bone for bone. Further cases cover reference-relative offsets, GrabbablePoseIgnore
 * bones, the config writer and reader, LoadCfg and missing files giving null.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using VRHands.Example;
using Xunit;

namespace VRHands.Tests
{
    public class PoseDataTests : SceneTest
    {
        static string TempFile()
        {
            // A fresh GUID per call keeps tests from sharing or overwriting a file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        }

        static void SameBones(Hand expected, Hand actual)
        {
            // GetComponentsInChildren includes each finger's own transform and lists bones parent
            // first, so equal indexes pair the same bone when both hands share one skeleton.
            var a = expected.fingers.SelectMany(f => f.GetComponentsInChildren<Transform>()).ToArray();
            var b = actual.fingers.SelectMany(f => f.GetComponentsInChildren<Transform>()).ToArray();
            for (int i = 0; i < a.Length; i++)
            {
                Near(a[i].localPosition, b[i].localPosition);
                // The bone's name is the failure message, naming the first bone that differs.
                Assert.True(a[i].localRotation == b[i].localRotation, b[i].name);
            }
        }

        HandSkeletonPose CurledPose(float angle)
        {
            DemoScene.Curl(hand, angle);
            var pose = ScriptableObject.CreateInstance<HandSkeletonPose>();
            HandSkeletonPoseUtils.StoreHandPoseToDataFile(hand, pose);
            return pose;
        }

        Hand OtherHand()
        {
            return DemoScene.BuildHand(false, DemoScene.BuildController("Other", new Vector3(1, 1, 1)));
        }

        [Fact]
        public void StoredPoseWrittenToJsonFileRestoresOntoAnotherHand()
        {
            var path = TempFile();
            try
            {
                FileUtils.WriteToFile(JsonUtils.ToJsonString(CurledPose(40)), path);
                var json = FileUtils.ReadFromFile(path);
                var pose = JsonUtils.FromJsonString<HandSkeletonPose>(json);
                var other = OtherHand();

                HandSkeletonPoseUtils.RestoreHandPoseByData(other, pose);
                SameBones(hand, other);
                // The restore changes the bones but leaves the other hand where it was.
                Assert.True(other.transform.position == new Vector3(1, 1, 1));
                // Half of a valid JSON string reads as null rather than throwing.
                Assert.Null(JsonUtils.FromJsonString<HandSkeletonPose>(json.Substring(0, json.Length / 2)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void HandOffsetIsStoredAndRestoredRelativeToTheReferenceObject()
        {
            var reference = new GameObject("Reference").transform;
            reference.position = new Vector3(1, 0, 2);
            reference.rotation = Quaternion.Euler(0, 90, 0);
            hand.transform.rotation = Quaternion.Euler(0, 0, 30);
            var pose = ScriptableObject.CreateInstance<HandSkeletonPose>();
            // Given the reference, the hand's position and rotation are stored relative to it;
            // restoring with the same reference puts the other hand at the very same world pose.
            HandSkeletonPoseUtils.StoreHandPoseToDataFile(hand, pose, false, true, reference);
            var other = OtherHand();

            HandSkeletonPoseUtils.RestoreHandPoseByData(other, pose, true, reference);
            Near(hand.transform.position, other.transform.position);
            Assert.True(hand.transform.rotation == other.transform.rotation);
        }

        [Fact]
        public void AnIgnoredBoneIsNeitherStoredNorRestoredButItsChildrenAre()
        {
            var other = OtherHand();
            var ignored = hand.fingers[1].transform.GetChild(0);
            var otherIgnored = other.fingers[1].transform.GetChild(0);
            ignored.gameObject.AddComponent<GrabbablePoseIgnore>();
            otherIgnored.gameObject.AddComponent<GrabbablePoseIgnore>();
            // Given a position of its own, so the check below shows the restore left this bone
            // alone.
            otherIgnored.localPosition = new Vector3(0, 0, 0.5f);
            // a finger's root with the marker is skipped too
            var root = hand.fingers[2].transform;
            root.gameObject.AddComponent<GrabbablePoseIgnore>();
            other.fingers[2].gameObject.AddComponent<GrabbablePoseIgnore>();
            var pose = CurledPose(40);

            HandSkeletonPoseUtils.RestoreHandPoseByData(other, pose);
            // Checks the number of stored positions with both marked bones left out.
            Assert.Equal(18, pose.RightHandPoseData.posePositions.Count);
            Near(new Vector3(0, 0, 0.5f), otherIgnored.localPosition);
            Assert.True(otherIgnored.localRotation == Quaternion.identity);
            // apart from the ignored bones, every bone matches: its children and the fingers after it too
            ignored.localPosition = otherIgnored.localPosition;
            ignored.localRotation = otherIgnored.localRotation;
            root.localRotation = Quaternion.identity;
            SameBones(hand, other);
        }

        [Fact]
        public void NewtonJsonWriterAndReaderRoundTripAConfigFile()
        {
            var path = TempFile();
            try
            {
                var config = ScriptableObject.CreateInstance<GrabbablePosesConfig>();
                config.GrabbableName = "Mug";
                config.PresetPoses.Add(new GrabbablePresetPoseConfig { Name = "Pinch", PresetPoseFile = "pinch" });
                new NewtonJsonWriter(path).Write(config);

                var read = new NewtonJsonReader(path).ReadObject<GrabbablePosesConfig>();
                // The config's GUID survives the round trip along with its name.
                Assert.Equal(("Mug", config.GUID), (read.GrabbableName, read.GUID));
                var entry = Assert.Single(read.PresetPoses);
                Assert.Equal(("Pinch", "pinch"), (entry.Name, entry.PresetPoseFile));
            }
            finally
            {
                File.Delete(path);
            }
            // Once the file is gone the reader gives null.
            Assert.Null(new NewtonJsonReader(path).ReadObject<GrabbablePosesConfig>());
        }

        static string CfgFolder(string objectName)
        {
            // LoadCfg looks up an object's configs in a folder named after it under streaming
            // assets.
            return Path.Combine(Application.streamingAssetsPath, "VRHands", "ElementPoseConfig", objectName);
        }

        [Fact]
        public void LoadCfgAddsAGrabbablePosePerPresetEntryWithItsPoseFile()
        {
            // the folder's name holds the config file's name, which stays as it is
            var mug = DemoScene.BuildBox("PosesConfig" + Guid.NewGuid().ToString("N"), Vector3.right, 0.1f);
            var folder = Directory.CreateDirectory(CfgFolder(mug.name)).FullName;
            try
            {
                var config = ScriptableObject.CreateInstance<GrabbablePosesConfig>();
                config.PresetPoses.Add(new GrabbablePresetPoseConfig { PresetPoseFile = "pinch" });
                // The first entry keeps the defaults; the second asks for two hands and no
                // rotation following.
                config.PresetPoses.Add(new GrabbablePresetPoseConfig { PresetPoseFile = "fist", DisableFollowVRRotation = true, SupportMode = PoseSupportMode.DoubleHand });
                void Write(string file, object data) => FileUtils.WriteToFile(JsonUtils.ToJsonString(data), Path.Combine(folder, file));
                Write("PosesConfig.json", config);
                Write("pinch.json", CurledPose(20));
                Write("fist.json", CurledPose(50));

                // Reads PosesConfig.json from the folder and adds one GrabbablePose per entry in
                // list order, each loading the file named in PresetPoseFile plus .json.
                mug.LoadCfg();
                var poses = mug.GetComponents<GrabbablePose>();
                Assert.Equal(2, poses.Length);
                // The first stored rotation shows which file each pose got: 20 degrees from pinch,
                // 50 from fist.
                Assert.True(Quaternion.Euler(20, 0, 0) == poses[0].HandSkeletonPose.RightHandPoseData.poseRotations[0]);
                Assert.True(Quaternion.Euler(50, 0, 0) == poses[1].HandSkeletonPose.RightHandPoseData.poseRotations[0]);
                // each entry's settings go with its pose
                Assert.Equal((PoseSupportMode.SingleHand, true), (poses[0].SupportMode, poses[0].IsFollowVRRotationEnabled));
                // DisableFollowVRRotation set to true shows up as IsFollowVRRotationEnabled false;
                // the defaults are SingleHand with following on.
                Assert.Equal((PoseSupportMode.DoubleHand, false), (poses[1].SupportMode, poses[1].IsFollowVRRotationEnabled));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MissingPoseConfigGivesNullAndLoadCfgAddsNothing()
        {
            box.name = "Absent" + Guid.NewGuid().ToString("N");
            // The random name makes sure no such folder exists.
            Assert.Null(CfgFileUtils.LoadPoseCfgFromFile(Path.Combine(CfgFolder(box.name), "PosesConfig.json")));
            box.LoadCfg();
            Assert.Empty(box.GetComponents<GrabbablePose>());
        }

        [Fact]
        public void SubPartMapperIsReadFromItsFileAndMissingGivesNull()
        {
            var path = TempFile();
            try
            {
                // Hand-written JSON with one entry, to read the mapper's fields.
                File.WriteAllText(path, "{\"SubPartInfoList\":[{\"RelativePath\":\"Parts/Lid\",\"FolderName\":\"Lid\"}]}");
                var entry = Assert.Single(CfgFileUtils.LoadSubPartMapper(path).SubPartInfoList);
                Assert.Equal(("Parts/Lid", "Lid"), (entry.RelativePath, entry.FolderName));
            }
            finally
            {
                File.Delete(path);
            }
            // The same path after deletion gives null.
            Assert.Null(CfgFileUtils.LoadSubPartMapper(path));
        }
    }
}
