using System;
using System.Collections.Generic;

namespace XiaWorld.Fight
{
    // A fight skill, read from Data/Defs.json. SelectType names a FightDefine.SelectHelpers entry.
    public class FightSkillDef
    {
        public string Name;
        public g_emFightSkillKind Kind;
        public string SelectType;
        public g_emFightSkillTargetTeam TargetCamp;
        public float Radius;
        public float LingCost;
        public int NormalAtk;
        public int CanInterrupt;
        public float CD;
    }

    public static class FightDefine
    {
        // How a skill picks its targets. Con is a filter (> 0 passes) for AllNpc and a score
        // (highest wins) for AutoThing.
        public class SelectHelper
        {
            public g_emFightSkillTargetType Type;
            public Func<FightBody, FightBody, float> Con;
        }

        public static readonly Dictionary<string, SelectHelper> SelectHelpers = new Dictionary<string, SelectHelper>
        {
            { "Self", new SelectHelper { Type = g_emFightSkillTargetType.Self } },
            { "Target", new SelectHelper { Type = g_emFightSkillTargetType.Target } },
            { "Thing", new SelectHelper { Type = g_emFightSkillTargetType.Thing } },
            { "Point", new SelectHelper { Type = g_emFightSkillTargetType.Point } },
            { "Area", new SelectHelper { Type = g_emFightSkillTargetType.Area } },
            // every npc of the camp, no buildings
            { "AllNpc", new SelectHelper { Type = g_emFightSkillTargetType.AllNpc, Con = (self, b) => b.BodyType == g_emFightBodyType.Npc ? 1 : 0 } },
            // the most hurt
            { "AutoThing", new SelectHelper { Type = g_emFightSkillTargetType.AutoThing, Con = (self, b) => -b.BindThing.Hp } },
        };
    }
}
