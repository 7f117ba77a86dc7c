// Stand-in for the game's map renderer: it draws nothing and keeps what it would draw (lines
// between things, tile overlays, lightning strikes) for the host to print and tests to read. Its
// fog reads the map's darkness.
using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    public class MapRender
    {
        public static MapRender Instance { get; private set; }
        public readonly LineView LineView = new LineView();
        public readonly FogView Fog = new FogView();
        public readonly Dictionary<g_emTileMapType, Dictionary<int, int>> Tiles = new Dictionary<g_emTileMapType, Dictionary<int, int>>();
        public int StrikeCount;

        public MapRender()
        {
            Instance = this;
        }

        public void SetTileData(g_emTileMapType type, int key, int layer, int tile)
        {
            if (!Tiles.ContainsKey(type))
                Tiles[type] = new Dictionary<int, int>();
            Tiles[type][key] = tile;
        }

        public void CleanTileData(g_emTileMapType type) => Tiles.Remove(type);

        public void Strike(Vector3 from, Vector3 to, int count, float width) => StrikeCount += count;
    }

    public class LineView
    {
        // line id -> the things it joins: begin, then target once linked
        public readonly Dictionary<int, Thing[]> Lines = new Dictionary<int, Thing[]>();

        public void SetLineBegin(int id, Thing begin) => Lines[id] = new Thing[] { begin, null };

        public void LinkTarget(Thing target, int id)
        {
            if (Lines.TryGetValue(id, out var line))
                line[1] = target;
        }

        // Without points the line is cleared.
        public void SetLine(int id) => Lines.Remove(id);
    }

    public class FogView
    {
        public bool IsInDrak(int key) => World.Instance.map.IsInDark(key);
        public bool IsInDrak(Vector3 pos) => IsInDrak(GridMgr.Inst.Postion2Key(pos));
    }
}
