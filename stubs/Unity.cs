// Stand-in for the Unity engine, not the real thing: only the members the mod calls, doing their work for real
// (vector maths, the frame loop, rigidbody motion, trigger contacts). Engine is the host's handle on the loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode { LeftAlt, RightAlt, KeypadDivide }
    public enum PrimitiveType { Capsule }
    public enum ForceMode { Impulse }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : new Vector3();
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public static Vector3 operator /(Vector3 a, float k) => new Vector3(a.x / k, a.y / k, a.z / k);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float Angle(Vector3 from, Vector3 to)
        {
            double d = Math.Sqrt(from.sqrMagnitude * (double)to.sqrMagnitude);
            return d < 1e-15 ? 0f : (float)(Math.Acos(Math.Max(-1, Math.Min(1, Dot(from, to) / d))) * 180 / Math.PI);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z), t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        static Quaternion Axis(float degrees, Vector3 axis)
        {
            double half = degrees * Math.PI / 360;
            Vector3 s = axis * (float)Math.Sin(half);
            return new Quaternion(s.x, s.y, s.z, (float)Math.Cos(half));
        }

        // Unity's order: z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Axis(y, Vector3.up) * Axis(x, new Vector3(1, 0, 0)) * Axis(z, Vector3.forward);

        // The rotation whose columns are right, up and forward (left-handed), as a quaternion.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized, u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z, s;
            if (trace > 0)
            {
                s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            s = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Max(0, Math.Min(1, t));
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w, sign = dot < 0 ? -1 : 1;
            double angle = Math.Acos(Math.Min(1, dot * sign)), sin = Math.Sin(angle);
            float ka = sin < 1e-6 ? 1 - t : (float)(Math.Sin((1 - t) * angle) / sin);
            float kb = (sin < 1e-6 ? t : (float)(Math.Sin(t * angle) / sin)) * sign;
            return new Quaternion(ka * a.x + kb * b.x, ka * a.y + kb * b.y, ka * a.z + kb * b.z, ka * a.w + kb * b.w);
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = generator.NextDouble() * 2 - 1, a = generator.NextDouble() * 2 * Math.PI, r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
            }
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float time;
    }

    public static class Input
    {
        internal static KeyCode[] down = new KeyCode[0];
        public static bool GetKey(KeyCode key) => Array.IndexOf(down, key) >= 0;
        /// <summary>
        /// True for every frame the key is held, whereas Unity's GetKeyDown is true only in the
        /// frame it was pressed; Engine.Step holds keys for a single frame, so the two agree here.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => GetKey(key);
    }

