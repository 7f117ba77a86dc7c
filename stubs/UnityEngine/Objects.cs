// Stand-in for the Unity engine's scene objects (UnityEngine): game objects with components, a
// 2D point hit test over the live box colliders, and Resources.Load over small prefab data files
// under Resources/ that name a prefab's components and their fields. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        protected bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static Object Instantiate(Object original)
        {
            // Only a Prefab from Resources.Load can be instantiated here, unlike Unity, which
            // clones any object. Each component type is looked up by its short name.
            var prefab = (Prefab)original;
            var go = new GameObject(prefab.name);
            foreach (var p in prefab.Components)
            {
                Type t = typeof(Object).Assembly.GetTypes().First(x => x.Name == p.Key);
                JsonConvert.PopulateObject(p.Value.ToString(), go.AddComponent(t));
            }
            return go;
        }

        public static void Destroy(Object o)
        {
            if (o is GameObject go)
            {
                foreach (var c in go.components)
                    Destroy(c);
            }
            if (o is Collider2D col)
                Physics2D.Colliders.Remove(col);
            // Takes effect at once, whereas Unity destroys the object at the end of the current
            // frame.
            o.destroyed = true;
        }
    }

    // A prefab read by Resources.Load: component type names with the fields to set on them.
    public class Prefab : Object
    {
        public JObject Components;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            c.gameObject = this;
            components.Add(c);
            if (c is Collider2D col)
                Physics2D.Colliders.Add(col);
            // Unity calls Awake when a component is added.
            t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return null;
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain field that ignores the parent, unlike Unity, where position is in world space
        /// and moves with the parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
        public Transform parent;

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public abstract class Collider2D : Component
    {
        public abstract bool OverlapPoint(Vector2 p);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset;
        public Vector2 size = new Vector2(1, 1);

        // Half-open box [min, max), so a point on a shared edge belongs to one box.
        public override bool OverlapPoint(Vector2 p)
        {
            float minx = transform.position.x + offset.x - size.x / 2;
            float miny = transform.position.y + offset.y - size.y / 2;
            return p.x >= minx && p.x < minx + size.x && p.y >= miny && p.y < miny + size.y;
        }
    }

    public static class Physics2D
    {
        internal static readonly List<Collider2D> Colliders = new List<Collider2D>();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            return Colliders.FirstOrDefault(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(point));
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file))
                return null;
            return new Prefab { name = Path.GetFileName(path), Components = JObject.Parse(File.ReadAllText(file)) };
        }
    }
}
