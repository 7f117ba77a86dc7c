/*
 * Builds the whole game from two JSON files in the Data folder and then advances it frame by
 * frame. Awake reads Defs.json and World.json, constructs the managers that later code reaches
 * through their static Instance, and sets up the UI modes and windows. Only after that does it
 * fill the map with dark and blocked cells, areas and things, because that filling goes through
 * GridMgr, AreaMgr and ThingMgr. Update passes the same frame time to the world, the fight
 * manager, the UI logic and the main window, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using XiaWorld.Fight;

namespace XiaWorld
{
    // The game's entry, which Unity calls: Awake loads the defs and the world from Data/ and
    // creates the managers, windows and map modes; Update runs one frame.
    public class GameMain : MonoBehaviour
    {
        public static GameMain Instance { get; private set; }
        // artifacts lose no ling
        public bool GodFabao;

        private void Awake()
        {
            Instance = this;
            var defs = Load<DefData>("Defs.json");
            var data = Load<WorldData>("World.json");
            // GridMgr comes first because Rect and CreateThing turn coordinates into cell keys
            // through GridMgr.Inst.
            new GridMgr(data.Width, data.Height);
            new ThingMgr(defs.Things, defs.PhysicalLables);
            new FightMgr(defs.Skills, defs.Damages);
            new AreaMgr();
            new EventMgr();
            new ReplayMgr();
            new JobMgr();
            new MapRender();
            new RenderPool();
            new EffectPool();
            new MapCamera();
            new GameWatch();
            new ResourceLoader();
            var world = new World(data.Seed);
            new WorldMgr(world);
            // Selecting an npc locks the camera on the first event argument; an argument that is
            // not a Thing becomes null through the as cast.
            EventMgr.Instance.RegisterEvent(g_emEvent.SelectNpc, objs => MapCamera.Instance.LockAtThing(objs[0] as Thing));

            var ui = new UILogicMgr();
            ui.AddMode(new UILogicMode_Select());
            ui.AddMode(new UILogicMode_Attack());
            ui.ChangeMode(g_emUILogicMode.Select);
            GRoot.inst.RemoveChildren();
            new Wnd_GameMain();
            new Wnd_SelectStuff();
            new Wnd_TipMouse();

            foreach (int key in Rect(data.Dark))
                world.map.Dark.Add(key);
            foreach (int key in Rect(data.Blocks))
                world.map.Blocks.Add(key);
            // Each area's cells are the union of its rectangles, and a cell covered by overlapping
            // rectangles is kept once because Keys is a set.
            foreach (AreaData a in data.Areas)
                AreaMgr.Instance.Areas.Add(new AreaBase { Kind = a.Kind, Name = a.Name, Keys = new HashSet<int>(Rect(a.Rects)) });
            // Each thing is created with all its settings first, and only then put down on the map
            // at its X, Y cell.
            foreach (ThingData t in data.Things)
                CreateThing(t).OnPutDown(GridMgr.Inst.GetKey(t.X, t.Y), world.map);
        }

        public void Update()
        {
            float dt = Time.deltaTime;
            World.Instance.Step(dt);
            FightMgr.Instance.Step(dt);
            UILogicMgr.Instance.OnUpdate(dt);
            Wnd_GameMain.Instance.OnUpdate(dt);
        }

        private static T Load<T>(string file)
        {
            // Paths start from AppContext.BaseDirectory, so Data must sit beside the executable
            // rather than in the working directory.
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)));
        }

        // rectangles [x, y, w, h] -> their cells
        private static IEnumerable<int> Rect(List<int[]> rects)
        {
            // Yields cells lazily, column by column within each rectangle: [2, 3, 2, 1] on a map
            // 10 wide gives (2,3) and (3,3), keys 33 and 34; a zero or negative width or height
            // gives no cells.
            foreach (int[] r in rects)
                for (int x = r[0]; x < r[0] + r[2]; x++)
                    for (int y = r[1]; y < r[1] + r[3]; y++)
                        yield return GridMgr.Inst.GetKey(x, y);
        }

        private static Thing CreateThing(ThingData d)
        {
            // Equipment goes through this same method recursively, so an equipped item gets its
            // own name, ling and other settings, but it is not put down on the map here.
            Thing t = ThingMgr.Instance.CreateThing(d.Def, d.ID);
            t.Name = d.Name;
            t.AddLing(d.Ling);
            if (t is Npc npc)
            {
                npc.Rank = d.Rank;
                foreach (g_emNpcSpecailFlag f in d.Flags)
                    npc.AddSpecialFlag(f);
                foreach (var e in d.Equip)
                    npc.Equip.EquipItem(e.Key, (ItemThing)CreateThing(e.Value));
            }
            // Fight settings apply to any thing that has a fight body, npc or not; the normal
            // attack is set only when the data gives one.
            if (t.FightBody != null)
            {
                FightBody fb = t.FightBody;
                fb.SetCamp(d.Camp, true);
                fb.SetWarningRange(d.WarningRange);
                fb.IsAttacker = d.IsAttacker;
                fb.AttackTime = d.AttackTime;
                if (d.NormalAttack != null)
                    fb.SetNormalAttack(d.NormalAttack);
                foreach (string s in d.Skills)
                    fb.AddSkill(s);
            }
            if (t is BuildingThing bd)
            {
                bd.BuildingState = d.Virtual ? g_emBuildingState.Virtual : g_emBuildingState.Finish;
                // AddTask computes each task's name, and the material def is looked up only when
                // Stuff is given.
                foreach (TaskData task in d.Produce)
                    bd.ProduceMachine.AddTask(new ProduceTask
                    {
                        thingDef = ThingMgr.Instance.GetDef(task.Def),
                        Count = task.Count,
                        Loop = task.Loop,
                        progress = task.Progress,
                        StuffDef = task.Stuff != null ? ThingMgr.Instance.GetDef(task.Stuff) : null,
                        Maker = task.Maker,
                    });
            }
            if (t is PlantThing plant && d.Dead)
                plant.PlantState = g_emPlantState.Dead;
            return t;
        }

        private class DefData
        {
            public List<ThingDef> Things;
            public List<FightSkillDef> Skills;
            public List<PhysicalLableDef> PhysicalLables;
            public Dictionary<string, List<FightDamageDef>> Damages;
        }

        /// <summary>
        /// Mirrors World.json; a list with an initializer stays empty when its key is missing from
        /// the file.
        /// </summary>
        private class WorldData
        {
            public int Width;
            public int Height;
            public int Seed;
            /// <summary>
            /// Each entry is a rectangle [x, y, w, h].
            /// </summary>
            public List<int[]> Dark = new List<int[]>();
            public List<int[]> Blocks = new List<int[]>();
            public List<AreaData> Areas = new List<AreaData>();
            public List<ThingData> Things;
        }

        private class AreaData
        {
            public string Kind;
            public string Name;
            public List<int[]> Rects;
        }

        private class ThingData
        {
            public int ID;
            public string Def;
            public string Name;
            public int X;
            public int Y;
            public float Ling;
            public g_emFightCamp Camp;
            public g_emNpcRank Rank;
            public float WarningRange;
            public bool IsAttacker;
            public float AttackTime;
            public string NormalAttack;
            public List<string> Skills = new List<string>();
            public List<g_emNpcSpecailFlag> Flags = new List<g_emNpcSpecailFlag>();
            /// <summary>
            /// Items to equip by slot, each described like a thing of its own.
            /// </summary>
            public Dictionary<g_emEquipType, ThingData> Equip = new Dictionary<g_emEquipType, ThingData>();
            public bool Virtual;
            public bool Dead;
            public List<TaskData> Produce = new List<TaskData>();
        }

        private class TaskData
        {
            public string Def;
            /// <summary>
            /// One item per task when the file gives no count.
            /// </summary>
            public int Count = 1;
            public int Loop;
            public float Progress;
            public string Stuff;
            public int Maker;
        }
    }
}
