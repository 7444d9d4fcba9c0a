// Stand-in for the Unity engine (not on these machines): logging, application facts, attributes,
// events, and rendering types that hold values only; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Ignores the context, which Unity uses to highlight that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);

        /// <summary>
        /// Draws nothing in this stub; Unity shows the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }
    }

    public enum RuntimePlatform
    {
        WindowsEditor,
        LinuxPlayer
    }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string streamingAssetsPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets", "StreamingAssets");
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public int subMeshCount => 1;

        public Bounds bounds
        {
            get
            {
                var b = new Bounds(vertices.FirstOrDefault(), Vector3.zero);
                foreach (var v in vertices)
                {
                    b.Encapsulate(v);
                }
                return b;
            }
        }

        /// <summary>
        /// Joins the meshes' vertices, each moved by its instance's transform, and their triangles.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var newVertices = new List<Vector3>();
            var newTriangles = new List<int>();
            foreach (var ci in combine)
            {
                newTriangles.AddRange(ci.mesh.triangles.Select(i => i + newVertices.Count));
                newVertices.AddRange(ci.mesh.vertices.Select(ci.transform.MultiplyPoint3x4));
            }
            vertices = newVertices.ToArray();
            triangles = newTriangles.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader with the given name, where Unity gives null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Material[] materials => material == null ? new Material[0] : new[] { material };
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        /// <summary>
        /// Holds a fixed two points with no positionCount to change, unlike Unity's LineRenderer.
        /// </summary>
        private readonly Vector3[] positions = new Vector3[2];
        public Color startColor;
        public Color endColor;
        public float startWidth;
        public float endWidth;

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Camera : Behaviour
    {
    }

    public static class Resources
    {
        /// <summary>
        /// No art ships with the stand-in: every asset loads as a blank material.
        /// </summary>
        public static Object Load(string path) => new Material(null) { name = path };
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
        public int order;
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public class SpaceAttribute : Attribute
    {
    }

    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    public class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(l => l());
    }
}
