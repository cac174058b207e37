// A plain stand-in for the Unity engine, which is not rebuilt here: only the members that the game's
// scripts, the example and the tests call, and a frame step (Engine.Step) that calls Start, Update,
// OnCollisionEnter/Exit and coroutines as the engine would. Sound and animation are printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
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

        public static Vector3 down => new Vector3(0, -1, 0);
        public float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
    }

    public static class Time
    {
        internal static int frameCount;
        /// <summary>
        /// Fixed at 1/30 s, and time counts Step calls, unlike Unity, where both follow the real
        /// frame times.
        /// </summary>
        public static float deltaTime => 1f / 30f;
        public static float time => frameCount / 30f;
    }

    public class Object
    {
        /// <summary>
        /// A Component keeps its own name field here, left null, unlike Unity, where a component's
        /// name is its GameObject's name.
        /// </summary>
        public string name;

        public static GameObject Instantiate(GameObject original)
        {
            // The copy keeps the original's name, unlike Unity, which appends "(Clone)"; each
            // component is copied member by member, so its reference fields still point at the
            // original's objects.
            GameObject copy = new GameObject(original.name) { tag = original.tag };
            copy.components.Clear();
            foreach (Component part in original.components)
            {
                copy.Add((Component)part.MemberwiseClone());
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform => GetComponent<Transform>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            all.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component part)
        {
            part.gameObject = this;
            components.Add(part);
            return part;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        /// <summary>
        /// Read-only here, unlike Unity, where a component's tag can be set.
        /// </summary>
        public string tag => gameObject.tag;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal float Min(int axis) => transform.position[axis] - size[axis] / 2;
        internal float Max(int axis) => transform.position[axis] + size[axis] / 2;

        internal bool Overlaps(BoxCollider other)
        {
            return Enumerable.Range(0, 3).All(a => Min(a) < other.Max(a) && other.Min(a) < Max(a));
        }
    }

    public class Collision
    {
        public Transform transform { get; internal set; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public BoxCollider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest box that the ray meets, at any length.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float nearest = float.PositiveInfinity;
            foreach (BoxCollider box in Engine.Boxes())
            {
                float near = 0, far = float.PositiveInfinity;
                for (int a = 0; a < 3; a++)
                {
                    if (direction[a] == 0)
                    {
                        far = origin[a] < box.Min(a) || origin[a] > box.Max(a) ? -1 : far;
                        continue;
                    }
                    float t1 = (box.Min(a) - origin[a]) / direction[a], t2 = (box.Max(a) - origin[a]) / direction[a];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < nearest)
                {
                    nearest = near;
                    hit.collider = box;
                }
            }
            return hit.collider != null;
        }
    }

    /// <summary>
    /// Orthographic, looking along -x: screen x grows with world z, screen y with world y, 10 px a
    /// unit, the camera's own position at (400, 300); depth is measured along -x.
    /// </summary>
    public class Camera : Component
    {
        /// <summary>
        /// Picks the first camera in the scene whatever its tag, unlike Unity, which returns the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.all.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(400 + 10 * (p.z - c.z), 300 + 10 * (p.y - c.y), c.x - p.x);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x - s.z, c.y + (s.y - 300) / 10, c.z + (s.x - 400) / 10);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            return new Ray { origin = ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), direction = new Vector3(-1, 0, 0) };
        }
    }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>
    /// The host sets mouseButton, finger and mousePosition; a finger drives the mouse as the engine
    /// does by default, and touchCount stays 1 in the frame that the finger is lifted.
    /// </summary>
    public static class Input
    {
        public static bool mouseButton, finger;
        public static Vector3 mousePosition;
        static bool heldBefore, fingerBefore;
        static bool held => mouseButton || finger;
        public static int touchCount => finger || fingerBefore ? 1 : 0;

        /// <summary>
        /// The button number is ignored, so any button reads as the one held, unlike Unity, which
        /// tracks buttons 0, 1 and 2 apart.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => held && !heldBefore;
        public static bool GetMouseButtonUp(int button) => !held && heldBefore;
        /// <summary>
        /// The index is ignored and the position is the mouse's, unlike Unity, where each index has
        /// its own touch.
        /// </summary>
        public static Touch GetTouch(int index) => new Touch { position = new Vector2(mousePosition.x, mousePosition.y) };

        internal static void EndFrame()
        {
            heldBefore = held;
            fingerBefore = finger;
        }
    }

    /// <summary>
    /// Kept as key=value lines in a plain text file in the working directory.
    /// </summary>
    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.txt";

        static Dictionary<string, int> Load()
        {
            return !File.Exists(file) ? new Dictionary<string, int>()
                : File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));
        }

        public static int GetInt(string key) => Load().GetValueOrDefault(key);

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// A real HTTP GET, sent where .NET's proxy setting (http_proxy) sends it; error is null on a
    /// 2xx answer, else the status or the failure's message.
    /// </summary>
    public class WWW : IDisposable
    {
        readonly Task<string> request;

        public WWW(string url)
        {
            request = Get(url);
        }

        internal bool isDone => request.IsCompleted;
        public string error => request.Result;

        /// <summary>
        /// Nothing to release here: each request's client is disposed when it ends.
        /// </summary>
        public void Dispose()
        {
        }

        static async Task<string> Get(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    return response.IsSuccessStatusCode ? null : ((int)response.StatusCode).ToString();
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound " + clip.name);

        /// <summary>
        /// Empty here, unlike Unity, where Stop halts the source's clip; PlayOneShot only prints.
        /// </summary>
        public void Stop()
        {
        }
    }

    public class Animator : Component
    {
        public void SetTrigger(string name) => Console.WriteLine("trigger " + name);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Runs the coroutine to its first yield at once; the frame step resumes it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Returns nothing here, unlike Unity, which returns a Coroutine handle that
            // StopCoroutine can use.
            Engine.Resume(new Engine.Routine { body = routine });
        }
    }

    /// <summary>
    /// The host's side: Reset empties the scene, Step runs one frame of 1/30 s.
    /// </summary>
    public static class Engine
    {
        internal class Routine
        {
            public IEnumerator body;
            public float since;
        }

        static readonly List<Routine> routines = new List<Routine>();
        static readonly HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        public static void Reset()
        {
            GameObject.all.Clear();
            routines.Clear();
            touching.Clear();
            Time.frameCount = 0;
            Input.mouseButton = Input.finger = false;
            Input.EndFrame();
        }

        public static void Step()
        {
            Time.frameCount++;
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started).ToList())
            {
                b.started = true;
                Call(b, "Start");
            }
            Collide();
            foreach (MonoBehaviour b in Behaviours().ToList())
            {
                Call(b, "Update");
            }
            foreach (Routine r in routines.ToList())
            {
                object wait = r.body.Current;
                bool due = wait is WaitForSeconds w ? Time.time >= r.since + w.seconds - 0.0001f
                    : wait is WWW www ? www.isDone : true;
                if (due)
                {
                    routines.Remove(r);
                    Resume(r);
                }
            }
            Input.EndFrame();
        }

        internal static void Resume(Routine r)
        {
            if (r.body.MoveNext())
            {
                r.since = Time.time;
                routines.Add(r);
            }
        }

        internal static List<BoxCollider> Boxes()
        {
            return GameObject.all.Where(o => o.activeSelf).Select(o => o.GetComponent<BoxCollider>()).Where(c => c != null).ToList();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return GameObject.all.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>());
        }

        /// <summary>
        /// Sends OnCollisionEnter and OnCollisionExit to both objects when two boxes start or stop
        /// overlapping.
        /// </summary>
        static void Collide()
        {
            List<BoxCollider> boxes = Boxes();
            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int k = i + 1; k < boxes.Count; k++)
                {
                    // Any two active boxes count, unlike Unity, which sends collision messages
                    // only when at least one of them has a Rigidbody.
                    if (boxes[i].Overlaps(boxes[k]))
                    {
                        now.Add((boxes[i], boxes[k]));
                    }
                }
            }
            foreach ((BoxCollider a, BoxCollider b) in now.Except(touching).ToList())
            {
                Tell(a, b, "OnCollisionEnter");
                Tell(b, a, "OnCollisionEnter");
            }
            foreach ((BoxCollider a, BoxCollider b) in touching.Except(now).ToList())
            {
                Tell(a, b, "OnCollisionExit");
                Tell(b, a, "OnCollisionExit");
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Tell(BoxCollider self, BoxCollider other, string method)
        {
            foreach (MonoBehaviour b in self.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Call(b, method, new Collision { transform = other.transform });
            }
        }

        static void Call(MonoBehaviour b, string method, params object[] args)
        {
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
