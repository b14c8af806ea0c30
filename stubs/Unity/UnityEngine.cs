// Stand-in for Unity's UnityEngine namespace: only what the project, Escena and the tests use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        string nm = "";
        internal bool destroyed;

        public virtual string name { get => nm; set => nm = value; }

        static bool Nulo(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object x, Object y) => Nulo(x) ? Nulo(y) : !Nulo(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object o) => (o == null || o is Object) && this == (Object)o;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (obj is object) EngineHost.porDestruir.Add(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var mapa = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copia = EngineHost.Clonar(src, mapa);
            copia.name = src.name + "(Clone)";
            foreach (var kv in mapa)
                if (kv.Key is Component c) EngineHost.CopiarCampos(c, (Component)kv.Value, mapa);
            copia.transform.SetParent(parent, false);
            return (T)mapa[original];
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
    }

    public class Transform : Component
    {
        internal Transform padre;
        internal readonly List<Transform> hijos = new List<Transform>();

        public Transform parent { get => padre; set => SetParent(value); }
        public int childCount => hijos.Count;
        public Transform GetChild(int index) => hijos[index];

        /// <summary>
        /// This stub ignores worldPositionStays; Unity uses it to keep the world position, rotation
        /// and scale when the parent changes.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (!ReferenceEquals(padre, p))
            {
                padre?.hijos.Remove(this);
                padre = p;
                p?.hijos.Add(this);
            }
            EngineHost.Refrescar(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta;
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool activo = true;
        readonly RectTransform tr;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every object gets a RectTransform in this stub; Unity gives a new GameObject a plain
            // Transform.
            tr = new RectTransform { go = this };
            comps.Add(tr);
            EngineHost.todos.Add(this);
        }

        public Transform transform => tr;
        public bool activeSelf => activo;
        public bool activeInHierarchy => activo && (tr.padre is null || tr.padre.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activo == value) return;
            activo = value;
            EngineHost.Activando(() => EngineHost.Refrescar(this));
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return tr;
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            comps.Add(c);
            if (c is MonoBehaviour b)
            {
                EngineHost.conductas.Add(b);
                EngineHost.Rellenar(b);
                EngineHost.Activando(() => EngineHost.Sincronizar(b));
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps)
                if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Juntar(this, includeInactive, l);
            return l.ToArray();
        }

        static void Juntar<T>(GameObject g, bool inactivos, List<T> l)
        {
            if (!inactivos && !g.activeInHierarchy) return;
            foreach (var c in g.comps)
                if (c is T t && !c.destroyed) l.Add(t);
            foreach (var h in g.tr.hijos) Juntar(h.go, inactivos, l);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool despierto, activado, iniciado;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            if (EngineHost.activando > 0) EngineHost.diferidas.Add(routine);
            else Correr(routine);
            return new Coroutine();
        }

        // Una rutina iniciada mientras otra corre (p. ej. desde el evento de su respuesta) corre después de ella, como en Unity.
        internal static void Correr(IEnumerator r)
        {
            EngineHost.Activando(() =>
            {
                try
                {
                    Avanzar(r);
                }
                catch (Exception e)
                {
                    EngineHost.LogException(e);
                }
            });
        }

        /// <summary>
        /// Runs the routine to its end in one call, stepping into nested enumerators and skipping
        /// any other yielded value; Unity resumes after each yield on later frames and waits on
        /// yielded instructions such as a web request operation.
        /// </summary>
        static void Avanzar(IEnumerator r)
        {
            while (r.MoveNext())
                if (r.Current is IEnumerator anidada) Avanzar(anidada);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var s = (T)Activator.CreateInstance(typeof(T), true);
            EngineHost.assets.Add(s);
            EngineHost.Llamar(s, "Awake");
            EngineHost.Llamar(s, "OnEnable");
            return s;
        }
    }

    public sealed class Coroutine { }
    public class Sprite : Object { }

    public static class Debug
    {
        /// <summary>
        /// These write to standard output; Unity sends messages to its Console window and log file.
        /// </summary>
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.Out.WriteLine("WARNING: " + (message ?? "Null"));
        public static void LogError(object message) => Console.Out.WriteLine("ERROR: " + (message ?? "Null"));
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // The path comes from an environment variable or a temp subfolder and is created
                // on every read; Unity derives it from the company and product names.
                var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "RalreTroPOS");
                Directory.CreateDirectory(p);
                return p;
            }
        }
    }

    public static class PlayerPrefs
    {
        static string Archivo => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, int> Leer() => File.Exists(Archivo)
            ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(Archivo))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => Leer().TryGetValue(key, out var v) ? v : defaultValue;

        /// <summary>
        /// The file is read and rewritten on every call; Unity keeps changes in memory until
        /// PlayerPrefs.Save runs or the application quits.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            var d = Leer();
            d[key] = value;
            File.WriteAllText(Archivo, JsonConvert.SerializeObject(d));
        }
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
        public static int width { get; private set; }
        public static int height { get; private set; }

        /// <summary>
        /// Width, height and fullScreen change at once in this stub; in Unity the switch happens
        /// after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        public static int Clamp(int value, int min, int max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => EngineHost.teclas.Contains(key);
    }

    public enum KeyCode
    {
        Tab = 9, Return = 13, Delete = 127,
        KeypadEnter = 271, PageUp = 280, PageDown = 281
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
    }
}

namespace UnityEngine.EventSystems
{
    internal class Vacio { }
}

namespace UnityEngine.SceneManagement
{
    internal class Vacio { }
}
