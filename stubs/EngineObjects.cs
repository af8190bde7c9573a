// Stand-in for the engine's object model: objects that compare equal to null once destroyed,
// game objects with components, behaviours with their messages and coroutines, and the transform
// hierarchy (local and world pose through TRS matrices).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject owns its components, with its Transform always first. Each component's Sync
    /// runs Awake, OnEnable and OnDisable and stops coroutines, and SyncTree repeats this down the
    /// hierarchy whenever activity, enabled state or parent changes.
    /// </summary>
    public class Object
    {
        string objectName = "";
        internal bool destroyed, dying;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);
        /// <summary>
        /// Two distinct destroyed objects compare equal here, unlike Unity, which then compares
        /// their instance IDs and calls them unequal; a destroyed object equals null in both.
        /// </summary>
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroyed at the end of the frame; a game object takes its children and components with it.</summary>
        public static void Destroy(Object obj)
        {
            // Destroying a Transform silently does nothing here, while Unity also refuses but logs
            // an error.
            if (!Alive(obj) || obj is Transform) return;
            obj.dying = true;
            EngineLoop.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object carries its whole root hierarchy along here, while Unity only acts on
            // root objects and logs a warning otherwise.
            if (go != null) go.transform.root.SetScene(EngineLoop.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Only components of active objects are returned, so FindObjectsOfType&lt;GameObject&gt;
        /// is always empty here, unlike Unity.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.objects.ToArray()
            .Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool deferred;
        bool active = true;

        /// <summary>
        /// Any string is accepted here, unlike Unity, where setting a tag that is not defined
        /// throws.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene { get; internal set; }
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Transform t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            t.Attach(this);
            EngineLoop.Created(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            SyncTree();
        }

        /// <summary>Brings Awake, OnEnable, OnDisable and coroutines in line with the objects' activity.</summary>
        internal void SyncTree()
        {
            foreach (Component c in components.ToArray()) c.Sync();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.SyncTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            EngineLoop.FillSerializedFields(c);
            c.Attach(this);
            if (!deferred) c.Sync();
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }
    }

    public class Component : Object
    {
        internal bool awoken, live, started;

        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        internal void Attach(GameObject go)
        {
            gameObject = go;
            go.components.Add(this);
        }

        /// <summary>Awake on first activity, then OnEnable/OnDisable as the live state changes.</summary>
        internal void Sync()
        {
            if (destroyed || gameObject.deferred) return;
            if (gameObject.activeInHierarchy && !awoken)
            {
                awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            bool act = gameObject.activeInHierarchy;
            bool want = act && (!(this is Behaviour b) || b.enabled) && !dying && !gameObject.dying;
            if (want && !live)
            {
                live = true;
                EngineLoop.Send(this, "OnEnable");
            }
            else if (!want && live)
            {
                live = false;
                EngineLoop.Send(this, "OnDisable");
            }
            if (!act) EngineLoop.StopCoroutines(this);
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>
        /// Inactive game objects are searched too, unlike Unity, whose default GetComponentInParent
        /// skips them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Sync();
            }
        }

        public bool isActiveAndEnabled => live;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield now, then each frame in the coroutine phase.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPos, scale = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = Quaternion.Normalize(value); } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }

        public Matrix4x4 localToWorldMatrix =>
            parent == null ? Matrix4x4.TRS(localPos, localRot, scale) : parent.localToWorldMatrix * Matrix4x4.TRS(localPos, localRot, scale);
        public Matrix4x4 worldToLocalMatrix =>
            parent == null ? Matrix4x4.InverseTRS(localPos, localRot, scale) : Matrix4x4.InverseTRS(localPos, localRot, scale) * parent.worldToLocalMatrix;

        public Vector3 position
        {
            get { return parent == null ? localPos : parent.localToWorldMatrix.MultiplyPoint3x4(localPos); }
            set { localPos = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRot : parent.rotation * localRot; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale => parent == null ? scale : Vector3.Scale(parent.lossyScale, scale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Transform root => parent == null ? this : parent.root;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            for (Transform t = p; t != null; t = t.parent)
            {
                if (t == this) return;
            }
            Vector3 pos = position, lossy = lossyScale;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
                SetScene(p.gameObject.scene);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = p == null ? lossy : new Vector3(lossy.x / p.lossyScale.x, lossy.y / p.lossyScale.y, lossy.z / p.lossyScale.z);
            }
            gameObject.SyncTree();
        }

        internal void SetScene(Scene s)
        {
            gameObject.scene = s;
            foreach (Transform child in children) child.SetScene(s);
        }

        /// <summary>
        /// Only a direct child with exactly this name matches, unlike Unity, where the name may be
        /// a slash-separated path into deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetAsLastSibling()
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);

        /// <summary>Turns about an axis given in local space.</summary>
        public void Rotate(Vector3 axis, float angle) => localRotation = localRot * Quaternion.AngleAxis(angle, axis);

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Anchors play no part here, unlike Unity's RectTransform, whose rect also depends on its
        /// anchors and the parent's rect.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}

namespace UnityEngine.Serialization
{
    internal static class SerializationNamespace { }
}

namespace Tobii.XR
{
    internal static class XrNamespace { }
}
