// Stand-in for the Unity engine (UnityEngine and UnityEngine.SceneManagement): Unity cannot run
// on these machines. It draws nothing and plays no sound; it keeps the members that the game's
// scripts and the console player call, and does what the scripts rely on for real: scenes built
// by the player, Awake/Start/Update, coroutines on game time, animators, input fed by the player.
// What reaches the world (sounds, URLs, analytics, the Android call, ads, purchases) is a log line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's runtime: the player registers scene builders, loads a scene, feeds input
    /// and runs frames; every object of the loaded scenes lives here.
    /// </summary>
    public static class Engine
    {
        public const string PersistentScene = "DontDestroyOnLoad";
        public static Action<string> Output = Console.WriteLine;
        public static string ActiveScene;
        public static KeyCode? KeyDown;
        public static bool MouseDown;
        public static bool MouseUp;
        public static Vector3 MousePosition;
        public static List<string> GuiLabels = new List<string>();

        internal static List<GameObject> objects = new List<GameObject>();
        internal static string buildingScene;
        internal static AsyncOperation pendingLoad;
        internal static float time;
        internal static int frameCount;
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static List<Coroutine> coroutines = new List<Coroutine>();

        public static void Log(string line)
        {
            Output(line);
        }

        /// <summary>
        /// Takes an object and its children out of the scene, as a prefab asset that Instantiate
        /// copies.
        /// </summary>
        public static void MakeAsset(GameObject prefab)
        {
            foreach (GameObject go in prefab.Tree())
            {
                objects.Remove(go);
            }
        }

        /// <summary>
        /// As in Unity, a script's exception is logged and ends only the call or coroutine that
        /// threw it.
        /// </summary>
        public static void LogException(Exception e)
        {
            Log("[exception] " + e);
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>
        /// Destroys every object that is not kept across loads, builds the scene, then wakes its
        /// active behaviours; Start runs before their first Update.
        /// </summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject go in objects.Where(o => o.scene != PersistentScene && o.transform.parent == null).ToList())
            {
                Object.Destroy(go);
            }
            ActiveScene = name;
            buildingScene = name;
            scenes[name]();
            buildingScene = null;
            foreach (GameObject go in objects.ToList())
            {
                if (go.scene == name)
                {
                    go.AwakeBehaviours();
                }
            }
        }

        /// <summary>
        /// One frame: a scene whose load may activate switches, then Start, Update, coroutines,
        /// animators and OnGUI, and game time moves on by one frame.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            time += Time.deltaTime;
            if (pendingLoad != null && pendingLoad.allowSceneActivation)
            {
                AsyncOperation load = pendingLoad;
                pendingLoad = null;
                LoadScene(load.sceneName);
                load.isDone = true;
            }
            List<MonoBehaviour> behaviours = Behaviours<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.started && b.awoken && b.Runs)
                {
                    b.started = true;
                    object result = b.Call("Start");
                    if (result is IEnumerator routine)
                    {
                        b.StartCoroutine(routine);
                    }
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.Runs)
                {
                    b.Call("Update");
                }
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(c);
                }
                else if (c.steppedFrame < frameCount && time >= c.resumeAt)
                {
                    c.Step();
                }
            }
            foreach (Animator a in Behaviours<Animator>())
            {
                if (a.Runs)
                {
                    a.Advance(Time.deltaTime);
                }
            }
            GuiLabels.Clear();
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.Runs)
                {
                    b.Call("OnGUI");
                }
            }
            KeyDown = null;
            MouseDown = false;
            MouseUp = false;
        }

        internal static List<T> Behaviours<T>() where T : Component
        {
            return objects.Where(o => !o.destroyed).SelectMany(o => o.components.OfType<T>()).ToList();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            c.Step();
            if (!c.done)
            {
                coroutines.Add(c);
            }
            return c;
        }

        internal static void Stop(MonoBehaviour owner)
        {
            coroutines.RemoveAll(c => c.owner == owner);
        }

        internal static void Finished(Coroutine c)
        {
            coroutines.Remove(c);
        }
    }

    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject can be copied: for a component the cast gives null and Clone then
            // throws, while Unity copies the component's object and returns the copy's component.
            GameObject clone = (original as GameObject).Clone(null);
            clone.name = original.name + "(Clone)";
            clone.AwakeBehaviours();
            return clone as T;
        }

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once, children included; Unity's Destroy waits until the
            // end of the current frame's update.
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, true);
                go.DestroyTree();
            }
            else if (obj is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A child is first detached to become a root here; Unity keeps only root objects
            // across loads and warns when given a child.
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            go.transform.SetParent(null, true);
            go.SetScene(Engine.PersistentScene);
        }

        public static T FindObjectOfType<T>() where T : Component
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.Behaviours<T>().Where(c => c.gameObject.activeInHierarchy).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal string scene;
        private bool active = true;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            scene = Engine.buildingScene ?? Engine.ActiveScene;
            Engine.objects.Add(this);
            // Every object gets a RectTransform as its first component here, where Unity gives a
            // new GameObject a plain Transform.
            components.Add(new RectTransform { gameObject = this });
        }

        private GameObject()
        {
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
            if (value && Engine.buildingScene == null)
            {
                AwakeBehaviours();
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if (Engine.buildingScene == null && component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.DoAwake();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// This object's components whether it is active or not, then those of its active
        /// children, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            return Tree().Where(g => g == this || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        /// <summary>
        /// This object and every descendant, parents first.
        /// </summary>
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject go in child.gameObject.Tree())
                {
                    yield return go;
                }
            }
        }

        internal void AwakeBehaviours()
        {
            foreach (GameObject go in Tree().ToList())
            {
                if (go.activeInHierarchy)
                {
                    foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                    {
                        b.DoAwake();
                    }
                }
            }
        }

        internal void DestroyTree()
        {
            foreach (GameObject go in Tree().ToList())
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour b)
                    {
                        Engine.Stop(b);
                    }
                }
                Engine.objects.Remove(go);
            }
        }

        internal void SetScene(string sceneName)
        {
            foreach (GameObject go in Tree())
            {
                go.scene = sceneName;
            }
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject clone = new GameObject();
            clone.name = name;
            clone.tag = tag;
            clone.active = active;
            clone.scene = Engine.buildingScene ?? Engine.ActiveScene;
            Engine.objects.Add(clone);
            foreach (Component c in components)
            {
                Component copy = c.CloneFor(clone);
                clone.components.Add(copy);
            }
            clone.transform.children = new List<Transform>();
            clone.transform.parent = parent;
            foreach (Transform child in transform.children)
            {
                clone.transform.children.Add(child.gameObject.Clone(clone.transform).transform);
            }
            return clone;
        }

        public static GameObject Find(string name)
        {
            // The name is matched whole, any '/' included; Unity's Find reads '/' as a path
            // through the hierarchy.
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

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

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        internal virtual Component CloneFor(GameObject owner)
        {
            // A shallow copy: fields that point to objects inside the copied tree still point to
            // the prefab's objects, while Unity points them at the matching copies.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Vector3 position;

        public Transform parent { get; internal set; }

        /// <summary>
        /// Positions are plain world positions, so the parent changes nothing else.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                gameObject.SetScene(newParent.gameObject.scene);
            }
        }

        /// <summary>
        /// Finds a child by name, or a descendant by a path such as "MarkedCell/StateMark".
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.name == part);
                if (found == null)
                {
                    return null;
                }
            }
            return found;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        internal bool Runs
        {
            get { return enabled && !destroyed && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.Start(this, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.Stop(this);
        }

        internal void DoAwake()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
        }

        internal object Call(string method)
        {
            string key = GetType().FullName + "." + method;
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            try
            {
                return m == null ? null : m.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Engine.LogException(e.InnerException);
                return null;
            }
        }

        internal override Component CloneFor(GameObject owner)
        {
            MonoBehaviour copy = (MonoBehaviour)base.CloneFor(owner);
            copy.awoken = false;
            copy.started = false;
            return copy;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Step()
        {
            steppedFrame = Engine.frameCount;
            bool running;
            try
            {
                running = routine.MoveNext();
            }
            catch (Exception e)
            {
                Engine.LogException(e);
                running = false;
            }
            if (!running)
            {
                done = true;
                Engine.Finished(this);
                return;
            }
            // Only WaitForSeconds delays; any other yielded value, a Coroutine included, resumes
            // on the next frame, whereas Unity waits for a yielded coroutine to finish.
            WaitForSeconds wait = routine.Current as WaitForSeconds;
            resumeAt = wait == null ? 0 : Engine.time + wait.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            // A fixed step, 1/60 s when no frame rate is set, rather than Unity's measured time
            // since the last frame.
            get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); }
        }

        /// <summary>
        /// Game time: frames run as fast as they can, each one 1/targetFrameRate long.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return Engine.time; }
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        public static void OpenURL(string url)
        {
            Engine.Log("[url] " + url);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed width; Unity reports the real screen's.
        /// </summary>
        public static int width = 1080;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and only ints are kept, while Unity stores prefs on disk
        /// across runs.
        /// </summary>
        public static Dictionary<string, int> keys = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return keys.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            keys[key] = value;
        }

        public static void DeleteAll()
        {
            keys.Clear();
        }
    }

    public enum KeyCode
    {
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Engine.MousePosition; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.KeyDown == key;
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only the left button, 0, is fed; any other button is never down here, unlike Unity.
            return button == 0 && Engine.MouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && Engine.MouseUp;
        }
    }

    public sealed class AsyncOperation
    {
        internal string sceneName;

        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
    }

    /// <summary>
    /// Which state follows which when its clip ends; every clip lasts clipLength seconds.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public float clipLength = 0.25f;
        public Dictionary<string, string> next = new Dictionary<string, string>();
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name)
        {
            // Only the bare state name matches; Unity's IsName also accepts the full path that
            // starts with the layer name.
            return state == name;
        }
    }

    public class Animator : Behaviour
    {
        private string state;
        private float timeInState;

        public RuntimeAnimatorController runtimeAnimatorController;

        public string CurrentState
        {
            get { return state; }
        }

        public void Play(string stateName)
        {
            state = stateName;
            timeInState = 0;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { state = state };
        }

        internal void Advance(float deltaTime)
        {
            timeInState += deltaTime;
            if (runtimeAnimatorController != null && state != null && runtimeAnimatorController.next.TryGetValue(state, out string following) && timeInState >= runtimeAnimatorController.clipLength)
            {
                Play(following);
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;

        public void Play()
        {
            // With the listener's volume at 0 the play is not even logged, though Unity still
            // plays the clip silently; volume, pitch and loop are ignored.
            if (AudioListener.volume != 0)
            {
                Engine.Log("[sound] " + clip.name);
            }
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay, ScreenSpaceCamera
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// Straight lines between the keys, held flat past the first and last.
    /// </summary>
    public class AnimationCurve
    {
        private Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public float Evaluate(float t)
        {
            if (t <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].time)
                {
                    float f = (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * f;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Engine.GuiLabels.Add(text);
        }
    }

    public class AndroidJavaClass
    {
        private string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            // The arguments are ignored and only the class and method names are logged, so nothing
            // here needs Android.
            Engine.Log("[android] " + className + "." + methodName);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped; Unity's attribute keeps them in public fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspectorAttribute : Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.ActiveScene };
        }

        /// <summary>
        /// The scene switches at the start of the first frame in which allowSceneActivation is
        /// true; isDone turns true then.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // A second call replaces a load that has not switched yet, so only the last scene
            // loads; Unity runs each requested load.
            Engine.pendingLoad = new AsyncOperation { sceneName = sceneName };
            return Engine.pendingLoad;
        }
    }
}
