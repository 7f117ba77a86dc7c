/*
 * Holds the enums shared across the game, plus two small helpers: a layer number and a debug
 * logger.
 */
namespace XiaWorld
{
    public enum g_emUILogicMode { Select, Command }
    // Npc up to VBuilding is the selection cycle; Max closes it.
    public enum g_emSelectThingSort { None, Npc, Item, Building, Plant, PlantSpace, RoomSpace, StorageSpace, VBuilding, Max }
    public enum g_emThingType { None, Npc, Item, Building, Plant }
    public enum g_emGridDir { Up, Down }
    public enum g_emPlantState { Grow, Dead }
    public enum g_emPlantKind { Normal, HighPlant, Mine }
    public enum g_emEvent { SelectNpc, UpdateNpcWeapon }
    public enum g_emTileMapType { SelectUI }
    public enum g_emFaBaoState { None, Idle, Move2Center, WaitAtk, Atk, KnockBack, Back }
    public enum g_emFaBaoMode { None, Jie, Practice, Zhen }
    public enum g_emFaBaoTargetType { FaBao, FightBody }
    public enum g_emFaBaoP { MaxLing, RotSpeed, FlySpeed, TailLenght, Scale, AttackPower, LingRecover, AttackRate, KnockBackAddition, KnockBackResistance }
    /// <summary>
    /// FightMgr makes one body list for each value here, and storm clouds list an Enemy owner under
    /// Player and any other owner under Enemy.
    /// </summary>
    public enum g_emFightCamp { Player, Friend, Enemy }
    public enum g_emFightBodyType { Npc, Building }
    public enum g_emNpcHealthState { Normal, Dead }
    public enum g_emNpcSpecailFlag { FLAG_FIGHTHIDE, SkillSing, BrokenNeck, FLAG_RUNAWAY, FLAG_NOTRUNAWAY }
    public enum g_emRaceType { Human, Animal, Monster }
    public enum g_emNpcRank { Worker, Disciple }
    public enum g_emBuildingState { Virtual, Finish }
    public enum g_emPathEndMode { Arrive, TouchOnly }
    public enum g_emEquipType { AtkFabao, Weapon }
    /// <summary>
    /// The order must match GameDefine's ElementColors, which is indexed by (int)kind, and the
    /// names key the damage tables in FightMgr.
    /// </summary>
    public enum g_emElementKind { None, Jin, Mu, Shui, Huo, Tu }
    public enum g_emFightSkillKind { Active, Passive }
    public enum g_emFightSkillTargetType { Self, Target, Thing, Point, Area, AllNpc, AutoThing }
    public enum g_emFightSkillTargetTeam { Friend, Enemy }

    public static class g_CustomLayer
    {
        public const int NpcSpr = 9;
    }

    public static class KLog
    {
        public static void Dbg(string s)
        {
            // Debug.WriteLine is compiled only into DEBUG builds and writes to the attached trace
            // listeners, not to standard output.
            System.Diagnostics.Debug.WriteLine(s);
        }
    }
}
