// Stand-in for the Unity engine, its UI, events and event system: only the members that the
// scripts call, so that they build and run outside Unity. PlayerLoop.RunFrame is the host's side,
// which runs one frame (Start, Update, then the coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using StbImageSharp;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Clones the whole hierarchy with its components.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null) => original.Clone(parent);

        /// <summary>Removes the object with its children from the scene.</summary>
        public static void Destroy(Object obj)
        {
            // Unity's Destroy removes the object at the end of the frame and also works on
            // components; this stub acts at once and ignores anything but a GameObject.
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null);
                gameObject.Remove();
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform; this stub gives every object a
            // RectTransform.
            transform = AddComponent<RectTransform>();
            all.Add(this);
        }

        /// <summary>
        /// Unity calls OnEnable or OnDisable when this changes; this stub only sets the flag.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Unity's GetComponentInChildren skips inactive objects by default; this stub searches
        /// inactive ones too.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();

        /// <summary>Like Unity's, finds only objects that are active in the hierarchy.</summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name) { tag = tag, active = active };
            clone.components.Clear();
            clone.components.AddRange(components.Select(c => c.CloneTo(clone)));
            clone.transform = clone.GetComponent<Transform>();
            clone.transform.SetParent(parent);
            foreach (var child in transform.children)
                child.gameObject.Clone(clone.transform);
            return clone;
        }

        internal void Remove()
        {
            all.Remove(this);
            foreach (var child in transform.children)
                child.gameObject.Remove();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();

        internal virtual Component CloneTo(GameObject owner)
        {
            // This is a shallow copy: fields that point at other objects of the hierarchy still
            // point at the original's, whereas Unity's Instantiate redirects them to the clones.
            var clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            return clone;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        internal override Component CloneTo(GameObject owner)
        {
            var clone = (Transform)base.CloneTo(owner);
            clone.children = new List<Transform>();
            clone.parent = null;
            return clone;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Step(routine);
    }

    /// <summary>The host's side: what the engine does in each frame.</summary>
    public static class PlayerLoop
    {
        static float time;
        static int frame;
        static readonly List<(IEnumerator routine, float wake, int frame)> routines = new List<(IEnumerator, float, int)>();

        /// <summary>
        /// Calls Start once on each behaviour active in the hierarchy, then Update, then resumes the
        /// coroutines that are due: WaitForSeconds after that much frame time, anything else next frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            time += deltaTime;
            frame++;
            var live = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in live)
                Call(behaviour, "Update");
            foreach (var due in routines.Where(r => r.frame < frame && r.wake <= time).ToList())
            {
                routines.Remove(due);
                Step(due.routine);
            }
        }

        internal static void Step(IEnumerator routine)
        {
            // Here anything other than WaitForSeconds, WaitForEndOfFrame included, resumes in the
            // next frame; Unity resumes WaitForEndOfFrame at the end of the same frame.
            if (routine.MoveNext())
                routines.Add((routine, time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0), frame));
        }

        static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y;
        public Vector3(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
    }

    public class Font : Object { }

    /// <summary>Downloads a file:// or http:// address and decodes the picture.</summary>
    public class WWW
    {
        public readonly Texture2D texture;

        /// <summary>
        /// Unity's WWW downloads in the background; this stub reads or downloads the whole file in
        /// the constructor and blocks until done.
        /// </summary>
        public WWW(string url)
        {
            var uri = new Uri(url);
            byte[] bytes;
            if (uri.IsFile)
                bytes = File.ReadAllBytes(uri.LocalPath);
            else
                using (var http = new HttpClient())
                    bytes = http.GetByteArrayAsync(uri).Result;
            var image = ImageResult.FromMemory(bytes);
            texture = new Texture2D { name = Path.GetFileName(uri.LocalPath), width = image.Width, height = image.Height };
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
        public Color32 color;
        public int fontSize;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();

        /// <summary>A clone gets its own onClick.</summary>
        internal override Component CloneTo(GameObject owner)
        {
            var clone = (Button)base.CloneTo(owner);
            clone.onClick = new UnityEvent();
            return clone;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }
        public EventSystem() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

// Named only by a using; a namespace needs a type to exist.
namespace UnityEngine.SceneManagement
{
    internal static class Placeholder { }
}
