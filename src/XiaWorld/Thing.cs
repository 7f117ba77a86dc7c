/*
 * Thing is the base of every map object. It holds its def, hp, cell key and map. Init copies hp
 * from the def, and ReduceDamage lowers hp, clamping at 0. OnPutDown and OnPickUp add and remove
 * the thing in the map's list and pass the event on to any fight body. ItemThing adds usability
 * and, for defs with artifact data, a FabaoData whose properties are read from that def.
 */
using UnityEngine;
using XiaWorld.Fight;

namespace XiaWorld
{
    // Anything that can lie on the map. Key is its grid cell; 0 means none.
    public class Thing
    {
        public int ID;
        public string Name;
        public ThingDef def;
        public float Hp;
        public bool IsHide;
        public int Key { get; protected set; }
        public Map map { get; private set; }
        /// <summary>
        /// ThingMgr.RemoveThing sets this to false.
        /// </summary>
        public bool IsValid { get; internal set; } = true;
        /// <summary>
        /// True between OnPutDown and OnPickUp, while the thing is in the map's list.
        /// </summary>
        public bool AtG { get; private set; }
        public float LingV { get; private set; }
        public FightBody FightBody { get; protected set; }

        public virtual g_emThingType ThingType => g_emThingType.None;
        public virtual bool IsDeath => false;
        public Vector3 Pos => GridMgr.Inst.Grid2Postion(Key);
        public Vector3 ViewPos => Pos;
        public AreaBase AtRoom => AreaMgr.Instance.CheckArea(Key, "Room");
        /// <summary>
        /// Things with no fight body count as Player camp. Among the types shown, only Npc sets a
        /// fight body.
        /// </summary>
        public g_emFightCamp Camp => FightBody != null ? FightBody.Camp : g_emFightCamp.Player;

        public virtual void Init(ThingDef d, int id)
        {
            def = d;
            ID = id;
            // The def's default hp is 100.
            Hp = d.Hp;
        }

        public string GetName()
        {
            // An empty or null Name falls back to the def's name.
            return string.IsNullOrEmpty(Name) ? def.ThingName : Name;
        }

        public void AddLing(float v)
        {
            // Clamped at 0: 3 plus -5 gives 0.
            LingV = Mathf.Max(0, LingV + v);
        }

        // Lowers hp and tells whether the blow landed; nothing lands on a dead thing.
        public virtual bool ReduceDamage(float v, Npc from, g_emElementKind element = g_emElementKind.None)
        {
            if (IsDeath)
                return false;
            // 30 hp hit for 50 gives 0. The method returns true even for a blow of 0.
            Hp = Mathf.Max(0, Hp - v);
            return true;
        }

        public virtual void OnPutDown(int key, Map m)
        {
            Key = key;
            map = m;
            AtG = true;
            map.Things.All.Add(this);
            if (FightBody != null)
                FightBody.OnPutDown();
        }

        public virtual void OnPickUp()
        {
            AtG = false;
            // Map and Key keep their values after pick up. Only AtG and the map's list change.
            map.Things.All.Remove(this);
            if (FightBody != null)
                FightBody.OnPickUp();
        }
    }

    public class ItemThing : Thing
    {
        public FabaoData Fabao;
        public bool Actable = true;

        public override g_emThingType ThingType => g_emThingType.Item;
        public g_emElementKind ElementKind => def.Item.Element;
        public float AttackSpeed => def.Item.AttackSpeed;

        public override void Init(ThingDef d, int id)
        {
            base.Init(d, id);
            // Only defs with a Fabao table get artifact data. For other items Fabao stays null.
            if (d.Fabao != null)
                Fabao = new FabaoData { OitemDef = d };
        }

        public void SetActable(bool b)
        {
            Actable = b;
        }
    }

    // The flying-artifact side of an item: its properties come from the def it was made from.
    public class FabaoData
    {
        public ThingDef OitemDef;
        public bool IsFighting;

        public int TrailID => OitemDef.Item.TrailID;

        public float GetProperty(g_emFaBaoP p)
        {
            float v;
            // A property missing from the def reads as 0.
            return OitemDef.Fabao.TryGetValue(p, out v) ? v : 0;
        }
    }
}
