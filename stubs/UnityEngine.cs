// Stand-in for Unity's engine (UnityEngine): not Unity, only the members that the game, its start
// and its tests call, written from those callers. Objects and components, the player loop, time,
// keyboard input, transforms, flat ground, trigger overlaps and plain state; no renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_bDestroyed;
        public string name;

        public static implicit operator bool(Object o) => !(o is null) && !o.m_bDestroyed;
        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => a is null ? !(bool)b : b is null ? !(bool)a : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object h && this == h;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o) => EngineHost.s_lstDestroy.Add(o);
        /// <summary>
        /// This does nothing here, while Unity moves the object into a scene that is kept when
        /// other scenes load.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_lstComponent = new List<Component>();
        private bool m_bActiveSelf = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string strName)
        {
            name = strName;
            transform = AddComponent<Transform>();
            EngineHost.s_lstObject.Add(this);
        }

        public bool activeSelf => m_bActiveSelf;
        public bool activeInHierarchy => m_bActiveSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Deactivating sends no OnDisable here, unlike Unity; a later activation sends OnEnable
        /// again.
        /// </summary>
        public void SetActive(bool bActive)
        {
            m_bActiveSelf = bActive;
            Wake();
        }

        // Awake on the first activation, OnEnable on each, parents before children.
        internal void Wake()
        {
            foreach (var hBehaviour in m_lstComponent.OfType<MonoBehaviour>().ToList()) hBehaviour.Sync();
            foreach (var hChild in transform.m_lstChild.ToList()) hChild.gameObject.Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var hComponent = new T { m_hGameObject = this };
            m_lstComponent.Add(hComponent);
            EngineHost.s_lstComponent.Add(hComponent);
            (hComponent as MonoBehaviour)?.Sync();
            return hComponent;
        }

        public T GetComponent<T>() => m_lstComponent.OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T hComponent) => (hComponent = GetComponent<T>()) != null;
        /// <summary>
        /// Inactive children are searched here too, while Unity's GetComponentInChildren with no
        /// arguments skips inactive GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponent<T>() ?? transform.m_lstChild.Select(h => h.gameObject.GetComponentInChildren<T>()).FirstOrDefault(h => h != null);

        internal void Send(string strMessage, params object[] arrArg)
        {
            foreach (var hBehaviour in m_lstComponent.OfType<MonoBehaviour>().ToList()) hBehaviour.Send(strMessage, arrArg);
        }
    }

    public class Component : Object
    {
        internal GameObject m_hGameObject;
        public GameObject gameObject => m_hGameObject;
        public Transform transform => m_hGameObject.transform;
        public T GetComponent<T>() => m_hGameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T hComponent) => m_hGameObject.TryGetComponent(out hComponent);
        public T GetComponentInChildren<T>() => m_hGameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field here, so changing it sends neither OnEnable nor OnDisable, unlike
        /// Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_dicMethod = new Dictionary<(Type, string), MethodInfo>();
        internal bool m_bAwoken, m_bEnableSent, m_bStarted;

        internal void Sync()
        {
            if (m_bDestroyed) return;
            if (!gameObject.activeInHierarchy)
            {
                m_bEnableSent = false;
                return;
            }
            if (!m_bAwoken)
            {
                m_bAwoken = true;
                Send("Awake");
            }
            if (enabled && !m_bEnableSent)
            {
                m_bEnableSent = true;
                Send("OnEnable");
            }
        }

        // Calls a message method by name, private ones included, as the engine does.
        internal void Send(string strMessage, params object[] arrArg)
        {
            var hKey = (GetType(), strMessage);
            if (!s_dicMethod.TryGetValue(hKey, out var hMethod))
                s_dicMethod[hKey] = hMethod = GetType().GetMethod(strMessage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { hMethod?.Invoke(this, arrArg); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    public class Transform : Component
    {
        private Vector3 m_vLocalPosition;
        private Quaternion m_qLocalRotation = Quaternion.identity;
        internal readonly List<Transform> m_lstChild = new List<Transform>();
        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent is null ? m_vLocalPosition : parent.position + parent.rotation * m_vLocalPosition;
            set => m_vLocalPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent is null ? m_qLocalRotation : parent.rotation * m_qLocalRotation;
            set => m_qLocalRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        // Keeps the world position and rotation, as Unity's SetParent does by default.
        public void SetParent(Transform hParent)
        {
            Vector3 vPosition = position;
            Quaternion qRotation = rotation;
            parent?.m_lstChild.Remove(this);
            parent = hParent;
            hParent?.m_lstChild.Add(this);
            position = vPosition;
            rotation = qRotation;
        }
    }

    /// <summary>
    /// What a host needs of the engine: start it, run one frame with the keys held in it, unload
    /// everything.
    /// </summary>
    public static class EngineHost
    {
        public const float frameStep = 0.02f;
        internal static readonly List<GameObject> s_lstObject = new List<GameObject>();
        internal static readonly List<Component> s_lstComponent = new List<Component>();
        internal static readonly List<Object> s_lstDestroy = new List<Object>();
        private static HashSet<(Collider, Collider)> s_setContact = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Resets time and input, then runs the [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)]
        /// methods of the given assemblies.
        /// </summary>
        public static void Start(params Assembly[] arrAssembly)
        {
            Time.timeScale = 1f;
            Time.time = Time.deltaTime = 0f;
            Input.s_setHeld.Clear();
            Input.s_setPrevious.Clear();
            var hFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var hMethod in arrAssembly.SelectMany(h => h.GetTypes()).SelectMany(h => h.GetMethods(hFlags)))
                if (hMethod.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)
                    hMethod.Invoke(null, null);
        }

        public static void Frame(IEnumerable<KeyCode> keys)
        {
            // What was destroyed while the scene was built is gone before its first frame.
            FlushDestroy();
            Input.s_setPrevious = Input.s_setHeld;
            Input.s_setHeld = new HashSet<KeyCode>(keys);
            // Each frame lasts a fixed 0.02 s times timeScale here, while Unity measures the real
            // time since the previous frame.
            Time.deltaTime = frameStep * Time.timeScale;
            Time.time += Time.deltaTime;

            var arrBehaviour = Running();
            foreach (var hBehaviour in arrBehaviour.Where(h => !h.m_bStarted))
            {
                hBehaviour.m_bStarted = true;
                hBehaviour.Send("Start");
            }
            foreach (var hBehaviour in arrBehaviour) if (hBehaviour) hBehaviour.Send("Update");

            foreach (var hAgent in s_lstComponent.OfType<AI.NavMeshAgent>().Where(h => h.enabled && h.gameObject.activeInHierarchy).ToList())
                hAgent.Step();
            // Trigger messages come here after Update and the agents' steps, and FixedUpdate is
            // never sent, while Unity runs FixedUpdate and the physics step that sends trigger
            // messages before Update.
            UpdateTriggers();

            foreach (var hBehaviour in Running()) hBehaviour.Send("LateUpdate");
            FlushDestroy();
        }

        /// <summary>
        /// Quits the application and destroys every object, so a new scene can be built.
        /// </summary>
        public static void Unload()
        {
            Application.Quit();
            foreach (var hObject in s_lstObject.Where(h => h.transform.parent is null).ToList()) DestroyNow(hObject);
            s_lstObject.Clear();
            s_lstComponent.Clear();
            s_lstDestroy.Clear();
            s_setContact.Clear();
        }

        private static List<MonoBehaviour> Running() =>
            s_lstComponent.OfType<MonoBehaviour>().Where(h => h.enabled && h.m_bAwoken && h.gameObject.activeInHierarchy).ToList();

        private static bool Touching(Collider hCollider) => hCollider && hCollider.enabled && hCollider.gameObject.activeInHierarchy;

        // A pair of colliders, one of them a trigger, on two objects with overlapping bounds.
        private static void UpdateTriggers()
        {
            var lstCollider = s_lstComponent.OfType<Collider>().Where(Touching).ToList();
            var setContact = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < lstCollider.Count; i++)
                for (int j = i + 1; j < lstCollider.Count; j++)
                {
                    Collider a = lstCollider[i], b = lstCollider[j];
                    // Any overlapping pair with a trigger counts here, while Unity sends trigger
                    // messages only when one of the two has a Rigidbody or is a
                    // CharacterController.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b))
                        setContact.Add((a, b));
                }

            foreach (var (a, b) in setContact)
                Contact(a, b, s_setContact.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
            // A collider that was disabled or destroyed leaves without an exit message.
            foreach (var (a, b) in s_setContact)
                if (!setContact.Contains((a, b)) && Touching(a) && Touching(b))
                    Contact(a, b, "OnTriggerExit");
            s_setContact = setContact;
        }

        private static void Contact(Collider a, Collider b, string strMessage)
        {
            a.gameObject.Send(strMessage, b);
            if (b) b.gameObject.Send(strMessage, a);
        }

        private static void FlushDestroy()
        {
            var lstDestroy = s_lstDestroy.ToList();
            s_lstDestroy.Clear();
            lstDestroy.ForEach(DestroyNow);
        }

        private static void DestroyNow(Object hObject)
        {
            if (!hObject) return;
            if (hObject is GameObject hGameObject)
            {
                foreach (var hChild in hGameObject.transform.m_lstChild.ToList()) DestroyNow(hChild.gameObject);
                foreach (var hComponent in hGameObject.m_lstComponent.ToList()) DestroyNow(hComponent);
                hGameObject.transform.parent?.m_lstChild.Remove(hGameObject.transform);
                s_lstObject.Remove(hGameObject);
            }
            else if (hObject is Component hComponent)
            {
                if (hComponent is MonoBehaviour hBehaviour && hBehaviour.m_bAwoken) hBehaviour.Send("OnDestroy");
                hComponent.gameObject.m_lstComponent.Remove(hComponent);
                s_lstComponent.Remove(hComponent);
            }
            hObject.m_bDestroyed = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale = 1f;
    }

    public enum KeyCode { Tab, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow, A, C, D, E, F, S, W, LeftShift }

    public static class Input
    {
        internal static HashSet<KeyCode> s_setHeld = new HashSet<KeyCode>(), s_setPrevious = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode eKey) => s_setHeld.Contains(eKey);
        public static bool GetKeyDown(KeyCode eKey) => s_setHeld.Contains(eKey) && !s_setPrevious.Contains(eKey);

        public static float GetAxisRaw(string strAxis) => strAxis switch
        {
            "Horizontal" => Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow),
            "Vertical" => Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow),
            _ => throw new ArgumentException("Input Axis " + strAxis + " is not setup."),
        };

        private static float Axis(KeyCode eKey, KeyCode eOther) => GetKey(eKey) || GetKey(eOther) ? 1f : 0f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState = CursorLockMode.None;
    }

    public static class Application
    {
        public static event Action quitting;
        internal static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    /// <summary>
    /// Kept in a text file of key=value lines, so a later start reads what an earlier one saved.
    /// </summary>
    public static class PlayerPrefs
    {
        public static string path = "PlayerPrefs.txt";

        private static Dictionary<string, int> Load() => File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(a => a[0], a => int.Parse(a[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string strKey) => Load().ContainsKey(strKey);
        public static int GetInt(string strKey) => Load().TryGetValue(strKey, out int nValue) ? nValue : 0;

        /// <summary>
        /// The file is written at once here, while Unity's PlayerPrefs keeps changes in memory
        /// until Save or quitting.
        /// </summary>
        public static void SetInt(string strKey, int nValue)
        {
            var dicPrefs = Load();
            dicPrefs[strKey] = nValue;
            File.WriteAllLines(path, dicPrefs.Select(h => h.Key + "=" + h.Value));
        }
    }

    public struct LayerMask
    {
        // The project's Tags and Layers setting: Unity's built-in layers and the user layer 6.
        private static readonly string[] s_arrLayerName = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Meditate" };

        public int value;
        public static implicit operator int(LayerMask eMask) => eMask.value;
        public static implicit operator LayerMask(int nValue) => new LayerMask { value = nValue };
        public static int NameToLayer(string strName) => Array.IndexOf(s_arrLayerName, strName);
    }
}
