// Stand-in for the Unity engine: the host's side (scene load, frames, reset) and Time, Input, Resources, Debug.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The host's part of the engine: what the Unity player does with the scene the editor built
    public static class Scene
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> assets = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroying = new List<Object>();
        static HashSet<(Collider2D, Collider2D)> overlaps = new HashSet<(Collider2D, Collider2D)>();
        internal static bool loaded;
        internal static int frame;

        public static double time { get; private set; }

        // Moves an object out of the scene into the assets, where Resources.Load finds it by name
        public static GameObject AddAsset(GameObject asset)
        {
            objects.Remove(asset);
            assets.Add(asset);
            return asset;
        }

        // Awake then OnEnable on every active behaviour, as after deserializing a scene
        public static void Load()
        {
            loaded = true;
            objects.ToList().ForEach(o => o.Wake());
        }

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            AudioSettings.dspTime += deltaTime;
            Active<AudioSource>().ForEach(source => source.Tick());
            List<MonoBehaviour> behaviours = Active<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.awoken && !b.started && Live(b)))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            behaviours.Where(Live).ToList().ForEach(b => b.Send("Update"));
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutines.Contains(coroutine) && coroutine.frame != frame && time >= coroutine.resumeAt)
                {
                    coroutine.Step();
                }
            }
            SendTriggers();
            Active<Animator>().ForEach(animator => animator.Tick());
            destroying.ForEach(obj => Remove(obj as GameObject ?? ((Component)obj).gameObject));
            destroying.Clear();
            Input.pressed.Clear();
        }

        // Deactivated (coroutines stop, OnDisable), then OnDestroy on the behaviours that have awoken
        static void Remove(GameObject gameObject)
        {
            gameObject.SetActive(false);
            gameObject.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList().ForEach(b => b.Send("OnDestroy"));
            gameObject.destroyed = true;
            gameObject.components.ForEach(c => c.destroyed = true);
            objects.Remove(gameObject);
        }

        // OnTriggerEnter2D, once per new overlap, when two colliders come within the sum of their radii
        static void SendTriggers()
        {
            // Any two enabled colliders trigger here, with no isTrigger flag or Rigidbody2D, both
            // of which Unity requires.
            List<Collider2D> colliders = Active<Collider2D>().Where(c => c.enabled).ToList();
            overlaps.RemoveWhere(pair => !colliders.Contains(pair.Item1) || !colliders.Contains(pair.Item2));
            foreach (Collider2D a in colliders)
            {
                foreach (Collider2D b in colliders.Skip(colliders.IndexOf(a) + 1).Where(b => !ReferenceEquals(b.gameObject, a.gameObject)))
                {
                    if ((a.transform.position - b.transform.position).magnitude > a.radius + b.radius)
                    {
                        overlaps.Remove((a, b));
                    }
                    else if (overlaps.Add((a, b)))
                    {
                        a.gameObject.Send("OnTriggerEnter2D", b);
                        b.gameObject.Send("OnTriggerEnter2D", a);
                    }
                }
            }
        }

        // For tests: a fresh start, with the scripts' static fields back to their defaults as after a domain reload
        public static void Reset()
        {
            foreach (System.Type script in objects.SelectMany(o => o.components).OfType<MonoBehaviour>().Select(b => b.GetType()).Distinct())
            {
                for (System.Type type = script; type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsInitOnly && !f.IsLiteral))
                    {
                        field.SetValue(null, null);
                    }
                }
            }
            objects.ToList().ForEach(Remove);
            assets.Clear();
            destroying.Clear();
            overlaps.Clear();
            Input.pressed.Clear();
            Input.axes.Clear();
            loaded = false;
            time = AudioSettings.dspTime = 0;
        }

        internal static List<T> Active<T>() => objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().ToList();

        static bool Live(Behaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeSelf && objects.Contains(behaviour.gameObject);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class AudioSettings
    {
        public static double dspTime { get; internal set; }
    }

    public enum KeyCode
    {
        Alpha1, Alpha2, Alpha3, Q, E, RightArrow, LeftArrow, DownArrow, UpArrow
    }

    public static class Input
    {
        internal static HashSet<string> pressed = new HashSet<string>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetButtonDown(string buttonName) => pressed.Contains(buttonName);

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key.ToString());

        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);

        // Host: a key (its KeyCode name) or button is down for the next frame
        public static void Press(string name) => pressed.Add(name);

        // Host: an axis keeps its value until set again
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    public static class Resources
    {
        /// <summary>
        /// This stub matches an asset's name only, while Unity loads by path under a Resources
        /// folder.
        /// </summary>
        public static Object Load(string path) => Scene.assets.FirstOrDefault(a => a.name == path);
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
    }
}