#pragma warning disable 660, 661
    public class Object
    {
        internal bool destroyed;
        public string name;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        // As in Unity: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destruction happens at once, with OnDestroy called before this returns and the object
        /// removed from the frame loop; Unity delays it until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!Alive(obj)) return;
            obj.destroyed = true;
            if (obj is GameObject g)
            {
                Engine.objects.Remove(g);
                foreach (Component c in g.components.ToArray()) Destroy(c);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.Call("OnDestroy");
            }
        }

        // Models here are blank placeholders: a copy holds only the transform.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { activeSelf = original.activeSelf };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = original.transform.localScale;
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        public readonly Transform transform;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Engine.objects.Add(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject g = new GameObject(type.ToString());
            // Adds a plain Collider of size one; Unity gives a capsule a CapsuleCollider, a mesh
            // and a renderer.
            g.AddComponent<Collider>();
            return g;
        }

        public void SetActive(bool value) => activeSelf = value;
        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type));
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        // The stand-in's scene is flat: an object's children and parents are itself.
        public T[] GetComponentsInChildren<T>() => components.OfType<T>().ToArray();

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            // Awake runs even on an inactive object; Unity waits until the object first becomes
            // active.
            c.Call("Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponentInParent<T>() => gameObject.GetComponent<T>();

        internal void Call(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Vector3 forward => rotation * Vector3.forward;
    }

    public class Rigidbody : Component
    {
        public bool useGravity = true, isKinematic;
        public float drag, angularDrag, mass = 1;
        public Vector3 velocity, angularVelocity;

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force / mass;
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque / mass;

        // Pushes away from a centre upwardsModifier below position, weaker with distance, nothing beyond radius.
        public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier, ForceMode mode)
        {
            float distance = Vector3.Distance(transform.position, position);
            Vector3 away = (transform.position - position + Vector3.up * upwardsModifier).normalized;
            if (distance <= radius) AddForce(away * (force * (1 - distance / radius)), mode);
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public Rigidbody attachedRigidbody => gameObject.GetComponent<Rigidbody>();
        internal virtual Vector3 Size => Vector3.one;

        // Half the collider's largest extent: how near another collider must come to touch it.
        internal float Reach
        {
            get
            {
                Vector3 s = Size, k = transform.localScale;
                return Math.Max(s.x * k.x, Math.Max(s.y * k.y, s.z * k.z)) / 2;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 Size => size;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true, ignoreListenerPause;
        public float spatialBlend, volume = 1, pitch = 1, dopplerLevel = 1;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only sets a flag, with or without a clip, and it stays set until Stop; in Unity a
        /// non-looping clip stops playing when it ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class Physics
    {
        /// <summary>
        /// Each collider counts as a sphere of its Reach around its object's position, not as its
        /// real shape as in Unity.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Engine.Live<Collider>().Where(c => Vector3.Distance(c.transform.position, position) <= radius + c.Reach).ToArray();
    }

    // The host's handle on the stand-in engine (no Unity API): one frame as Unity runs it, and a new scene.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static List<T> Live<T>() => objects.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<T>()).ToList();

        public static void Clear()
        {
            foreach (GameObject g in objects.ToArray()) Object.Destroy(g);
            touching.Clear();
        }

        // One frame with these keys held and pressed: Start where due, FixedUpdate, the physics step, Update.
        public static void Step(params KeyCode[] keys)
        {
            Input.down = keys;
            Send("Start");
            Send("FixedUpdate");
            Simulate(Time.fixedDeltaTime);
            Send("Update");
            Time.time += Time.fixedDeltaTime;
            Input.down = new KeyCode[0];
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
            {
                if (b == null || (message == "Start") == b.started) continue;
                b.started = true;
                b.Call(message);
            }
        }

        // Moves each body by its velocity, then tells each trigger which colliders its path passed within reach of, nearest first.
        static void Simulate(float dt)
        {
            // Velocity alone moves a body: gravity, drag and angular velocity are not applied,
            // unlike Unity, where a body with useGravity falls.
            foreach (Rigidbody rb in Live<Rigidbody>().Where(rb => !rb.isKinematic)) rb.transform.position += rb.velocity * dt;
            List<Collider> colliders = Live<Collider>();
            var contacts = new List<(float, Collider, Collider)>();
            foreach (Collider a in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider b in colliders.Where(c => c.gameObject != a.gameObject && !touching.Contains((a, c))))
                {
                    Vector3 start = Before(a, dt) - Before(b, dt), path = a.transform.position - b.transform.position - start;
                    float t = path.sqrMagnitude > 0 ? Math.Max(0, Math.Min(1, -Vector3.Dot(start, path) / path.sqrMagnitude)) : 0;
                    if ((start + path * t).magnitude <= a.Reach + b.Reach) contacts.Add((t, a, b));
                }
            }
            foreach (var (_, a, b) in contacts.OrderBy(c => c.Item1))
            {
                // A pair is reported once and never again until Clear, and only to the trigger's
                // object; Unity reports a new OnTriggerEnter after each exit, to both objects, and
                // also sends OnTriggerStay and OnTriggerExit.
                if (a == null || b == null || !touching.Add((a, b))) continue;
                foreach (MonoBehaviour m in a.gameObject.GetComponentsInChildren<MonoBehaviour>()) m.Call("OnTriggerEnter", b);
            }
        }

        static Vector3 Before(Collider c, float dt)
        {
            Rigidbody rb = c.attachedRigidbody;
            return rb == null || rb.isKinematic ? c.transform.position : c.transform.position - rb.velocity * dt;
        }
    }
}
