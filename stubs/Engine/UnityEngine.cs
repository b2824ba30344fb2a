// Stand-in for the Unity engine (a plain stand-in, not Unity): the objects, components, coroutines, maths
// and the one player-loop call (Engine.Advance) that the game's scripts, the start and the tests use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        /// <summary>
        /// A zero vector gives NaN here, whereas Unity's normalized returns the zero vector when
        /// the length is too small.
        /// </summary>
        public Vector2 normalized => this / magnitude;

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    /// <summary>
    /// No alpha channel here, unlike Unity's Color, where white and red both have an alpha of 1.
    /// </summary>
    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public static Color white => new Color { r = 1, g = 1, b = 1 };
        public static Color red => new Color { r = 1 };
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float realtimeSinceStartup;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here; Unity reports the actual screen or window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Debug
    {
        public static void Log(object message, object context = null) => Console.WriteLine(message);
        public static void LogError(object message, object context = null) => Console.WriteLine("Error: " + message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public class GameObject
    {
        public string name;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform;
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // A Transform takes the place of the one the object had. Awake runs now on an active object.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            if (component is Transform t)
            {
                components.Remove(transform);
                Engine.components.Remove(transform);
                transform = t;
            }
            components.Add(component);
            Engine.components.Add(component);
            if (activeSelf && component is MonoBehaviour behaviour)
                behaviour.Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>
        /// Activating only wakes components here; Unity also calls OnEnable on activation and
        /// OnDisable on deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
                foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
                    behaviour.Wake();
        }

        // Calls the named method, of any visibility, on each MonoBehaviour, with the value if it takes one
        public void SendMessage(string methodName, object value = null)
        {
            // A name that no component has is silently ignored here, while Unity's SendMessage
            // logs an error by default when nothing receives it.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, MonoBehaviour.Flags);
                method?.Invoke(behaviour, method.GetParameters().Length == 1 ? new[] { value } : null);
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions;
        internal bool started;
        bool awoken;

        internal void Call(string methodName) => GetType().GetMethod(methodName, Flags)?.Invoke(this, null);

        internal void Wake()
        {
            if (awoken)
                return;
            awoken = true;
            Call("Awake");
        }

        /// <summary>
        /// Coroutines here are not tied to the behaviour: deactivating its object does not stop
        /// them, as it does in Unity, and one can start on an inactive object, which Unity refuses.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(routine);

        public void StopCoroutine(Coroutine routine) => routine.done = true;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        internal float seconds;
        public WaitForSecondsRealtime(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        public bool isDone;
    }

    // Runs its first step at once, then a step a frame once what it yielded is over
    public class Coroutine
    {
        internal bool done;
        IEnumerator routine;
        Func<bool> waiting;

        internal static Coroutine Start(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal void Step()
        {
            if (done || (waiting != null && !waiting()))
                return;
            if (!routine.MoveNext())
            {
                done = true;
                return;
            }
            switch (routine.Current)
            {
                case WaitForSeconds wait:
                    float until = Time.time + wait.seconds - 0.0001f;
                    waiting = () => Time.time >= until;
                    break;
                case WaitForSecondsRealtime wait:
                    float realUntil = Time.realtimeSinceStartup + wait.seconds - 0.0001f;
                    waiting = () => Time.realtimeSinceStartup >= realUntil;
                    break;
                case IEnumerator nested:
                    Coroutine inner = Start(nested);
                    waiting = () => inner.done;
                    break;
                case Coroutine other:
                    waiting = () => other.done;
                    break;
                case AsyncOperation operation:
                    waiting = () => operation.isDone;
                    break;
                default:
                    waiting = null;
                    break;
            }
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;

        public static Camera main => Engine.components.OfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));

        // Orthographic: the screen's height spans twice orthographicSize world units
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = orthographicSize * 2 / Screen.height;
            Vector3 at = transform.position;
            return new Vector3(at.x + (position.x - Screen.width / 2f) * unitsPerPixel, at.y + (position.y - Screen.height / 2f) * unitsPerPixel, at.z + position.z);
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    public class Sprite
    {
        public string name;
    }

    public class Collider2D : Component
    {
    }

    // The only physics: velocity moves the object each frame and fades by drag. No collisions.
    public class Rigidbody2D : Component
    {
        /// <summary>
        /// There is no gravity here, while a Unity Rigidbody2D falls under a gravity scale of 1 by
        /// default.
        /// </summary>
        public Vector2 velocity;
        public float drag;

        internal void Step(float deltaTime)
        {
            transform.position += (Vector3)(velocity * deltaTime);
            velocity = velocity * (1 / (1 + drag * deltaTime));
        }
    }

    // Stand-in only: Unity's player loop. Advance runs frames of the given length at once; nothing
    // waits on the wall clock. Clear drops every object, as loading another scene would.
    public static class Engine
    {
        internal static List<Component> components = new List<Component>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();

        public static void Clear()
        {
            components.Clear();
            coroutines.Clear();
        }

        public static void Advance(float seconds, float frameLength = 0.02f)
        {
            for (int frame = Math.Max(1, (int)MathF.Round(seconds / frameLength)); frame > 0; frame--)
            {
                Time.deltaTime = Time.unscaledDeltaTime = frameLength;
                Time.time += frameLength;
                Time.realtimeSinceStartup += frameLength;
                Component[] live = components.Where(c => c.gameObject.activeSelf).ToArray();
                foreach (MonoBehaviour behaviour in live.OfType<MonoBehaviour>().Where(b => !b.started))
                    Safely(() =>
                    {
                        behaviour.started = true;
                        behaviour.Call("Start");
                    });
                foreach (MonoBehaviour behaviour in live.OfType<MonoBehaviour>())
                    Safely(() => behaviour.Call("Update"));
                // Bodies move after Update here; in Unity's player loop the physics step comes
                // before Update.
                foreach (Rigidbody2D body in live.OfType<Rigidbody2D>())
                    body.Step(frameLength);
                foreach (Coroutine coroutine in coroutines.ToArray())
                    Safely(coroutine.Step);
                coroutines.RemoveAll(c => c.done);
            }
        }

        static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Only logs here; Unity replaces the current scene and destroys its objects.
        /// </summary>
        public static void LoadScene(string sceneName) => Debug.Log($"Loading scene {sceneName}");
    }
}
