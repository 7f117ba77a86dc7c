using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XiaWorld
{
    public class Map
    {
        public readonly MapThings Things = new MapThings();
        public readonly MapTerrain Terrain = new MapTerrain();
        public readonly HashSet<int> Dark = new HashSet<int>();
        // cells nobody can walk through
        public readonly HashSet<int> Blocks = new HashSet<int>();

        public bool IsInDark(int key)
        {
            return Dark.Contains(key);
        }

        public bool CheckKeyVaild(int key)
        {
            return GridMgr.Inst.KeyVaild(key);
        }

        // Breadth-first search: the number of cells walked to the end (at least 1), 0 when no
        // path exists. TouchOnly ends next to the target. Flying passes over blocks; diagonal
        // allows the eight neighbours.
        public int CheckPath(int from, int to, g_emPathEndMode mode, bool fly = false, bool diagonal = false)
        {
            GridMgr grid = GridMgr.Inst;
            var steps = new Dictionary<int, int> { { from, 1 } };
            var open = new Queue<int>();
            open.Enqueue(from);
            int[] t = grid.Key2P(to);
            while (open.Count > 0)
            {
                int k = open.Dequeue();
                int[] p = grid.Key2P(k);
                int dx = Math.Abs(p[0] - t[0]);
                int dy = Math.Abs(p[1] - t[1]);
                if (k == to || (mode == g_emPathEndMode.TouchOnly && dx <= 1 && dy <= 1))
                    return steps[k];
                for (int x = -1; x <= 1; x++)
                    for (int y = -1; y <= 1; y++)
                    {
                        if ((x == 0 && y == 0) || (!diagonal && x != 0 && y != 0))
                            continue;
                        int n = grid.GetKey(p[0] + x, p[1] + y);
                        if (n == 0 || steps.ContainsKey(n) || (!fly && Blocks.Contains(n)))
                            continue;
                        steps[n] = steps[k] + 1;
                        open.Enqueue(n);
                    }
            }
            return 0;
        }

        // Lightning from a point in the sky onto a cell: it hurts the npc standing there.
        public void StrikePoint(int key, float damage, float width, Vector3 from)
        {
            MapRender.Instance.Strike(from, GridMgr.Inst.Grid2Postion(key), 1, width);
            Thing t = Things.GetThingAtGrid(key, g_emThingType.Npc);
            if (t != null)
                t.ReduceDamage(damage, null);
        }
    }

    public class MapThings
    {
        public readonly List<Thing> All = new List<Thing>();

        // Blueprints are not counted; GetVirtualBuildings gives them.
        public Thing GetThingAtGrid(int key, g_emThingType type)
        {
            return All.Find(t => t.Key == key && t.ThingType == type &&
                !(t is BuildingThing b && b.BuildingState == g_emBuildingState.Virtual));
        }

        public List<BuildingThing> GetVirtualBuildings(int key)
        {
            return All.OfType<BuildingThing>().Where(b => b.Key == key && b.BuildingState == g_emBuildingState.Virtual).ToList();
        }
    }

    public class MapTerrain
    {
        // A random cell around key that passes check: within 2 cells when near, else 5.
        public int RandomTerrain(int key, Func<int, bool> check, bool near)
        {
            int r = near ? 2 : 5;
            int[] p = GridMgr.Inst.Key2P(key);
            for (int i = 0; i < 20; i++)
            {
                int k = GridMgr.Inst.GetKey(p[0] + World.RandomRange(-r, r + 1), p[1] + World.RandomRange(-r, r + 1));
                if (k > 0 && (check == null || check(k)))
                    return k;
            }
            return key;
        }
    }
}
