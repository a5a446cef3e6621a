// Stand-in for the Unity engine: Object and the scene's objects, with Unity's names and meanings.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // As in Unity, a destroyed object equals null
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull == bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Only this object and its own components are copied here; Unity's Instantiate also copies
        /// the object's children.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => Copy(original, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Copy(original, position, rotation);

        // Copies the object and its components' fields, points references inside it at the copy, then awakes it
        static T Copy<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = new GameObject(source.name + "(Clone)") { tag = source.tag };
            copy.activeSelf = source.activeSelf;
            var map = new Dictionary<object, object> { [source] = copy, [source.transform] = copy.transform };
            // Component.Clone is a memberwise copy, so array and list fields stay shared between
            // original and copy in this stub, while Unity's Instantiate gives the copy its own
            // serialized arrays and lists.
            foreach (Component component in source.components.Skip(1))
            {
                Component clone = component.Clone(copy);
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Component clone in copy.components)
            {
                for (System.Type type = clone.GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(clone) is Object value && map.TryGetValue(value, out object mapped))
                        {
                            field.SetValue(clone, mapped);
                        }
                    }
                }
            }
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            copy.Wake();
            return (T)map[original];
        }

        // The object leaves at the end of the frame
        public static void Destroy(Object obj) => Scene.destroying.Add(obj);

        public static T FindObjectOfType<T>() where T : Object => Scene.Active<T>().FirstOrDefault();

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which keeps the object alive when another scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public string tag = "Untagged";

        public bool activeSelf { get; internal set; } = true;

        public Transform transform { get; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Scene.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)System.Activator.CreateInstance(typeof(T));
            component.gameObject = this;
            components.Add(component);
            if (awake && component is MonoBehaviour behaviour)
            {
                behaviour.Wake();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (value == activeSelf)
            {
                return;
            }
            activeSelf = value;
            if (value)
            {
                Wake();
            }
            else
            {
                StopCoroutines();
                Sleep();
            }
        }

        // The coroutines of all its behaviours stop, as when it is deactivated or destroyed
        internal void StopCoroutines() => Scene.coroutines.RemoveAll(c => ReferenceEquals(c.owner.gameObject, this));

        public static GameObject Find(string name) => Scene.objects.FirstOrDefault(o => o.activeSelf && o.name == name);

        // Active in a loaded scene: its behaviours awake at once
        bool awake => Scene.loaded && activeSelf && Scene.objects.Contains(this);

        internal void Wake()
        {
            if (awake)
            {
                components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => behaviour.Wake());
            }
        }

        internal void Sleep() => components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => behaviour.Sleep());

        // Calls the named method on every behaviour of the object, as Unity's messages do
        internal void Send(string message, params object[] args)
            => components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => behaviour.Send(message, args));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag => gameObject.tag;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Clone(GameObject owner)
        {
            Component clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            if (clone is MonoBehaviour behaviour)
            {
                behaviour.awoken = behaviour.started = false;
            }
            return clone;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled only stores the flag in this stub; in Unity it also calls OnEnable or
        /// OnDisable on a behaviour of an active object.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            Scene.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines() => Scene.coroutines.RemoveAll(c => ReferenceEquals(c.owner, this));

        // Awake once, then OnEnable each time the behaviour becomes active
        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabled)
            {
                Send("OnEnable");
            }
        }

        // OnDisable once it has awoken and been enabled, as when its object is deactivated or destroyed
        internal void Sleep()
        {
            if (awoken && enabled)
            {
                Send("OnDisable");
            }
        }

        internal void Send(string message, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    public class Transform : Component
    {
        Vector3 angles;

        public Vector3 position;

        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get; private set; }

        // Kept in [0, 360), as Unity gives them back
        public Vector3 eulerAngles
        {
            get => angles;
            set => angles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
        }

        public Quaternion rotation { get => new Quaternion { eulerAngles = angles }; set => eulerAngles = value.eulerAngles; }

        public Quaternion localRotation { get => rotation; set => rotation = value; }

        /// <summary>
        /// Only recorded in this stub: position and rotation stay world values that ignore the
        /// parent, whereas in Unity a child moves and turns with its parent.
        /// </summary>
        public void SetParent(Transform parent) => this.parent = parent;

        // Turns about an axis along z only, the one axis of this 2D game
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            float degrees = angle * axis.z, radians = degrees * System.MathF.PI / 180f;
            float cos = System.MathF.Cos(radians), sin = System.MathF.Sin(radians);
            Vector3 offset = position - point;
            position = point + new Vector3(offset.x * cos - offset.y * sin, offset.x * sin + offset.y * cos, offset.z);
            eulerAngles += new Vector3(0, 0, degrees);
        }

        static float Wrap(float degrees)
        {
            degrees %= 360f;
            return degrees < 0 ? degrees + 360f : degrees;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal double resumeAt;
        internal int frame;

        internal void Step()
        {
            frame = Scene.frame;
            if (!routine.MoveNext())
            {
                Scene.coroutines.Remove(this);
            }
            else if (routine.Current is WaitForSeconds wait)
            {
                resumeAt = Scene.time + wait.seconds;
            }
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

    public sealed class SerializeField : System.Attribute
    {
    }

    public sealed class HideInInspector : System.Attribute
    {
    }
}
