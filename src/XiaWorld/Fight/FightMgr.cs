/*
 * Steps every fight body and artifact each frame and answers lookups for skills, damage tables and
 * the bodies of a camp. Bodies sit in one list per camp, filed under their current Camp, so a body
 * that changes camp must be moved with ChangeCamp. Artifacts get IDs in FabaoMgr and are dropped
 * from it once they stop being valid.
 */
using System.Collections.Generic;
using System.Linq;

namespace XiaWorld.Fight
{
    // The fight bodies of each camp, the skills and damage tables, and the artifacts.
    public class FightMgr
    {
        public static FightMgr Instance { get; private set; }
        public readonly FightSkillTemplate SkillTemplate;
        public readonly FabaoMgr FabaoMgr = new FabaoMgr();
        private readonly Dictionary<g_emFightCamp, List<FightBody>> bodys = new Dictionary<g_emFightCamp, List<FightBody>>();
        private readonly Dictionary<string, List<FightDamageDef>> damages;

        public FightMgr(List<FightSkillDef> skills, Dictionary<string, List<FightDamageDef>> damagedefs)
        {
            Instance = this;
            SkillTemplate = new FightSkillTemplate(skills);
            damages = damagedefs;
            // A list exists for every camp, so camp lookups never miss.
            foreach (g_emFightCamp camp in System.Enum.GetValues(typeof(g_emFightCamp)))
                bodys[camp] = new List<FightBody>();
        }

        public void AddFightBody(FightBody fb)
        {
            if (!bodys[fb.Camp].Contains(fb))
                bodys[fb.Camp].Add(fb);
        }

        public void RemoveFightBody(FightBody fb)
        {
            bodys[fb.Camp].Remove(fb);
        }

        // A body that is not in the fight yet stays out.
        public void ChangeCamp(FightBody fb, g_emFightCamp oldcamp)
        {
            // AddFightBody files the body under fb.Camp, so the new camp must already be set when
            // this is called.
            if (bodys[oldcamp].Remove(fb))
                AddFightBody(fb);
        }

        public List<FightBody> GetFightBodys(g_emFightCamp camp)
        {
            // Returns the live list, so later additions and removals show up in it.
            return bodys[camp];
        }

        public float GetSkillCD(FightSkillDef def, Npc npc)
        {
            // A CD of 10 with NpcFight_SpellCDAddP at 0.2 gives 12; without an npc the CD is used
            // as it is.
            return def.CD * (1 + (npc != null ? npc.GetProperty("NpcFight_SpellCDAddP") : 0));
        }

        public List<FightDamageDef> GetFightDamages_Fabao()
        {
            return damages.GetValueOrDefault("Fabao");
        }

        public List<FightDamageDef> GetFightDamages_Element(g_emElementKind kind)
        {
            // Damage tables are keyed by the element's enum name; a missing table gives null.
            return damages.GetValueOrDefault(kind.ToString());
        }

        public void Step(float dt)
        {
            // Stepping a snapshot lets bodies join, leave or change camp during Step.
            foreach (FightBody fb in bodys.Values.SelectMany(l => l).ToList())
                fb.Step(dt);
            FabaoMgr.Step(dt);
        }
    }

    public class FightSkillTemplate
    {
        private readonly Dictionary<string, FightSkillDef> defs;

        public FightSkillTemplate(List<FightSkillDef> skills)
        {
            defs = skills.ToDictionary(s => s.Name);
        }

        public FightSkillDef GetDef(string name)
        {
            return defs[name];
        }
    }

    public class FabaoMgr
    {
        private readonly Dictionary<int, FabaoBase> fabaos = new Dictionary<int, FabaoBase>();
        private int maxid;

        public FabaoBase CreateFaBao(ItemThing item, Thing owner, int id = 0, g_emFaBaoMode mode = g_emFaBaoMode.None)
        {
            // An ID of 0 takes the next number after the highest one seen: after artifacts 3 and
            // 7, the next automatic ID is 8. An explicit ID already in use replaces that artifact.
            if (id == 0)
                id = maxid + 1;
            maxid = System.Math.Max(maxid, id);
            var fab = new FabaoBase();
            fab.Init(id, item, owner, mode);
            fabaos[id] = fab;
            return fab;
        }

        public FabaoBase GetFaBao(int id)
        {
            return fabaos.GetValueOrDefault(id);
        }

        // A storm cloud is listed under the camp its owner fights, where the owner's own
        // artifacts look for it.
        public List<int> GetFabaosByCamp(g_emFightCamp camp)
        {
            // For example, a cloud whose owner is in the Player camp is listed under Enemy.
            return fabaos.Values.Where(f => f.IsVaild && (f.IsJieCloud ? (f.Owner.Camp == g_emFightCamp.Enemy ? g_emFightCamp.Player : g_emFightCamp.Enemy) : f.Camp) == camp)
                .Select(f => f.ID).ToList();
        }

        public void Step(float dt)
        {
            foreach (FabaoBase fab in fabaos.Values.ToList())
            {
                // An artifact that becomes invalid during its own Step is destroyed and removed in
                // the same frame.
                if (fab.IsVaild)
                    fab.Step(dt);
                if (!fab.IsVaild)
                {
                    fab.Destroy();
                    fabaos.Remove(fab.ID);
                }
            }
        }
    }
}
