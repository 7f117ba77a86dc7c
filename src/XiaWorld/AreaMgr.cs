/*
 * Keeps the map's zones in a list; CheckArea returns the first zone of the given kind that
 * contains a cell key, or null when none does, so overlapping zones resolve by list order.
 */
using System.Collections.Generic;

namespace XiaWorld
{
    // A zone drawn on the map: Plant, DisciplePlant, Room or Storage.
    public class AreaBase
    {
        public string Kind;
        public string Name;
        public HashSet<int> Keys = new HashSet<int>();
    }

    public class AreaMgr
    {
        public static AreaMgr Instance { get; private set; }
        public readonly List<AreaBase> Areas = new List<AreaBase>();

        public AreaMgr()
        {
            Instance = this;
        }

        public AreaBase CheckArea(int key, string kind)
        {
            return Areas.Find(a => a.Kind == kind && a.Keys.Contains(key));
        }
    }
}
