using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    // The map grid. Cell (x, y) covers [x, x+1) x [y, y+1) in world units; its key is
    // y * Width + x + 1, so key 0 is no cell.
    public class GridMgr
    {
        public static GridMgr Inst { get; private set; }
        public readonly int Width;
        public readonly int Height;

        public GridMgr(int width, int height)
        {
            Width = width;
            Height = height;
            Inst = this;
        }

        public bool KeyVaild(int key)
        {
            return key >= 1 && key <= Width * Height;
        }

        public int GetKey(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                return 0;
            return y * Width + x + 1;
        }

        public int[] Key2P(int key)
        {
            return new int[] { (key - 1) % Width, (key - 1) / Width };
        }

        public int GetGrid(int key, g_emGridDir dir)
        {
            int[] p = Key2P(key);
            return GetKey(p[0], p[1] + (dir == g_emGridDir.Up ? 1 : -1));
        }

        // Off the map: 0 when check is set, else the nearest edge cell.
        public int Postion2Key(Vector3 pos, bool check = true)
        {
            int x = (int)System.Math.Floor(pos.x);
            int y = (int)System.Math.Floor(pos.y);
            if (!check)
            {
                x = System.Math.Clamp(x, 0, Width - 1);
                y = System.Math.Clamp(y, 0, Height - 1);
            }
            return GetKey(x, y);
        }

        public Vector3 Grid2Postion(int key)
        {
            int[] p = Key2P(key);
            return new Vector3(p[0], p[1], 0);
        }

        // The cells of the rectangle spanned by two points, within the map.
        public List<int> GetRectGrid(Vector3 p1, Vector3 p2)
        {
            var list = new List<int>();
            int x1 = (int)System.Math.Floor(Mathf.Min(p1.x, p2.x));
            int x2 = (int)System.Math.Floor(Mathf.Max(p1.x, p2.x));
            int y1 = (int)System.Math.Floor(Mathf.Min(p1.y, p2.y));
            int y2 = (int)System.Math.Floor(Mathf.Max(p1.y, p2.y));
            for (int y = y1; y <= y2; y++)
                for (int x = x1; x <= x2; x++)
                    if (GetKey(x, y) > 0)
                        list.Add(GetKey(x, y));
            return list;
        }

        public int sqrDistance(int key1, int key2)
        {
            int[] a = Key2P(key1);
            int[] b = Key2P(key2);
            return (a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]);
        }
    }
}
