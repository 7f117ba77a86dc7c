using System.Collections.Generic;
using System.Linq;

namespace XiaWorld
{
    // Every thing by ID, and the defs they are made from.
    public class ThingMgr
    {
        public static ThingMgr Instance { get; private set; }
        public readonly Dictionary<int, Thing> Things = new Dictionary<int, Thing>();
        private readonly Dictionary<string, ThingDef> defs;
        private readonly Dictionary<string, PhysicalLableDef> lables;
        private int maxid;

        public ThingMgr(List<ThingDef> thingdefs, List<PhysicalLableDef> lablelist)
        {
            Instance = this;
            defs = thingdefs.ToDictionary(d => d.Name);
            lables = lablelist.ToDictionary(l => l.Name);
        }

        public ThingDef GetDef(string name)
        {
            return defs[name];
        }

        public PhysicalLableDef GetPhysicalLable(string name)
        {
            PhysicalLableDef d;
            return lables.TryGetValue(name, out d) ? d : null;
        }

        // id 0 takes the next free ID.
        public Thing CreateThing(string defname, int id = 0)
        {
            ThingDef def = GetDef(defname);
            Thing t;
            switch (def.ThingType)
            {
                case g_emThingType.Npc: t = new Npc(); break;
                case g_emThingType.Item: t = new ItemThing(); break;
                case g_emThingType.Building: t = new BuildingThing(); break;
                default: t = new PlantThing(); break;
            }
            if (id == 0)
                id = maxid + 1;
            maxid = System.Math.Max(maxid, id);
            t.Init(def, id);
            Things[id] = t;
            return t;
        }

        public Thing FindThingByID(int id)
        {
            Thing t;
            return Things.TryGetValue(id, out t) ? t : null;
        }

        // Takes the thing off the map for good; drop is the caller's wish to leave its belongings,
        // which things here do not carry.
        public void RemoveThing(Thing t, bool drop)
        {
            if (t.AtG)
                t.OnPickUp();
            t.IsValid = false;
            Things.Remove(t.ID);
        }
    }
}
