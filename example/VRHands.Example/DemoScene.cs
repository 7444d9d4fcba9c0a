using UnityEngine;

namespace VRHands.Example
{
    /// <summary>
    /// The engine's part of a scene, built in code on the engine stand-in: layers, the hand
    /// container with its adaptive pose template, hand rigs, a camera and grabbable boxes.
    /// </summary>
    public static class DemoScene
    {
        static readonly string[] FingerNames = { "thumb", "index", "middle", "ring", "pinky" };

        /// <summary>
        /// Empties the scene and names the "Hand" layer before LayerManager reads it.
        /// </summary>
        public static void Reset()
        {
            Engine.ResetScene();
            LayerMask.SetUserLayerName(8, "Hand");
        }

        public static HandContainerManager BuildContainer()
        {
            var container = new GameObject("HandContainer").AddComponent<HandContainerManager>();
            container.AdaptivePoseTemplate = ScriptableObject.CreateInstance<AdaptivePoseTemplate>();
            container.AdaptivePoseTemplate.StartPose = ScriptableObject.CreateInstance<HandSkeletonPose>();
            container.AdaptivePoseTemplate.EndPose = ScriptableObject.CreateInstance<HandSkeletonPose>();
            return container;
        }

        /// <summary>
        /// A palm-down hand on the "Hand" layer, following controller: a "Palm" box facing down and
        /// five fingers of three bones and a tip pointing forward. Its open and curled poses go into
        /// the container's template for its side.
        /// </summary>
        public static Hand BuildHand(bool left, Transform controller)
        {
            var side = left ? -1 : 1;
            var root = new GameObject(left ? "LeftHand" : "RightHand");
            root.SetActive(false);
            root.transform.position = controller.position;
            root.transform.rotation = controller.rotation;
            root.AddComponent<Rigidbody>().isKinematic = true;
            root.AddComponent<MeshRenderer>();
            var hand = root.AddComponent<Hand>();
            hand.left = left;
            hand.follow = controller;
            var palm = Child(root.transform, "Palm", new Vector3(0, 0, 0.05f));
            palm.localRotation = Quaternion.Euler(90, 0, 0);
            hand.palmTransform = palm;
            hand.palmBoxCollider = palm.gameObject.AddComponent<BoxCollider>();
            hand.palmBoxCollider.size = new Vector3(0.08f, 0.1f, 0.02f);
            hand.fingers = new Finger[FingerNames.Length];
            for (int i = 0; i < FingerNames.Length; i++)
            {
                var bone = Child(root.transform, FingerNames[i] + "_01", new Vector3(side * (0.05f - 0.02f * i), 0, i == 0 ? 0.04f : 0.1f));
                hand.fingers[i] = bone.gameObject.AddComponent<Finger>();
                bone = Child(bone, FingerNames[i] + "_02", new Vector3(0, 0, 0.03f));
                bone = Child(bone, FingerNames[i] + "_03", new Vector3(0, 0, 0.025f));
                Child(bone, FingerNames[i] + "_tip", new Vector3(0, 0, 0.02f));
            }
            hand.indexFingerInit = hand.fingers[1].transform;
            hand.middleFingerInit = hand.fingers[2].transform;
            root.AddComponent<DemoHandIgnoredObjChecker>();

            var template = HandContainerManager.Instance.AdaptivePoseTemplate;
            HandSkeletonPoseUtils.StoreHandPoseToDataFile(hand, template.StartPose, left);
            Curl(hand, 60);
            HandSkeletonPoseUtils.StoreHandPoseToDataFile(hand, template.EndPose, left);
            Curl(hand, 0);

            LayerManager.SetLayerRecursive(root.transform, LayerManager.HandLayer);
            root.SetActive(true);
            return hand;
        }

        /// <summary>
        /// Turns every bone below each finger's first one by angle degrees toward the palm's side.
        /// </summary>
        public static void Curl(Hand hand, float angle)
        {
            foreach (var finger in hand.fingers)
            {
                for (var bone = finger.transform; bone.childCount > 0; bone = bone.GetChild(0))
                {
                    bone.localRotation = Quaternion.Euler(angle, 0, 0);
                }
            }
        }

        public static Transform BuildController(string name, Vector3 position)
        {
            var controller = new GameObject(name).transform;
            controller.position = position;
            return controller;
        }

        public static HandStabilizer BuildCamera()
        {
            var camera = new GameObject("Camera");
            camera.AddComponent<Camera>();
            return camera.AddComponent<HandStabilizer>();
        }

        /// <summary>
        /// A box with a cube mesh, a renderer, a box collider, a rigidbody of mass 2 and a
        /// Grabbable, on the "Default" layer.
        /// </summary>
        public static Grabbable BuildBox(string name, Vector3 position, float size)
        {
            var box = new GameObject(name);
            box.transform.position = position;
            box.transform.localScale = Vector3.one * size;
            box.AddComponent<MeshFilter>().sharedMesh = CubeMesh();
            box.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            box.AddComponent<BoxCollider>();
            var body = box.AddComponent<Rigidbody>();
            body.mass = 2;
            body.useGravity = false;
            return box.AddComponent<Grabbable>();
        }

        static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        static Mesh CubeMesh()
        {
            var mesh = new Mesh();
            var vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                vertices[i] = new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f);
            }
            mesh.vertices = vertices;
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return mesh;
        }
    }
}
