// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour
// and Transform, with the life cycle the game's scripts rely on (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy; Destroy at the end of the frame; destroyed objects compare == null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        private string mName = "";
        internal bool destroyed;

        public virtual string name { get { return mName; } set { mName = value; } }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        // A copy of an asset for Instantiate; assets that hold arrays or tables override it.
        protected internal virtual Object CloneObject() { return (Object)MemberwiseClone(); }

        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Cloner.Instantiate(original, null);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent); }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            // Only GameObjects and components wait for the end of the frame here, and any other
            // object is marked destroyed at once; Unity delays every Destroy until after the
            // current Update loop.
            if (obj is GameObject || obj is Component) Engine.QueueDestroy(obj);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.Objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal bool isAsset;
        internal bool mActive = true;
        private readonly Transform mTransform;

        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            isAsset = Engine.BuildingAsset;
            mTransform = new Transform();
            mTransform.gameObject = this;
            components.Add(mTransform);
            if (!isAsset) Engine.Objects.Add(this);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return mActive; } }
        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed) return false;
                for (Transform t = mTransform; t != null; t = t.parent)
                    if (!t.gameObject.mActive) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (mActive == value) return;
            bool wasActive = activeInHierarchy;
            if (wasActive && !value) Engine.NotifyActivation(this, false);
            mActive = value;
            if (!wasActive && activeInHierarchy) Engine.NotifyActivation(this, true);
        }

        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (!Engine.Building && activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(mTransform, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.mActive) return;
            foreach (Component c in t.gameObject.components)
                if (!c.destroyed && c is T item) list.Add(item);
            foreach (Transform child in t.children)
                Collect(child, includeInactive, list);
        }

        /// <summary>
        /// Calls receivers even when the GameObject is inactive in this stub; Unity does not send
        /// messages to inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = Engine.FindMessage(c.GetType(), methodName);
                if (m == null) continue;
                ParameterInfo[] ps = m.GetParameters();
                m.Invoke(c, ps.Length == 0 ? null : new object[] { value });
                received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        /// <summary>
        /// Returns null for a tag that is not defined in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.Objects)
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// Compares the whole name in this stub; Unity treats a name that contains '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.Objects)
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        private GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } internal set { mGameObject = value; } }
        public Transform transform { get { return mGameObject.transform; } }
        public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }
        public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
        public bool CompareTag(string t) { return mGameObject.tag == t; }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            mGameObject.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) Engine.SetLive(mb, value);
            }
        }
    }

    /// <summary>
    /// Holds only the engine's life-cycle flags; this stub has none of Unity's MonoBehaviour
    /// methods, such as StartCoroutine, Invoke or print.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool live;

    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform mParent;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == mParent) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (mParent != null) mParent.children.Remove(this);
            mParent = newParent;
            if (mParent != null) mParent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = mParent != null ? mParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) Engine.NotifyActivation(gameObject, isActive);
        }

        private static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in cur.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public Vector3 position
        {
            get { return mParent != null ? mParent.TransformPoint(localPosition) : localPosition; }
            set { localPosition = mParent != null ? mParent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return mParent != null ? mParent.rotation * localRotation : localRotation; }
            set { localRotation = mParent != null ? Quaternion.Inverse(mParent.rotation) * value : value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                for (Transform t = mParent; t != null; t = t.mParent)
                    s = new Vector3(s.x * t.localScale.x, s.y * t.localScale.y, s.z * t.localScale.z);
                return s;
            }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            return mParent != null ? mParent.TransformPoint(local) : local;
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = mParent != null ? mParent.InverseTransformPoint(p) : p;
            Vector3 v = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
    }
}
