// Stand-in for the Unity engine (not on these machines): objects, components, transforms, messages and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0
    }

    public class Object
    {
        internal bool destroyed;
        private string objName;

        public virtual string name { get => objName; set => objName = value; }
        /// <summary>
        /// Layer is not checked here, so any int is kept, unlike Unity, which rejects a layer
        /// outside 0 to 31.
        /// </summary>
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// A destroyed object compares equal to null and is false as a bool, as in the engine.
        /// </summary>
        private static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, position, rotation);
        }

        /// <summary>
        /// Destroys at the end of the frame (or, from outside a frame, before the next one).
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj && !Engine.pendingDestroys.Contains(obj))
            {
                // Pending objects are destroyed at the next ProcessDestroys, which comes after the
                // render messages, unlike Unity, which destroys after the Update loop and before
                // rendering.
                Engine.pendingDestroys.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    DestroyImmediate(child.gameObject);
                }
                foreach (var c in go.components.ToList())
                {
                    DestroyComponent(c);
                }
                go.transform.SetParent(null, false);
                Engine.gameObjects.Remove(go);
            }
            else if (obj is Component comp)
            {
                if (comp is Transform)
                {
                    // Trying to destroy a Transform throws here and stops the caller, unlike
                    // Unity, which logs an error and leaves the Transform in place.
                    throw new InvalidOperationException("A Transform can not be destroyed");
                }
                DestroyComponent(comp);
            }
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.awoken)
            {
                // Only OnDestroy is sent here, unlike Unity, which sends OnDisable first to an
                // enabled behaviour.
                Engine.Send(c, "OnDestroy");
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }

        /// <summary>
        /// The stand-in holds one scene, so this does nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components on active GameObjects are found here, so asking for GameObjects or
            // ScriptableObjects always gives an empty array, unlike Unity, which returns any
            // loaded object of the type.
            return Engine.gameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public Transform transform { get; }
        public int layer { get; set; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            Engine.gameObjects.Add(this);
        }

        /// <summary>
        /// Components added while inactive wake up on activation.
        /// </summary>
        public void SetActive(bool value)
        {
            // Only Awake is sent here, on activation, unlike Unity, which also sends OnEnable on
            // activation and OnDisable on deactivation.
            active = value;
            if (activeInHierarchy)
            {
                Engine.AwakeTree(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            var c = Engine.WithSerializedFields((T)Activator.CreateInstance(typeof(T), true));
            c.Attach(this);
            if (activeInHierarchy)
            {
                Engine.Awake(c);
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// <summary>
        /// Inactive parents are searched here too, unlike Unity, whose default skips components on
        /// inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() => transform.parent == null ? GetComponent<T>() : GetComponent<T>() ?? transform.parent.GetComponentInParent<T>();
        /// <summary>
        /// Inactive children are included here, unlike Unity, whose default leaves them out.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => transform.Walk().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        private GameObject owner;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        internal void Attach(GameObject go)
        {
            owner = go;
            go.components.Add(this);
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Enabled is a plain field here, so toggling it sends no OnEnable or OnDisable, unlike
        /// Unity, which does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance here, unlike Unity, which calls both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => Engine.WithSerializedFields(new T());
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTsfm;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTsfm; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentTsfm == null ? local : parentTsfm.localToWorldMatrix * local;
            }
        }

        public Vector3 position
        {
            get => parentTsfm == null ? localPosition : parentTsfm.TransformPoint(localPosition);
            set => localPosition = parentTsfm == null ? value : parentTsfm.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTsfm == null ? localRotation : parentTsfm.rotation * localRotation;
            set => localRotation = parentTsfm == null ? value : Quaternion.Inverse(parentTsfm.rotation) * value;
        }

        public Vector3 lossyScale => parentTsfm == null ? localScale : Vector3.Scale(parentTsfm.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint3x4(point);
        public Vector3 InverseTransformPoint(Vector3 point) => localToWorldMatrix.inverse.MultiplyPoint3x4(point);

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            parentTsfm?.children.Remove(this);
            parentTsfm = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
        }

        internal IEnumerable<Transform> Walk() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Walk()));
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// DeltaTime is fixed at 0.02 and read-only here, unlike Unity, where it is the measured
        /// time since the last frame.
        /// </summary>
        public static float deltaTime { get; } = 0.02f;
        public static float fixedDeltaTime { get; } = 0.02f;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    /// <summary>
    /// The host's part of the engine: runs frames and empties the one scene.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Runs one frame: Start, FixedUpdate and joints, Update, coroutines, render messages,
        /// then the frame's Destroys; time advances by one step.
        /// </summary>
        public static void RunFrame()
        {
            ProcessDestroys();
            foreach (var b in LiveBehaviours().Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            // FixedUpdate runs exactly once per frame here, while Unity may run it zero or several
            // times, and LateUpdate is never sent here, unlike Unity.
            LiveBehaviours().ForEach(b => Send(b, "FixedUpdate"));
            Object.FindObjectsOfType<FixedJoint>().ToList().ForEach(j => j.Follow());
            LiveBehaviours().ForEach(b => Send(b, "Update"));
            foreach (var co in coroutines.ToList())
            {
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(co);
                }
                else if (Time.time >= co.resumeAt)
                {
                    Step(co);
                }
            }
            foreach (var cam in Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
            {
                cam.GetComponents<MonoBehaviour>().ToList().ForEach(b => Send(b, "OnPreRender"));
                cam.GetComponents<MonoBehaviour>().ToList().ForEach(b => Send(b, "OnPostRender"));
            }
            ProcessDestroys();
            Time.time += Time.deltaTime;
        }

        /// <summary>
        /// Empties the scene and restarts time, so the next frames run on an empty scene.
        /// </summary>
        public static void ResetScene()
        {
            foreach (var go in gameObjects.ToList())
            {
                go.components.ForEach(c => c.destroyed = true);
                go.destroyed = true;
            }
            gameObjects.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            Time.time = 0;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            return Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToList();
        }

        private static void ProcessDestroys()
        {
            var pending = pendingDestroys.ToList();
            pendingDestroys.Clear();
            pending.ForEach(Object.DestroyImmediate);
        }

        internal static void Send(Component c, string message)
        {
            var type = c.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null || !c)
            {
                return;
            }
            try
            {
                method.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                // The exception is rethrown here and the rest of the frame is skipped, unlike
                // Unity, which logs it and goes on with the other scripts.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Awake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
        }

        internal static void AwakeTree(GameObject go)
        {
            foreach (var t in go.transform.Walk().Where(t => t.gameObject.activeInHierarchy))
            {
                t.gameObject.components.ToList().ForEach(Awake);
            }
        }

        /// <summary>
        /// As the engine's serializer does, a new component or asset gets an empty instance in each
        /// of its null public fields of a serializable class.
        /// </summary>
        internal static T WithSerializedFields<T>(T obj) where T : Object
        {
            // Only public fields are filled here, unlike Unity's serializer, which also fills
            // private fields marked SerializeField.
            foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                var type = f.FieldType;
                if (f.GetValue(obj) == null && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    f.SetValue(obj, Activator.CreateInstance(type));
                }
            }
            return obj;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            if (!co.routine.MoveNext())
            {
                coroutines.Remove(co);
                return;
            }
            var wait = co.routine.Current as WaitForSeconds;
            // A plain yield resumes on the next frame.
            co.resumeAt = wait == null ? Time.time + Time.deltaTime / 2 : Time.time + wait.seconds;
        }

        /// <summary>
        /// Copies the whole GameObject tree of original with its components; every field of the
        /// copies that referred to an object inside the tree refers to its copy.
        /// </summary>
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var root = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(root, null, map);
            copy.transform.position = position ?? root.transform.position;
            copy.transform.rotation = rotation ?? root.transform.rotation;
            copy.transform.localScale = root.transform.lossyScale;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (var t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    // Every instance field is copied here, private and non-serialized ones too,
                    // arrays and lists are rebuilt, and other class instances are shared by
                    // original and copy, unlike Unity's Instantiate, which copies only serialized
                    // fields and gives the copy its own serializable class instances.
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
                    }
                }
            }
            if (copy.activeInHierarchy)
            {
                AwakeTree(copy);
            }
            return map[original];
        }

        private static GameObject CopyTree(GameObject go, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? go.name + "(Clone)" : go.name) { layer = go.layer };
            copy.active = go.activeSelf;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = go.transform.localPosition;
            copy.transform.localRotation = go.transform.localRotation;
            copy.transform.localScale = go.transform.localScale;
            map[go] = copy;
            map[go.transform] = copy.transform;
            foreach (var c in go.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                map[c] = cc;
            }
            foreach (var child in go.transform.children)
            {
                CopyTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++)
                    {
                        newArray.SetValue(Remap(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list when list.GetType().IsGenericType && list.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Remap(item, map));
                    }
                    return newList;
                default:
                    return value;
            }
        }
    }
}
