using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    public static class PathTool
    {
        public static string GetUIPath(string name)
        {
            return "res/Sprs/ui/" + name;
        }
    }

    public static class GameDefine
    {
        // by g_emElementKind: none, metal, wood, water, fire, earth
        private static readonly Color[] ElementColors =
        {
            Color.white, new Color(1, 0.85f, 0.3f), new Color(0.3f, 0.8f, 0.3f),
            new Color(0.3f, 0.5f, 1), new Color(1, 0.3f, 0.2f), new Color(0.6f, 0.45f, 0.25f),
        };

        public static Color GetElementColor(g_emElementKind kind)
        {
            return ElementColors[(int)kind];
        }

        // One damage entry drawn at random; it lands at its Rate and costs Damage * scale hp.
        public static void RandomDamage(Npc npc, List<FightDamageDef> damages, float scale, string source)
        {
            if (damages == null || damages.Count == 0)
                return;
            FightDamageDef d = damages[World.RandomRange(0, damages.Count)];
            if (World.RandomRate(d.Rate) && npc.ReduceDamage(d.Damage * scale, null))
                KLog.Dbg(string.Format("{0}: {1} {2}", npc.GetName(), source, d.Name));
        }
    }
}
