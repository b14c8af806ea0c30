// Stand-in for Unity's player loop: frames, lifecycle, deferred Destroy, Instantiate copies and key presses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> todos = new List<GameObject>();
        internal static readonly List<MonoBehaviour> conductas = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> porIniciar = new List<MonoBehaviour>();
        internal static readonly List<Object> porDestruir = new List<Object>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        internal static readonly HashSet<KeyCode> teclas = new HashSet<KeyCode>();

        public static void Frame()
        {
            Iniciar();
            foreach (var b in conductas.ToArray())
                if (!b.destroyed && b.activado && b.iniciado) Llamar(b, "Update");
            while (porDestruir.Count > 0)
            {
                var l = porDestruir.ToArray();
                porDestruir.Clear();
                foreach (var o in l) Destruir(o);
            }
            teclas.Clear();
            diferidas.Clear();
        }

        public static void Press(KeyCode k) => teclas.Add(k);

        public static bool Click(Button b)
        {
            if (b == null || !b.gameObject.activeInHierarchy || !b.interactable) return false;
            try
            {
                b.onClick.Invoke();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return true;
        }

        public static void Reset()
        {
            foreach (var g in todos.ToArray())
                if (g.transform.parent is null) Destruir(g);
            foreach (var s in assets) s.destroyed = true;
            todos.Clear();
            conductas.Clear();
            porIniciar.Clear();
            porDestruir.Clear();
            assets.Clear();
            teclas.Clear();
        }

        static void Iniciar()
        {
            for (int i = 0; i < porIniciar.Count; i++)
            {
                var b = porIniciar[i];
                if (!b.destroyed && b.activado && !b.iniciado)
                {
                    b.iniciado = true;
                    Llamar(b, "Start");
                }
            }
            porIniciar.Clear();
        }

        // Una rutina iniciada durante una acción (una activación: Awake, OnEnable y luego Start de lo activado;
        // o el despacho de un UnityEvent) corre al terminar esa acción: como en Unity, la respuesta de la red
        // llega frames después.
        internal static int activando;
        internal static readonly List<IEnumerator> diferidas = new List<IEnumerator>();

        internal static void Activando(Action a)
        {
            activando++;
            try
            {
                a();
            }
            finally
            {
                activando--;
            }
            while (activando == 0 && porIniciar.Count > 0)
            {
                Activando(Iniciar);
            }
            while (activando == 0 && diferidas.Count > 0)
            {
                var r = diferidas[0];
                diferidas.RemoveAt(0);
                MonoBehaviour.Correr(r);
            }
        }

        internal static void LogException(Exception e) => Console.Error.WriteLine(e);

        static readonly Dictionary<(Type, string), MethodInfo> metodos = new Dictionary<(Type, string), MethodInfo>();

        // Busca el mensaje (Awake, Start...) en las clases del proyecto, público o privado, como Unity.
        internal static void Llamar(Object o, string nombre)
        {
            var t = o.GetType();
            if (!metodos.TryGetValue((t, nombre), out var m))
            {
                for (var k = t; m == null && k != null && k.Assembly != typeof(Object).Assembly; k = k.BaseType)
                    m = k.GetMethod(nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                metodos[(t, nombre)] = m;
            }
            if (m == null) return;
            try
            {
                // Unity runs only some messages, such as Start, as coroutines when they return
                // IEnumerator and refuses an Awake that does. This stub starts a coroutine for any
                // message that returns one.
                if (m.Invoke(o, null) is IEnumerator rutina && o is MonoBehaviour mb) mb.StartCoroutine(rutina);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        internal static void Sincronizar(MonoBehaviour b)
        {
            if (!b.destroyed && b.gameObject.activeInHierarchy && !b.despierto)
            {
                b.despierto = true;
                Llamar(b, "Awake");
            }
            bool activo = !b.destroyed && b.gameObject.activeInHierarchy;
            if (activo && !b.activado)
            {
                b.activado = true;
                Llamar(b, "OnEnable");
                if (!b.iniciado && !porIniciar.Contains(b)) porIniciar.Add(b);
            }
            else if (!activo && b.activado)
            {
                b.activado = false;
                Llamar(b, "OnDisable");
            }
        }

        internal static void Refrescar(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour b) Sincronizar(b);
            foreach (var h in g.transform.hijos.ToArray()) Refrescar(h.gameObject);
        }

        static void Arbol(GameObject g, List<GameObject> l)
        {
            l.Add(g);
            foreach (var h in g.transform.hijos) Arbol(h.gameObject, l);
        }

        static void Destruir(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                var arbol = new List<GameObject>();
                Arbol(g, arbol);
                var bs = arbol.SelectMany(x => x.comps).OfType<MonoBehaviour>().ToList();
                foreach (var b in bs)
                    if (b.activado) { b.activado = false; Llamar(b, "OnDisable"); }
                foreach (var b in bs)
                    if (b.despierto) Llamar(b, "OnDestroy");
                foreach (var x in arbol)
                {
                    x.destroyed = true;
                    foreach (var c in x.comps) c.destroyed = true;
                    todos.Remove(x);
                }
                foreach (var b in bs) conductas.Remove(b);
                g.transform.padre?.hijos.Remove(g.transform);
            }
            else if (o is Transform)
                Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.activado) { b.activado = false; Llamar(b, "OnDisable"); }
                    if (b.despierto) Llamar(b, "OnDestroy");
                    conductas.Remove(b);
                }
                c.destroyed = true;
                c.gameObject.comps.Remove(c);
            }
            else o.destroyed = true;
        }

        static readonly Dictionary<Type, FieldInfo[]> campos = new Dictionary<Type, FieldInfo[]>();

        // Campos serializados como los ve Unity: públicos o [SerializeField], hasta MonoBehaviour.
        static FieldInfo[] Campos(Type t)
        {
            if (campos.TryGetValue(t, out var r)) return r;
            var l = new List<FieldInfo>();
            // Unity skips a field whose plain class type lacks [Serializable]; Serializable here
            // does not check that attribute, so such fields are copied too.
            for (var k = t; k != typeof(MonoBehaviour) && k != typeof(Component) && k != null; k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        l.Add(f);
            return campos[t] = l.ToArray();
        }

        static bool Serializable(Type t) => !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
            && !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>));

        static readonly Type[] rellenables =
        {
            typeof(TMP_Text), typeof(TextMeshProUGUI), typeof(TMP_InputField), typeof(TMP_Dropdown), typeof(Button),
            typeof(Toggle), typeof(Image), typeof(HorizontalLayoutGroup), typeof(Transform), typeof(RectTransform), typeof(GameObject)
        };

        // Como la escena: cada campo nulo de tipo del motor recibe un hijo nuevo con ese componente.
        internal static void Rellenar(MonoBehaviour b)
        {
            // Unity leaves an unassigned serialized reference null. This stub instead gives each
            // null field whose type is in rellenables a new child GameObject named after the
            // field, with the matching component (TextMeshProUGUI for a TMP_Text field) or the
            // child itself or its transform.
            foreach (var f in Campos(b.GetType()))
            {
                var t = f.FieldType;
                if (!rellenables.Contains(t) || f.GetValue(b) is object) continue;
                var hijo = new GameObject(f.Name);
                hijo.transform.SetParent(b.transform, false);
                f.SetValue(b, t == typeof(GameObject) ? hijo
                    : typeof(Transform).IsAssignableFrom(t) ? hijo.transform
                    : (object)hijo.AddComponent(t == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : t));
            }
        }

        internal static GameObject Clonar(GameObject src, Dictionary<Object, Object> mapa)
        {
            var g = new GameObject(src.name) { activo = src.activo };
            mapa[src] = g;
            mapa[src.transform] = g.transform;
            foreach (var c in src.comps)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.comps.Add(n);
                mapa[c] = n;
                if (n is MonoBehaviour b) conductas.Add(b);
            }
            foreach (var h in src.transform.hijos)
            {
                var ch = Clonar(h.gameObject, mapa).transform;
                ch.padre = g.transform;
                g.transform.hijos.Add(ch);
            }
            return g;
        }

        internal static void CopiarCampos(Component src, Component dst, Dictionary<Object, Object> mapa)
        {
            foreach (var f in Campos(src.GetType()))
                if (!typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                    f.SetValue(dst, Remapear(f.GetValue(src), mapa));
        }

        static object Remapear(object v, Dictionary<Object, Object> mapa)
        {
            if (v is Object o) return mapa.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Remapear(a.GetValue(i), mapa), i);
                return n;
            }
            if (v is IList l)
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) n.Add(Remapear(x, mapa));
                return n;
            }
            // Unity's Instantiate never shares a plain class object between original and copy.
            // Here such a value, and any such element of a copied array or list, is the same
            // instance in both, and only Object references are redirected through mapa.
            return v;
        }
    }
}
