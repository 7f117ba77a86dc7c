// Stand-ins for the game's rendering services: icon and effect pools, the map camera, sound and
// the resource loader. They draw and play nothing; they keep what they would show.
using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    public class RenderPool
    {
        public static RenderPool Instance { get; private set; }
        public readonly Dictionary<int, string> Icons = new Dictionary<int, string>();

        public RenderPool()
        {
            Instance = this;
        }

        public void AddUIIcon(int key, string icon) => Icons[key] = icon;
        public void RemoveALLUIIcon() => Icons.Clear();
    }

    public class EffectPool
    {
        public static EffectPool Instance { get; private set; }
        public readonly List<int> Played = new List<int>();

        public EffectPool()
        {
            Instance = this;
        }

        public GameObject GetEffect(int id, Vector3 pos, float scale = 1f)
        {
            Played.Add(id);
            var obj = new GameObject("Effect" + id);
            obj.transform.position = pos;
            return obj;
        }
    }

    public class MapCamera
    {
        public static MapCamera Instance { get; private set; }
        public Thing LockThing { get; private set; }
        public Vector3? DrawRectBegin;

        public MapCamera()
        {
            Instance = this;
        }

        public void LockAtThing(Thing t) => LockThing = t;
    }

    public class GameWatch
    {
        public static GameWatch Instance { get; private set; }
        public string LastSound;

        public GameWatch()
        {
            Instance = this;
        }

        public void PlaySound(Vector3 pos, string name) => LastSound = name;
    }

    public class ResourceLoader
    {
        public static ResourceLoader Inst { get; private set; }

        public ResourceLoader()
        {
            Inst = this;
        }

        public GameObject NewGameObject(string path) => Object.Instantiate(Resources.Load(path)) as GameObject;

        public static void Destroy(Object obj) => Object.Destroy(obj);
    }
}
