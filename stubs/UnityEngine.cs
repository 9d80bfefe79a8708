// Stand-in for the Unity engine (UnityEngine): scene objects, components, messages and the frame.
// A plain replacement written from its callers in src/ and example/; it draws nothing. Engine is
// the host's hook: it marks prefabs, steps a frame and unloads a level.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal static List<Object> pendingDestroys = new List<Object>();

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public static Object Instantiate(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = source.Clone(null, map);
            copy.name = source.name + "(Clone)";
            // References inside the copied hierarchy point at the copies, as Unity's serializer does.
            foreach (Component c in map.Values.OfType<Component>())
            {
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped))
                        {
                            f.SetValue(c, mapped);
                        }
                    }
                }
            }
            copy.Wake();
            return map[original];
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original);
            Transform t = (copy as GameObject ?? ((Component)copy).gameObject).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj != null && !pendingDestroys.Contains(obj))
            {
                pendingDestroys.Add(obj);
            }
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return GameObject.all.Where(g => g.InScene && g.activeInHierarchy)
                .SelectMany(g => new Object[] { g }.Concat(g.components)).Where(type.IsInstanceOfType).ToArray();
        }

        internal Object Copy() { return (Object)MemberwiseClone(); }

        internal virtual void DestroyNow() { destroyed = true; }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool isPrefab;
        bool activeSelfValue = true;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy { get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public bool active { get { return activeSelfValue; } set { SetActive(value); } }
        internal bool InScene { get { return !destroyed && !transform.root.gameObject.isPrefab; } }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            // Unity's serializer leaves public arrays and lists empty, never null.
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type ft = f.FieldType;
                if (f.GetValue(c) == null && (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    f.SetValue(c, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
                }
            }
            if (InScene && activeInHierarchy)
            {
                c.Wake();
            }
            return c;
        }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponents<T>() where T : Component { return components.OfType<T>().ToArray(); }

        /// <summary>
        /// Only components that never woke are woken here. Unity calls OnDisable when an object is
        /// deactivated and OnEnable each time it is reactivated; here deactivating calls nothing,
        /// and reactivating an already woken object calls no OnEnable.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelfValue = value;
            Wake();
        }

        public void SetActiveRecursively(bool value)
        {
            SetActive(value);
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.SetActiveRecursively(value);
            }
        }

        /// <summary>
        /// Compares the whole name only, whereas Unity's Find also reads a name containing '/' as a
        /// path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) { return all.FirstOrDefault(g => g.name == name && g.InScene && g.activeInHierarchy); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Deliver(methodName, value, options, false);
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Deliver(methodName, value, options, true);
        }

        void Deliver(string methodName, object value, SendMessageOptions options, bool toChildren)
        {
            if (!Receive(methodName, value, toChildren) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        bool Receive(string methodName, object value, bool toChildren)
        {
            bool received = false;
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
            {
                received |= b.Call(methodName, value);
            }
            if (toChildren)
            {
                foreach (Transform child in transform.children.ToArray())
                {
                    received |= child.gameObject.Receive(methodName, value, true);
                }
            }
            return received;
        }

        internal void Wake()
        {
            if (!InScene || !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                c.Wake();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Wake();
            }
        }

        internal GameObject Clone(Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(name) { activeSelfValue = activeSelfValue };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.rotation = transform.rotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components.Skip(1))
            {
                Component cc = (Component)c.Copy();
                cc.gameObject = copy;
                cc.awake = cc.started = false;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone(copy.transform, map);
            }
            return copy;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in components.ToArray())
            {
                c.DestroyNow();
            }
            transform.parent = null;
            destroyed = true;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awake, started;

        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(methodName, value, options); }

        internal void Wake()
        {
            if (awake)
            {
                return;
            }
            awake = true;
            Call("Awake");
            // OnEnable runs here even when enabled is false, whereas Unity calls Awake on a
            // disabled script but OnEnable only once it is enabled.
            Call("OnEnable");
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (awake)
            {
                Call("OnDisable");
                Call("OnDestroy");
            }
            destroyed = true;
            if (!(this is Transform))
            {
                gameObject.components.Remove(this);
            }
        }

        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a script's method by name, public or not, as Unity's messages do; false
        /// when the script has none. An exception is printed, as Unity's console does.</summary>
        internal bool Call(string methodName, object value = null)
        {
            if (!(this is MonoBehaviour))
            {
                return false;
            }
            if (!methods.TryGetValue((GetType(), methodName), out MethodInfo m))
            {
                for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1);
                }
                methods[(GetType(), methodName)] = m;
            }
            if (m == null)
            {
                return false;
            }
            try
            {
                m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
            return true;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentValue;
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // World position is the parent's position plus localPosition; unlike Unity, a parent's
            // rotation and localScale don't affect it, and rotation is kept per object rather than
            // inherited.
            get { return parentValue == null ? localPosition : parentValue.position + localPosition; }
            set { localPosition = parentValue == null ? value : value - parentValue.position; }
        }

        /// <summary>Setting the parent keeps the world position.</summary>
        public Transform parent
        {
            get { return parentValue; }
            set
            {
                Vector3 p = position;
                if ((object)parentValue != null)
                {
                    parentValue.children.Remove(this);
                }
                parentValue = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
                position = p;
            }
        }

        public Transform root { get { return parentValue == null ? this : parentValue.root; } }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: switching it calls neither OnEnable nor OnDisable as Unity does; here it
        /// only decides whether Step gives the script Start and Update.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) { Engine.invokes.Add((this, methodName, Time.time + time)); }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain field: reading it gives back the assigned Material itself, whereas Unity's
        /// Renderer.material getter hands out a copy owned by that renderer.
        /// </summary>
        public Material material;
    }

    public class Material : Object
    {
    }

    public class HideInInspector : Attribute
    {
    }

    /// <summary>The host's hook into the stand-in: Unity's player loop and its asset loading.</summary>
    public static class Engine
    {
        internal static List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();

        /// <summary>Takes an object (made inactive or not yet holding scripts) out of the scene as
        /// a prefab: not updated, not found, its scripts not woken; Instantiate copies it.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.isPrefab = true;
            go.SetActive(true);
            return go;
        }

        /// <summary>One frame: time advances by the real step times timeScale, scripts get Start
        /// then Update, due Invokes run, and pending Destroys take effect.</summary>
        public static void Step(float realStep)
        {
            Time.unscaledDeltaTime = realStep;
            Time.deltaTime = realStep * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour b in Object.FindObjectsOfType(typeof(MonoBehaviour)))
            {
                if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    if (!b.started)
                    {
                        b.started = true;
                        b.Call("Start");
                    }
                    b.Call("Update");
                }
            }
            foreach (var due in invokes.Where(i => i.time <= Time.time).ToArray())
            {
                invokes.Remove(due);
                if (due.target && !due.target.Call(due.method))
                {
                    Debug.LogError("Trying to Invoke method: " + due.target.GetType().Name + "." + due.method + " couldn't be called.");
                }
            }
            Object[] destroys = Object.pendingDestroys.ToArray();
            Object.pendingDestroys.Clear();
            foreach (Object o in destroys)
            {
                o.DestroyNow();
            }
        }

        /// <summary>Unloads the level: every object, prefabs included, is destroyed at once.</summary>
        public static void Clear()
        {
            invokes.Clear();
            Object.pendingDestroys.Clear();
            foreach (GameObject g in GameObject.all.ToArray())
            {
                g.DestroyNow();
            }
        }
    }
}
