// A stand-in for the Unity engine, which cannot be had here: only the members that the Grav scripts
// and the example call, each doing for them what the engine would. It moves no bodies and solves no
// collisions; rotations are about z only, as in a 2D game. Scene is the host's side of it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool Alive(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;
        public static implicit operator bool(Object obj) => Alive(obj);
        public static bool operator ==(Object a, Object b) => (Alive(a) || Alive(b)) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original) => Instantiate(original, original.transform.position, original.transform.rotation);

        /// <summary>
        /// Only the name with "(Clone)", the tag, position, rotation and active state are copied.
        /// Unity clones every component and child, but the copy here has none, so GetComponent on
        /// it gives null.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.tag = original.tag;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActive(original.activeSelf);
            return copy;
        }

        /// <summary>
        /// This takes effect at once: the object leaves Scene.objects and its components are marked
        /// destroyed in this same call, where Unity waits for the end of the frame. Destroying a
        /// GameObject here also leaves its children in the scene, where Unity destroys them with
        /// it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            else if (obj is GameObject gameObject)
            {
                Scene.objects.Remove(gameObject);
                gameObject.components.ForEach(c => c.destroyed = true);
            }
        }

        public static void Destroy(Object obj, float delay) => Scene.delayed.Add((obj, Time.time + delay));
        /// <summary>
        /// The body is empty here, where Unity keeps the target alive across scene loads.
        /// Scene.Clear destroys it anyway.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    // The host's side: the objects of the one scene, and the engine's state between frames.
    public static class Scene
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float time)> delayed = new List<(Object obj, float time)>();

        // Destroys every object, and the input and quitting of the last scene.
        public static void Clear()
        {
            objects.ToList().ForEach(Object.Destroy);
            delayed.Clear();
            Input.axes.Clear();
            Input.keysDown.Clear();
            Application.quitRequested = false;
        }

        // Ends a frame: its game time passes, due delayed destroys happen, its key presses are over.
        public static void EndFrame()
        {
            Time.time += Time.deltaTime;
            delayed.Where(d => d.time <= Time.time).ToList().ForEach(d => Object.Destroy(d.obj));
            delayed.RemoveAll(d => d.time <= Time.time);
            Input.keysDown.Clear();
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform.gameObject = this;
            Scene.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// The Transform is kept outside the component list, so GetComponent&lt;Transform&gt;()
        /// gives null in this stub, unlike Unity, which returns the object's transform.
        /// </summary>
        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        // Active objects only, as the engine finds them.
        public static GameObject Find(string name) => Scene.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Scene.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();

        // Calls the method, private ones too, on each MonoBehaviour of the object.
        public void SendMessage(string methodName) => Send(methodName, new object[0]);
        public void SendMessage(string methodName, object value) => Send(methodName, new object[] { value });

        private void Send(string methodName, object[] args)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                // A behaviour that lacks the method is skipped silently, while Unity's default
                // SendMessage logs an error when no component receives the message.
                behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // The object's own components first, then those of its active children.
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponents<T>().Concat(transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    // A child keeps its place beside its parent, turning with it; its rotation is its own.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        private Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Euler(0.0f, 0.0f, -parent.rotation.angle) * (value - parent.position);
        }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform = value;
                value.children.Add(this);
            }
        }

        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => System.MathF.Sqrt(SqrMagnitude());
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : new Vector2();
        public float SqrMagnitude() => x * x + y * y;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0.0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => System.MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    // A rotation about z by angle degrees, counter-clockwise.
    public struct Quaternion
    {
        public readonly float angle;

        private Quaternion(float angle) => this.angle = angle;

        public static Quaternion identity => new Quaternion(0.0f);
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(z);

        public static Vector3 operator *(Quaternion rotation, Vector3 v)
        {
            float cos = System.MathF.Cos(rotation.angle * System.MathF.PI / 180.0f), sin = System.MathF.Sin(rotation.angle * System.MathF.PI / 180.0f);
            return new Vector3(cos * v.x - sin * v.y, sin * v.x + cos * v.y, v.z);
        }
    }

    public struct Bounds
    {
        public Vector3 min, max;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
        public static float Pow(float f, float p) => System.MathF.Pow(f, p);
        public static int FloorToInt(float f) => (int)System.MathF.Floor(f);
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public enum KeyCode { Escape }
    public enum CursorLockMode { None, Locked }
    public enum ForceMode2D { Force, Impulse }

    // The host runs one fixed step a frame, so a frame lasts fixedDeltaTime of unscaled time.
    public static class Time
    {
        public static float timeScale = 1.0f;
        public static float fixedDeltaTime = 0.02f;
        public static float time;
        public static float deltaTime => fixedDeltaTime * timeScale;
    }

    // What the host sets: axis values, and the keys pressed this frame.
    public static class Input
    {
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0.0f;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application
    {
        public static bool quitRequested;
        public static void Quit() => quitRequested = true;
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1.0f;
        public Vector2 velocity;
        public float angularVelocity;

        public float rotation => transform.rotation.angle;
        public Vector2 worldCenterOfMass => transform.position;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) => velocity += force / mass * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1.0f);

        // The stand-in takes the mass for the body's inertia.
        public void AddTorque(float torque) => angularVelocity += torque / mass * Time.fixedDeltaTime;
    }

    // Every collider is a box of its size about its object's position.
    public class Collider2D : Behaviour
    {
        public Vector2 size = new Vector2(1.0f, 1.0f);

        public Bounds bounds => new Bounds { min = transform.position - (Vector3)(size / 2.0f), max = transform.position + (Vector3)(size / 2.0f) };
        public bool IsTouching(Collider2D other) => bounds.min.x <= other.bounds.max.x && other.bounds.min.x <= bounds.max.x && bounds.min.y <= other.bounds.max.y && other.bounds.min.y <= bounds.max.y;
    }

    public class BoxCollider2D : Collider2D { }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool enableCollision;
    }

    public class SpringJoint2D : Joint2D
    {
        public float frequency, dampingRatio, distance;
        public Vector2 anchor;
    }

    public class AudioClip : Object { }

    // A clip plays until it is stopped: the stand-in's clips have no length.
    public class AudioSource : Behaviour
    {
        public float volume = 1.0f;
        public bool loop;
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Collision2D
    {
        public Vector2 relativeVelocity;
        public ContactPoint2D[] contacts;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class Slider : Behaviour
    {
        public float value;
    }
}
