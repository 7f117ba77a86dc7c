/*
 * Holds the combat state of one Npc or building: its current target, the time each skill was last
 * cast, pending and active casts, deployed fabao IDs, camp and attack timers, with the fields
 * marked JsonProperty persisted. Init must run first, because BindThing, BodyType and Npc are set
 * only there and almost every method reads them. Step drives the body each tick: it counts down
 * RunAway, drops dead or invalid targets, auto-scans for enemies or runs the attacker timers, and
 * deploys a fabao and toggles flight while fighting. FightBegin and FightEnd bracket a fight,
 * while CheckSkillCast, CastSkill, GetSkillCastTarget and GetSkillTargets resolve skills through
 * the skill definitions and selectors of FightMgr. FB_BeHit and OnBeReduceDamage apply incoming
 * hits and decide whether the Npc strikes back or flees, and SkillCastData stores one cast's skill
 * and its target as a thing ID or a grid key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using XiaWorld.SaveLoad;

namespace XiaWorld.Fight
{
    // 战斗类Npc 和 Building 都是
    [JsonObject(MemberSerialization.OptIn)]
    public class FightBody : SLClassDataAddion<SL_FightBody>, IFaBaoTarget
    {
        /// <summary>
        /// Grid key where the current fight began, set by FightBegin and by a successful auto-scan;
        /// Step measures how far the Npc has moved from it to end pursuit.
        /// </summary>
        [JsonProperty]
        private int FightStartKey = 0; // 战斗起始位置
        [JsonProperty]
        public bool IsFighting { get; private set; }
        [JsonProperty]
        public bool CantStop { get; private set; } // 战斗不能终止

        /// <summary>
        /// Skills starts null and is created by AddSkill; RemoveSkill, CheckSkillCast and RecoverCD
        /// read it directly. A value of 0 means the skill has never been cast, so it is off
        /// cooldown.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, float> Skills;    // key=技能名 value=上次释放时间

        /// <summary>
        /// Name of the skill that also sits in Skills as the normal attack; SetNormalAttack removes
        /// the old entry before adding the new one.
        /// </summary>
        [JsonProperty]
        public string NormalAttack;

        /// <summary>
        /// ID of the last Npc that damaged this body, written only by SetLastHit.
        /// </summary>
        [JsonProperty]
        public int LastHit;

        /// <summary>
        /// Seconds of fleeing left. Step counts it down and clamps it at 0, and while it is
        /// positive OnBeReduceDamage sends the Npc into JobRunAway instead of fighting back.
        /// </summary>
        [JsonProperty]
        public float RunAway = 0;


        /// <summary>
        /// Cast in progress. While it is non-null CheckSkillCast refuses every new cast; FightEnd
        /// clears it, and CastSkill clears it when an uninterruptible skill replaces an
        /// interruptible one.
        /// </summary>
        [JsonProperty]
        public SkillCastData Casting { get; set; }

        /// <summary>
        /// Latest cast request written by CastSkill; each call overwrites it, and FightEnd clears
        /// it.
        /// </summary>
        [JsonProperty]
        public SkillCastData WaitCast { get; set; }

        /// <summary>
        /// Not serialized; after a load it is null and the Target getter rebuilds it from TargetID.
        /// </summary>
        private Thing _Target;
        /// <summary>
        /// Not serialized, so after a load it starts at 0 and the first auto-scan is not delayed.
        /// </summary>
        private float lastscan;
        [JsonProperty]
        public int TargetID { get; set; }

        /// <summary>
        /// Cleared by FightEnd together with the target and casts.
        /// </summary>
        [JsonProperty]
        public bool AutoNext { get; set; }

        /// <summary>
        /// IDs of fabao in FabaoMgr deployed by this body; while fighting, Step deploys one
        /// whenever the list is empty.
        /// </summary>
        [JsonProperty]
        public List<int> FabaoIDs = new List<int>();

        /// <summary>
        /// Turns on the AttackWait and AttackTime countdowns in Step and the minimum 30 seconds of
        /// AttackTime in OnBeReduceDamage.
        /// </summary>
        [JsonProperty]
        public bool IsAttacker { get;set; }

        /// <summary>
        /// Countdown run by Step while an attacker is not fighting; when it reaches 0 the Npc calls
        /// FightWith(null). SetTarget and FB_BeHit reset it to 0.
        /// </summary>
        [JsonProperty]
        public float AttackWait { get; set; }

        /// <summary>
        /// Seconds of aggression. While it is above 0 the auto-scan branch of Step is skipped; it
        /// counts down only while fighting, and at 0 InterruptFight ends the fight.
        /// </summary>
        [JsonProperty]
        public float AttackTime { get; set; }

        [JsonProperty]
        public g_emFightCamp Camp { get; private set; }

        /// <summary>
        /// First deployed fabao ID, or 0 when none is deployed.
        /// </summary>
        public int FabaoID
        {
            get
            {
                if (FabaoIDs.Count > 0)
                    return FabaoIDs[0];

                return 0;
            }
        }

        /// <summary>
        /// BindThing, BodyType and Npc are assigned only in Init; Npc stays null when the bound
        /// thing is not an Npc, as for buildings.
        /// </summary>
        public Thing BindThing { get; private set; }
        public g_emFightBodyType BodyType { get; private set; }
        public Npc Npc { get; private set; }
        /// <summary>
        /// Auto-scan radius used by Step; 0 or less turns auto-scanning off.
        /// </summary>
        public float WarningRange { get; private set; }

        public Thing Target
        {
            get
            {
                // Resolves the target once from the saved ID and caches it. The cached reference
                // is kept even after the thing dies, so Step checks it and clears it.
                if (_Target == null && TargetID > 0)
                {
                    _Target = ThingMgr.Instance.FindThingByID(TargetID);
                }

                return _Target;
            }
            set
            {
                // Keeping TargetID in step with _Target lets the target survive save and load,
                // since only the ID is serialized.
                if (value == null)
                {
                    _Target = null;
                    TargetID = 0;
                }
                else
                {
                    _Target = value;
                    TargetID = value.ID;
                }
            }
        }

        public Vector3 FB_TargetPos
        {
            get { return BindThing.ViewPos; }
        }

        public int FB_Key
        {
            get { return BindThing.Key; }
        }

        public g_emFaBaoTargetType FB_Type
        {
            get { return g_emFaBaoTargetType.FightBody; }
        }

        private List<PhysicalLableDef> dlabes = new List<PhysicalLableDef>();

        public int FB_LockCount { get; set; }
        public bool FB_IsVaild
        {
            get
            {
                // A body counts as a valid fabao target when its thing is alive and valid and, for
                // an Npc, its health state is Normal; buildings pass on the first three checks
                // alone.
                return BindThing != null && !BindThing.IsDeath && BindThing.IsValid &&
                    (Npc == null || Npc.HealthState == g_emNpcHealthState.Normal);
            }
        }

        public float FB_TargetHeight
        {
            get { return 0; }
        }
        public float FB_TargetAng
        {
            get { return 0; }
        }




        public override SL_FightBody GetSaveData()
        {
            SL_FightBody data = new SL_FightBody();
            return data;
        }

        public override void LoadSaveData(SL_FightBody data)
        {

        }
        #region API

        // 获取技能作用到的FightBody
        public List<FightBody> GetSkillTargets(SkillCastData cast, out int centerkey)
        {
           
            // Every skill lookup starts from its definition; its SelectType picks the selector,
            // and its TargetCamp picks which camp list is searched.
            FightSkillDef def = FightMgr.Instance.SkillTemplate.GetDef(cast.Skill);
            centerkey = 0;

            // Passive skills return null rather than an empty list, and centerkey stays 0.
            if (def.Kind == g_emFightSkillKind.Passive)
                return null;

            // The selector supplies the target type and an optional scoring function Con, which is
            // called as Con(caster, candidate).
            FightDefine.SelectHelper selector = FightDefine.SelectHelpers[def.SelectType];
            List<FightBody> ret = new List<FightBody>();

            // 先获取基础目标
            if (selector.Type == g_emFightSkillTargetType.Self)
            {
                ret.Add(this);
                centerkey = BindThing.Key;
            }
            else if (selector.Type == g_emFightSkillTargetType.Target)
            {
                // Target and Thing selections return null when the target is missing, which
                // differs from the empty list the AutoThing case can return.
                if (Target != null)
                {
                    ret.Add(Target.FightBody);
                    centerkey = Target.Key;
                }    
                else
                    return null;
            }
            else if (selector.Type == g_emFightSkillTargetType.Thing)
            {
                if (cast.Thing != null)
                {
                    ret.Add(cast.Thing.FightBody);
                    centerkey = cast.Thing.Key;
                }
                else
                    return null;
            }
            else if (selector.Type == g_emFightSkillTargetType.Point || selector.Type == g_emFightSkillTargetType.Area)
            {
                if (GridMgr.Inst.KeyVaild(cast.Key))
                    centerkey = cast.Key;
                else
                    return null;
            }
            else if (selector.Type == g_emFightSkillTargetType.AllNpc)
            {
                // Skills aimed at the enemy team search the Enemy camp list, and every other team
                // searches the Player list.
                List<FightBody> bodys = FightMgr.Instance.GetFightBodys(def.TargetCamp == g_emFightSkillTargetTeam.Enemy ?
                    g_emFightCamp.Enemy : g_emFightCamp.Player);

                if (selector.Con != null && bodys != null)
                {
                    foreach (FightBody fb in bodys)
                    {
                        // For skills not aimed at the enemy team, only bodies that are fighting,
                        // or the caster itself, can pass; the rest are then kept when Con scores
                        // them above 0.
                        if (!fb.IsFighting && fb != this && def.TargetCamp != g_emFightSkillTargetTeam.Enemy)
                            continue;

                        if (selector.Con(this, fb) > 0)
                            ret.Add(fb);
                    }
                }
                else
                    ret = bodys;
            }
            else if (selector.Type == g_emFightSkillTargetType.AutoThing)
            {
                List<FightBody> bodys = FightMgr.Instance.GetFightBodys(
                    def.TargetCamp == g_emFightSkillTargetTeam.Enemy ? g_emFightCamp.Enemy : g_emFightCamp.Player);
                FightBody best = null;
                // The score starts at float.MinValue so the first eligible body wins; on equal
                // scores the earlier body is kept, because the test is strictly greater.
                float score = float.MinValue;
                if (bodys != null)
                {
                    foreach (FightBody fb in bodys)
                    {
                        if (((!fb.IsFighting || def.TargetCamp == g_emFightSkillTargetTeam.Enemy) && fb != this) ||
                             !fb.FB_IsVaild)
                            continue;

                        float sc = selector.Con(this, fb);
                        if (sc > score)
                        {
                            best = fb;
                            score = sc;
                        }
                    }
                }

                if (best != null)
                {
                    ret.Add(best);
                    // The chosen body becomes the area center; when nobody qualifies, centerkey
                    // stays 0 and the list stays empty.
                    centerkey = best.BindThing.Key;
                }
            }

            // 有其他目标
            if (def.Radius <= 0)
                return ret;

            List<FightBody> evalBodys = FightMgr.Instance.GetFightBodys(def.TargetCamp == g_emFightSkillTargetTeam.Enemy ?
                    g_emFightCamp.Enemy : g_emFightCamp.Player);

            if (evalBodys != null)
            {
                foreach (FightBody fb in evalBodys)
                {
                    // Bodies that are already in the list, invalid, or rejected by the same camp
                    // and fighting rule as above are skipped, so no body is added twice.
                    if (!fb.FB_IsVaild || ((!fb.IsFighting || def.TargetCamp == g_emFightSkillTargetTeam.Enemy) && fb != this) ||
                            ret.Contains(fb))
                        continue;

                    // 筛选范围内
                    if (Vector3.Distance(GridMgr.Inst.Grid2Postion(centerkey), fb.BindThing.ViewPos) > def.Radius)
                        continue;

                    ret.Add(fb);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the thing a cast points at together with its grid key, chosen by the selector
        /// type; area and auto types return null and give only a key.
        /// </summary>
        public Thing GetSkillCastTarget(SkillCastData cast, out int key)
        {
            FightSkillDef def = FightMgr.Instance.SkillTemplate.GetDef(cast.Skill);
            key = 0;

            // An empty SelectType returns null with key 0 before the selector dictionary is
            // indexed.
            if (string.IsNullOrEmpty(def.SelectType))
                return null;

            FightDefine.SelectHelper selector = FightDefine.SelectHelpers[def.SelectType];

            switch (selector.Type)
            {
                // Auto and all-Npc skills have no single thing, so the caster's own key is
                // reported.
                case g_emFightSkillTargetType.AutoThing:
                case g_emFightSkillTargetType.AllNpc:
                    key = Npc.Key;
                    return null;

                case g_emFightSkillTargetType.Self:
                    key = Npc.Key;
                    return Npc;

                case g_emFightSkillTargetType.Point:
                case g_emFightSkillTargetType.Area:
                    key = cast.Key;
                    return null;

                case g_emFightSkillTargetType.Target:
                    // A missing Target leaves key at 0.
                    if (Target == null)
                        return null;
                    key = Target.Key;

                    return Target;

                case g_emFightSkillTargetType.Thing:
                    // For Thing casts the key comes from cast.Key, which prefers the thing's
                    // current key over the stored TargetKey.
                    key = cast.Key;
                    return cast.Thing;

            }


            return null;
        }

        public void CostSkillLing(string skillname)
        {
            FightSkillDef def = FightMgr.Instance.SkillTemplate.GetDef(skillname);
            // The ling cost is scaled by the Npc property; for example, LingCost 10 with
            // NpcFight_SpellLingCostAddP 0.2 deducts 12 ling.
            float ling = def.LingCost * (1f + Npc.GetProperty("NpcFight_SpellLingCostAddP"));

           
            Npc.AddLing(-ling);
        }

        /// <summary>
        /// Returns whether a cast may start now. In order it checks that no cast is in progress,
        /// that there is enough ling, that the cooldown has passed, and that the selector's target
        /// requirement is met.
        /// </summary>
        public bool CheckSkillCast(SkillCastData cast)
        {
            // 正在施法
            if (Casting != null)
                return false;

            string skillname = cast.Skill;
            float lastcast = 0;
            // TryGetValue leaves lastcast at 0 for unknown skills, so a skill that is not in
            // Skills passes the cooldown check once any time has passed.
            Skills.TryGetValue(skillname, out lastcast);
            FightSkillDef def = FightMgr.Instance.SkillTemplate.GetDef(skillname);

            float ling = def.LingCost;

            // The ling scaling is applied only for Npcs, and the shortfall check below is skipped
            // when Npc is null.
            if (Npc != null)
                ling *= 1f + Npc.GetProperty("NpcFight_SpellLingCostAddP");

            if (ling > 0 && Npc != null && Npc.LingV < ling)
                return false;

            ItemThing wp = null;
            // Normal attacks use weapon speed instead of the skill CD; for example, AttackSpeed 2
            // gives a gap of 1/2 = 0.5 seconds between attacks. Other skills use the cooldown that
            // FightMgr computes for this Npc.
            if (def.NormalAtk > 0)
            {
                wp = GetWeapon();
                if (World.Instance.TolSecond - lastcast < (1f/ wp.AttackSpeed))
                    return false;
            }
            else if (World.Instance.TolSecond - lastcast < FightMgr.Instance.GetSkillCD(def, Npc))
                return false;

            FightDefine.SelectHelper selector = FightDefine.SelectHelpers[def.SelectType];

            switch (selector.Type)
            {
                // Self and automatic selections need no chosen target, so they pass at once.
                case g_emFightSkillTargetType.AutoThing:
                case g_emFightSkillTargetType.AllNpc:
                case g_emFightSkillTargetType.Self:
                    return true;

                case g_emFightSkillTargetType.Point:
                case g_emFightSkillTargetType.Area:
                    // cast.Key comes from the thing's key when a thing is set, and from TargetKey
                    // otherwise; a key of 0 or below rejects the cast.
                    if (cast.Key <= 0)
                        return false;
                    break;

                case g_emFightSkillTargetType.Target:
                    if (Target == null || !Target.IsValid)
                        return false;
                    break;

                case g_emFightSkillTargetType.Thing:
                    if (cast.Thing == null || !cast.Thing.IsValid)
                        return false;
                    break;
            }


            // Target types not listed in the switch also pass.
            return true;
        }

        public Thing FindNextTarget()
        {
            // Searches within 300 units; player-owned Npcs consider only enemies that are already
            // fighting, and others consider any enemy.
            return ScanEnemy(300f, Npc.IsPlayerThing);
        }
        /// <summary>
        /// Must run before the body is used; it caches the Npc cast so later code does not re-check
        /// the thing type.
        /// </summary>
        public void Init(Thing bind, g_emFightBodyType type)
        {
            BindThing = bind;
            BodyType = type;
            if (BindThing != null && BindThing.ThingType == g_emThingType.Npc)
                Npc = BindThing as Npc;
        }

        public void SetWarningRange(float v)
        {
            WarningRange = v;
        }

        public void SetTarget(Thing t)
        {
            // A new target resets AttackWait, and every fabao still alive in FabaoMgr is
            // redirected to the new target's FightBody. A target without a FightBody changes only
            // this body.
            AttackWait = 0;
            Target = t;

            if (t != null && t.FightBody != null && FabaoIDs.Count > 0)
            {
                foreach (int id in FabaoIDs)
                {
                    FabaoBase fab = FightMgr.Instance.FabaoMgr.GetFaBao(id);
                    if (fab != null)
                        fab.SetTarget(t.FightBody);
                }
            }  
        }

        // 设置普通攻击
        public void SetNormalAttack(string name)
        {
            // Removes the previous normal attack from Skills, so only one normal attack is kept.
            if (!string.IsNullOrEmpty(NormalAttack))
                RemoveSkill(NormalAttack);

            AddSkill(name, true);
            NormalAttack = name;
        }

        public void RemoveSkill(string name)
        {
            Skills.Remove(name);
        }

        // 增加技能
        public void AddSkill(string name, bool normal = false)
        {
            // Creates the dictionary on first use; adding a name that is already present does
            // nothing and keeps its last-cast time.
            if (Skills == null)
                Skills = new Dictionary<string, float>();

            if (!Skills.ContainsKey(name))
            {
                Skills.Add(name, 0);
                // Only new non-normal skills on a player-owned, non-visitor Npc trigger the UI
                // hint.
                if (!normal && Npc != null && Npc.IsPlayerThing && !Npc.IsVistor)
                {
                    UILogicMgr.Instance.ShowMiniHelp(37, true);
                }
            }
        }

        /// <summary>
        /// Placing the thing registers the body with FightMgr, and picking it up removes it; the
        /// camp lists used by the scans come from there.
        /// </summary>
        public void OnPutDown()
        {
            FightMgr.Instance.AddFightBody(this);
        }

        public void OnPickUp()
        {
            FightMgr.Instance.RemoveFightBody(this);
        }

        public void SetCamp(g_emFightCamp camp, bool just = false)
        {
            // Setting the same camp is a no-op. With just set to true, the camp changes without
            // FightMgr being told, and otherwise FightMgr is given the previous camp.
            if (camp == Camp)
                return;

            g_emFightCamp oldcamp = Camp;
            Camp = camp;

            if (!just)
                FightMgr.Instance.ChangeCamp(this, oldcamp);
        }

        /// <summary>
        /// 步进
        /// </summary>
        /// <param name="dt"></param>
        public void Step(float dt)
        {
            // A locked Npc skips the whole tick, including the RunAway countdown.
            if (Npc != null && Npc.LockStep)
                return;

            if (RunAway > 0)
            {
                // The countdown is clamped so that RunAway > 0 elsewhere means that fleeing time
                // remains.
                RunAway -= dt;
                if (RunAway < 0)
                    RunAway = 0;
            }

            // Buildings and Npcs that cannot act stop here, after the RunAway countdown.
            if (BodyType != g_emFightBodyType.Npc || !Npc.CanDoAction)
                return;

            if (Target != null)
            {
                // Targets that are dead, invalid, not AtG or no longer valid fabao targets are
                // dropped before scanning, so a dropped target can be replaced on this tick.
                if (Target.IsDeath || !Target.IsValid || !Target.AtG || !Target.FightBody.FB_IsVaild)
                    Target = null;
            }
               

            // 自动扫描
            if (WarningRange > 0 && !Npc.IsSleeping && Npc.CanDoAction && AttackTime <= 0)
            {
                if (!IsFighting && !Npc.InDark && World.Instance.DayCount > 0)
                {
                    // lastscan is stored as a time ahead of now, so with the offset added below
                    // the next scan waits 1.5 to 2 seconds. For example, a scan at 100 stores
                    // about 100.7 and the next runs after 101.7.
                    if (World.Instance.TolSecond - lastscan > 1f)
                    {
                        Thing scan = ScanEnemy(WarningRange, false);
                        if (scan != null)
                        {
                            FightStartKey = Npc.Key;
                            // FightStartKey is set before FightWith so the leash below measures
                            // from where the fight was triggered.
                            Npc.FightWith(scan);
                        }
                        lastscan = World.Instance.TolSecond + World.RandomRange(0.5f, 1f); //常规战斗扫描在1.5-2秒一次
                    }
                }
                else if (Target != null)
                {
                    // 超出战斗范围，停止战斗
                    int dis = GridMgr.Inst.sqrDistance(FightStartKey, Npc.Key);
                    if (dis >= WarningRange * WarningRange * 4) // 脱离战斗范围
                    {
                        Target = null;
                    }
                }
            }
            else if (IsAttacker)
            {
                // While not fighting, an attacker with aggression time left counts AttackWait down
                // and then calls FightWith(null); while fighting it spends AttackTime and ends the
                // fight at 0.
                if (!IsFighting)
                {
                    if (AttackTime > 0) // 攻击状态
                    {
                        AttackWait -= dt;
                        if (AttackWait <= 0)
                        {
                            Npc.FightWith(null);
                        }
                    }
                }
                else
                {
                    AttackTime -= dt;
                    if (AttackTime <= 0)
                    {
                        InterruptFight();
                    }
                }
            }

          
            if (IsFighting && Npc.CanDoMagic())
            {
                // Keeps one fabao deployed during a fight; CastFabao returns early when no attack
                // fabao is equipped or it has no ling.
                if (FabaoIDs.Count == 0)
                    CastFabao();

                // 飞起
                if (Target != null)
                {
                    float dis = Vector2.Distance(Npc.Pos, Target.Pos);

                    // The Npc takes off when the target is flying or can use magic, or is at least
                    // 5 units away, but only when AtRoom is null.
                    if (!Npc.IsFlying && Npc.CanFly && (Target == null || (Target.ThingType == g_emThingType.Npc && ((Target as Npc).IsFlying || (Target as Npc).CanDoMagic())) ||
                             dis >= 5))
                    {
                        if (Npc.AtRoom == null)
                            Npc.EnterFlying();
                    }
                    else if (Npc.IsFlying && Target != null)
                    {
                        // The Npc lands when its target is a non-Npc, or an Npc that is grounded
                        // and not a Disciple, and is closer than 3.75 units.
                        if (Target.ThingType != g_emThingType.Npc || (Target.ThingType == g_emThingType.Npc && !(Target as Npc).IsFlying && (Target as Npc).Rank != g_emNpcRank.Disciple))
                        {
                            if (dis < 3.75f)
                                Npc.LeaveFlying();
                        }
                    }
                }
            }


        }
        public void Destroy()
        {

        }

        /// <summary>
        /// Returns the best enemy thing within radius r, or null. The score is the squared grid
        /// distance adjusted by priority and ling, and lower scores win.
        /// </summary>
        Thing ScanEnemy(float r, bool fighting = true)
        {
            // Player and Friend bodies search the Enemy list, and every other camp searches the
            // Player list.
            List<FightBody> enemys = FightMgr.Instance.GetFightBodys(Camp == g_emFightCamp.Player || Camp == g_emFightCamp.Friend ? g_emFightCamp.Enemy : g_emFightCamp.Player);
            if (enemys == null)
                return null;

            Thing ret = null;
            // The threshold starts at r squared; for example, r 300 admits scores below 90000, and
            // each accepted candidate lowers it.
            float dis = r * r;

            foreach (FightBody fb in enemys)
            {
                if (fb.BindThing.IsDeath || !fb.BindThing.IsValid || !fb.FB_IsVaild)
                    continue;

                // Only enemies with the same AtRoom value as this Npc count, so rooms and open
                // ground do not see each other.
                if (fb.BindThing.AtRoom != Npc.AtRoom)
                    continue;

                if (fighting && !fb.IsFighting)
                    continue;

                // 第一步，通过战斗优先级选择目标
                float prio = 0;

                // 选择弱点
                if (fb.BodyType == g_emFightBodyType.Building)
                {
                    BuildingThing bt = fb.BindThing as BuildingThing;

                    // Unfinished buildings are skipped. Finished ones get a priority of 100, which
                    // ranks them as if they were 100 squared units farther away than Npcs.
                    if (bt.BuildingState < g_emBuildingState.Finish)
                        continue;
                    prio = 100;
                }
                else if (fb.BodyType == g_emFightBodyType.Npc)
                {
                    Npc npc = fb.BindThing as Npc;

                    // The Npc skips enemies that cannot act, that fly while it is grounded, that
                    // carry the fight-hide flag, or that are Disciples when it is not one.
                    if (!npc.CanDoAction || (!Npc.IsFlying && npc.IsFlying) ||
                        npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE) ||
                        Npc.Rank != g_emNpcRank.Disciple && npc.Rank == g_emNpcRank.Disciple)
                        continue;

                    if (npc.Race.RaceType == g_emRaceType.Monster)
                    {
                        // Monsters are hunted only by non-disciples, and only when the monster is
                        // an attacker.
                        if (Npc.IsDisciple || !npc.FightBody.IsAttacker)
                            continue;
                        
                    }
                }

                // High ling pulls a target closer; for example, a squared distance of 50 with 500
                // ling scores 50 + 0 − 5 = 45.
                float eval = GridMgr.Inst.sqrDistance(fb.BindThing.Key, BindThing.Key) + prio - fb.BindThing.LingV / 100f;

                // The path check runs only for candidates that beat the current best, and an
                // unreachable enemy is never chosen.
                if (eval < dis && BindThing.map.CheckPath(BindThing.Key, fb.BindThing.Key, g_emPathEndMode.TouchOnly,false,false) > 0) // 寻找最近的
                {
                    dis = eval;
                    ret = fb.BindThing;
                }

            }

            return ret;
        }


        public void FightBegin(bool cantstop = false)
        {
            // CantStop is updated even when already fighting, so a later call can turn a stoppable
            // fight into one that cannot be stopped.
            CantStop = cantstop;
            if (IsFighting)
                return;
            // 修仙者进入战斗开始飞行
            if (Npc.AtRoom == null)
                Npc.EnterFlying();

            IsFighting = true;
            FightStartKey = BindThing.Key;
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcWeapon, Npc);
            // The shield is opened here and closed in FightEnd, and both happen only when the Npc
            // can use magic at that moment.
            if (Npc.CanDoMagic())
                Npc.view.ShieldHit();
        }

        public void FightEnd()
        {
            // CantStop is cleared before the early return, so it is reset even when no fight is
            // running.
            CantStop = false;

            if (!IsFighting)
                return;

            IsFighting = false;

            // Fabao are recalled before the target is cleared; the full reset below also stops
            // auto-scan and attacker logic from reusing a stale target or cast.
            RecallFaBao();

            if (Npc != null)
                Npc.LeaveFlying();

            Target = null;
            WaitCast = null;
            Casting = null;
            AutoNext = false;
            // Only a positive AttackTime is reset, so the Step attacker branch stops counting.
            if (AttackTime > 0)
                AttackTime = 0;

            EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcWeapon, Npc);
            if (Npc.CanDoMagic())
                Npc.view.CloseShield();
        }

        public void InterruptFight()
        {
            // When the Npc is running the JobFight job, the job engine interrupts it and the fight
            // is left to that job; otherwise the Npc lands and FightEnd runs directly.
            if (Npc.JobEngine.CurJob != null && Npc.JobEngine.CurJob.jobdef == JobMgr.Instance.GetDef("JobFight"))
                Npc.JobEngine.InterruptJob("InterruptFight");
            else
            {
                Npc.LeaveFlying();
                FightEnd();
            }
                
        }

        public void RemoveFabaoID(int id)
        {
            FabaoIDs.Remove(id);
        }

        /// <summary>
        /// Loops over an array copy, so the list can change while each fabao is recalled without
        /// breaking the loop. Recall is passed the kill flag.
        /// </summary>
        public void RecallFaBao (bool kill = false)
        {
            // 法宝回收
            
            foreach (int id in FabaoIDs.ToArray())
            {
                FabaoBase fab = FightMgr.Instance.FabaoMgr.GetFaBao(id);
                if (fab != null)
                 fab.Recall(kill);
            }
        }

        public void CastFabao()
        {
            if (Npc == null || !Npc.CanDoMagic())
                return;

            // Existing fabao are recalled with kill set before a new one is created from the
            // equipped attack fabao, which needs non-zero ling.
            RecallFaBao(true);

            ItemThing fabaoitem = Npc.Equip.GetEquip(g_emEquipType.AtkFabao);
            if (fabaoitem == null || fabaoitem.LingV == 0)
                return;

            FabaoBase fab = FightMgr.Instance.FabaoMgr.CreateFaBao(fabaoitem, Npc);
            if (Target != null && Target.FightBody != null)
                fab.SetTarget(Target.FightBody);

            FabaoIDs.Add(fab.ID);

        }

        public FabaoBase CastFabaoFromBag(ItemThing item, g_emFaBaoMode mode = g_emFaBaoMode.None)
        {
            // Unlike CastFabao, this runs no magic check and no recall, and it uses BindThing as
            // the owner, so several fabao can be listed at once.
            FabaoBase fab = FightMgr.Instance.FabaoMgr.CreateFaBao(item, BindThing,0, mode);
            FabaoIDs.Add(fab.ID);
            return fab;
        }
        // 获取武器
        public ItemThing GetWeapon()
        {
            ItemThing wp = Npc.Equip.GetEquip(g_emEquipType.AtkFabao);
            if (wp != null)
                return wp;

            return Npc.Equip.GetEquip(g_emEquipType.Weapon);
        }

        public bool CastSkill(string name, Thing who = null, int key = 0)
        {
            // The request is always stored and true is always returned; validation happens in
            // CheckSkillCast.
            WaitCast = new SkillCastData { Skill = name, Thing = who, TargetKey = key };

            FightSkillDef def = FightMgr.Instance.SkillTemplate.GetDef(name);
            // An uninterruptible new skill cancels the current cast only when that cast's skill is
            // interruptible.
            if (def.CanInterrupt <= 0 && Casting != null)
            {
                FightSkillDef defcast = FightMgr.Instance.SkillTemplate.GetDef(Casting.Skill);
                if (defcast.CanInterrupt > 0)  // 上一个咏唱技能可打断
                    Casting = null;
            }

            return true;
        }



        /// <summary>
        /// Stamps the current time as the skill's last cast, which restarts its cooldown in
        /// CheckSkillCast; the key is written even when the skill is absent.
        /// </summary>
        public void RecoverCD(string name)
        {
            Skills[name] = World.Instance.TolSecond;
        }

        /// <summary>
        /// Decides how a damaged Npc reacts to the attacker `from`; puppets skip every reaction,
        /// and buildings return at once.
        /// </summary>
        public void OnBeReduceDamage(Npc from)
        {
            if (BodyType != g_emFightBodyType.Npc)
                return;

            if (!Npc.IsPuppet)
            {
                if (!Npc.IsPlayerThing && RunAway <= 0)
                {
                    //Attacker兵招，普通愤怒
                    if (IsAttacker)
                        AttackTime = Mathf.Max(30, AttackTime);

                    // The Npc reacts only when it has no Npc target, or when its target is fleeing
                    // or flagged to run away.
                    if (Target == null || Target.ThingType != g_emThingType.Npc || (Target.ThingType == g_emThingType.Npc && (Target.FightBody.RunAway > 0 ||
                        (Target as Npc).HasSpecialFlag(g_emNpcSpecailFlag.FLAG_RUNAWAY))))
                    {
                        if (from != null)
                        {
                            // 破坏者不参战
                            if (from.ThingType == g_emThingType.Npc && (from.IsFlying == Npc.IsFlying || (from.IsFlying && Npc.CanFly)) &&
                                World.RandomRate(Npc.Race.StrikeBack))
                            {
                                Npc.FightWith(from);
                            }
                            // 逃跑判定:如果没有目标, 且不是3个无(逃跑的特权),就执行逃跑
                            else if(Target == null && !Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY))
                            {
                                Npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway", null, true));
                            }
                        }
                    }
                }
                else if (RunAway > 0 && !Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY))
                    Npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway", null, true));
                else if (from != null)
                {
                    // Fights back if it holds a real weapon, or if it is an idle Disciple able to
                    // use magic, unless flagged to run away.
                    if (!Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_RUNAWAY) && ((!IsFighting && Npc.Rank == g_emNpcRank.Disciple && Npc.CanDoMagic()) ||
                        Npc.Equip.GetEquipReal(g_emEquipType.Weapon) != null))
                    {
                        Npc.FightWith(from);
                    }
                    else if(Npc.HealthState == g_emNpcHealthState.Normal && !Npc.FightBody.IsFighting && (Npc.JobEngine.CurJob == null || Npc.JobEngine.CurJob.jobdef.Name != "JobRunAway")
                            && !Npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY))
                        Npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway",null,true));
                }
                    
            }

            // 更新最后被打击的Npc
            SetLastHit(from);
        }

        public void SetLastHit(Npc from)
        {
            // Only Npc sources are recorded; a null source leaves LastHit unchanged.
            if (from == null || from.ThingType != g_emThingType.Npc)
                return;

            LastHit = from.ID;
        }

        /// <summary>
        /// Applies one fabao hit; returns true when ReduceDamage reports a hit, including for
        /// buildings, and false on a miss.
        /// </summary>
        public bool FB_BeHit(FabaoBase fabao)
        {
            AttackWait = 0;

            if (BindThing.ThingType != g_emThingType.Npc)
                EffectPool.Instance.GetEffect(10001, BindThing.ViewPos);
            // 优先结算物理吸收

            bool bhit = BindThing.ReduceDamage(fabao.GetPower(), fabao.OwnerNpc);
            if (bhit && Npc != null)
            {
                if (Npc != null)
                {
                    // Disciples take one roll of fabao damage and other Npcs take five; one
                    // element roll and at most one physical-label roll follow.
                    int dno = 1;
                    if (!Npc.IsDisciple)
                        dno = 5;
                    for (int i = 0; i < dno; i++)
                        GameDefine.RandomDamage(Npc, FightMgr.Instance.GetFightDamages_Fabao(), 1f,
                        string.Format("{0}的{1}", fabao.Owner.GetName(), fabao.FromItem.GetName()));
                    GameDefine.RandomDamage(Npc, FightMgr.Instance.GetFightDamages_Element(fabao.FromItem.ElementKind), 1.0f, string.Format("{0}的{1}", fabao.Owner.GetName(), fabao.FromItem.GetName())); //通过物品元素结算一下伤害

                    //随机获取一个飞宝当中的特性伤害
                    if(fabao.FromItem != null && fabao.FromItem.Fabao != null && fabao.FromItem.Fabao.OitemDef != null && fabao.FromItem.Fabao.OitemDef.Item != null && fabao.FromItem.Fabao.OitemDef.Item.PhysicalLables != null)
                    {
                        // dlabes is a reused field, so it is cleared before it is filled and after
                        // use so that no label carries over to the next hit.
                        dlabes.Clear();
                        List<string> tlabels = fabao.FromItem.Fabao.OitemDef.Item.PhysicalLables;
                        if (tlabels.Count > 0)
                        {
                            foreach (var t_label in tlabels)
                            {
                                var t_labeldef = ThingMgr.Instance.GetPhysicalLable(t_label);
                                if (t_labeldef != null && t_labeldef.Damages != null && t_labeldef.Damages.Count > 0)
                                    dlabes.Add(t_labeldef);
                            }
                        }
                            

                        if (dlabes.Count > 0)
                        {
                            // One label is picked at random from those that carry damages, and it
                            // deals one extra damage roll.
                            var t_lab = dlabes[World.RandomRange(0, dlabes.Count)];
                            //结算一次特性伤害
                            GameDefine.RandomDamage(Npc, t_lab.Damages, 1.0f, string.Format("{0}的{1}", fabao.Owner.GetName(), fabao.FromItem.GetName()));
                            dlabes.Clear();
                        }
                            
                       
                    }
                   


                    SetLastHit(fabao.OwnerNpc);
                }

                
                return true;
            }
            else
            {
                if (Npc != null)
                    KLog.Dbg("Hit Miss");
            }

            return false;
        }

        #endregion


    }

    // 技能施放数据
    [JsonObject(MemberSerialization.OptIn)]
    public class SkillCastData
    {
        [JsonProperty]
        public string Skill;
        /// <summary>
        /// Used as the target grid key only when no thing is set.
        /// </summary>
        [JsonProperty]
        public int TargetKey;
        [JsonProperty]
        public int ThingID;

        private Thing _Thing;

        public SkillCastData()
        {

        }

        // 目标

        public Thing Thing
        {
            get
            {
                // Lazily resolved from ThingID after load. The setter stores the thing with its ID,
                // and the getter caches the thing on its first read.
                if (_Thing == null && ThingID > 0)
                    _Thing = ThingMgr.Instance.FindThingByID(ThingID);
                return _Thing;
            }
            set
            {
                if (value == null)
                {
                    _Thing = null;
                    ThingID = 0;
                }
                else
                {
                    _Thing = value;
                    ThingID = value.ID;
                }
            }
        }

        // 目标Key
        public int Key
        {
            get
            {
                if (Thing != null)
                    return Thing.Key;
                return TargetKey;
            }
        }

        // 目标点
        public Vector3 Pos
        {
            get
            {
                if (Thing != null)
                    return Thing.ViewPos;
                return GridMgr.Inst.Grid2Postion(TargetKey);
            }
        }


    }
}
