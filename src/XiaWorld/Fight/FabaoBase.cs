/*
 * Runs one flying combat artifact. Init builds it from an item and an owner, and the manager then
 * calls Step every frame. Step picks targets, chooses a handler from the StateActs table (Idle,
 * Move2Center, WaitAtk, Atk, KnockBack, Back), then turns Ang toward TargetAng and moves forward
 * if that handler allows it. On contact, HitTarget drains the target's Ling through FB_BeHit and
 * starts a knockback. Ling lives on the source item; when it runs out the artifact refuels from
 * its owner or is recalled. Jie-mode instances skip all of this and hover over the owner as a
 * cloud that strikes points until its Ling is gone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace XiaWorld.Fight
{
    public class FabaoBase : IFaBaoTarget
    {
        /// <summary>
        /// Maps each state to its handler. The handler's return value tells Step whether to do the
        /// normal turn and forward move afterwards. Only Init fills the table, and only for non-Jie
        /// instances; None maps to null, which Step treats as "move".
        /// </summary>
        private Dictionary<g_emFaBaoState, System.Func<float, bool>> StateActs = new Dictionary<g_emFaBaoState, System.Func<float, bool>>();


        public int ID { get; private set; }
        public bool IsVaild { get; private set; }
        public Thing Owner { get; private set; }
        public Npc OwnerNpc { get; private set; }
        public IFaBaoTarget Target { get; private set; }

        /// <summary>
        /// Heading in degrees that handlers set through Atan2 minus 90, so 0 points along +Y. For
        /// example, direction (1,0) gives 0 − 90 = −90, and rotating up by −90 about z gives (1,0).
        /// </summary>
        private float TargetAng;

        /// <summary>
        /// Only Jie instances use this. Each cloud strike deals and costs CloudDamage × 0.001, and
        /// an artifact hit by a cloud outside Atk loses CloudDamage × 0.02.
        /// </summary>
        public float CloudDamage;
        public g_emFaBaoState State { get; set; }
        public float MoveSpeed { get; private set; }
        public float RotSpeed { get; private set; }
        public Vector3 Pos { get; private set; }
        public float Ang { get; private set; }
        public float AngOffset { get; private set; }

        /// <summary>
        /// Cooldown in seconds, set by HitTarget. While it is positive, Step runs WaitAtkStep every
        /// frame, and WaitAtkStep will not switch to Atk.
        /// </summary>
        private float waitcd;
        /// <summary>
        /// Set by WaitAtkStep when the artifact is too close to line up a dive. On the next Step it
        /// sends control through the branch that runs the current handler directly and clears this
        /// flag, skipping the 50-unit leash and midpoint checks for one frame.
        /// </summary>
        private bool atkleave;
        public g_emFightCamp Camp { get; private set; }
        public bool IsJieCloud => Mode == g_emFaBaoMode.Jie;
        /// <summary>
        /// End point of the current knockback. KnockBackStep treats Vector3.zero as "no knockback".
        /// </summary>
        private Vector3 knocktarget;
        /// <summary>
        /// Spin in degrees per second during knockback, added to Ang and decayed toward 0.
        /// </summary>
        private float knockrot;
        /// <summary>
        /// Per-second lerp factor toward knocktarget. A value of 0 also counts as "no knockback".
        /// </summary>
        private float knocktime;

        /// <summary>
        /// Seconds spent in Atk since the last hit. Past 2 s the turn rate grows by 1.7^(atkkeep −
        /// 2), for example ×2.89 at 4 s, so a circling artifact tightens its turn. Only AtkStep
        /// resets it, right after HitTarget.
        /// </summary>
        private float atkkeep;
        /// <summary>
        /// Visual height. Step moves it toward TargetHeight at 10 units per second.
        /// </summary>
        public float Height;
        public float TargetHeight;
        private GameObject obj;
        private FabaoHelper fabaohelper;

        /// <summary>
        /// 分界云朵
        /// </summary>
        public float CloudP { get; private set; }
        /// <summary>
        /// Created only in Init's Jie branch. CloudKillSelf, BeginJieCloud and the Jie path of Step
        /// need it.
        /// </summary>
        private JieCloudView cloudview;
        /// <summary>
        /// Set by BeginJieCloud. Before it is set, progress updates are accepted and a lost owner
        /// kills the cloud; after it, the cloud strikes.
        /// </summary>
        private bool JieRuning = false;

        /// <summary>
        /// Backed by FromItem.LingV. The setter turns an assignment into a delta, so with Ling 30
        /// the line `Ling = 25` calls FromItem.AddLing(-5).
        /// </summary>
        public float Ling
        {
            get => FromItem.LingV;
            set
            {
                float sub = value - Ling;
                FromItem.AddLing(sub);
            }
        }



        /// <summary>
        /// True while refuelling. Step then forces the Idle handler, FindTarget skips this
        /// artifact, and FB_IsVaild reports false.
        /// </summary>
        public bool NeedLing;

        public ItemThing FromItem;

        public g_emFaBaoMode Mode { get; private set; }


        public bool IsPractice => Mode == g_emFaBaoMode.Practice;

        public Vector3 FB_TargetPos => Pos;

        /// <summary>
        /// Grid key of the current position.
        /// </summary>
        public int FB_Key => GridMgr.Inst.Postion2Key(Pos, false);

        public g_emFaBaoTargetType FB_Type => g_emFaBaoTargetType.FaBao;

        /// <summary>
        /// The item's base value times (1 + owner bonus). For example, 100 with a 0.2 bonus gives
        /// 120. When the owner is not an Npc the bonus is 0.
        /// </summary>
        public float MaxLing => FromItem.Fabao.GetProperty(g_emFaBaoP.MaxLing) * (1 + GetOwnerProperty("NpcFight_FabaoMaxLingAddP"));

        /// <summary>
        /// Number of artifacts targeting this one. SetTarget changes it only when a non-Zhen
        /// attacker targets a None-mode artifact. FindTarget skips candidates whose count is above
        /// 2.
        /// </summary>
        public int FB_LockCount { get; set; }

        /// <summary>
        /// An artifact can be targeted only if it is not Idle, not refuelling, not killed and has
        /// Ling left.
        /// </summary>
        public bool FB_IsVaild => State != g_emFaBaoState.Idle && !NeedLing && IsVaild && Ling > 0;


        public float FB_TargetHeight => Height;

        public float FB_TargetAng => Ang;



        /// <summary>
        /// 收回
        /// </summary>
        /// <param name="now"></param>
        public void Recall(bool now = false)
        {
            // An immediate recall only marks the artifact dead. Otherwise, an empty Zhen artifact
            // is removed together with its item and an effect. Any other artifact switches to
            // Back, and BackStep kills it once it reaches its owner or after 5 s.
            if (now)
            {
                KillSelf();
            }
            else
            {
                if (Mode == g_emFaBaoMode.Zhen && Ling <= 0)
                {
                    KillSelf();
                    ThingMgr.Instance.RemoveThing(FromItem, false);
                    EffectPool.Instance.GetEffect(51, Pos);
                }
                else

                    State = g_emFaBaoState.Back;

            }

        }

        /// <summary>
        /// Returns 0 for an owner that is not an Npc, so every "(1 + bonus)" factor becomes 1.
        /// </summary>
        private float GetOwnerProperty(string name)
        {
            if (OwnerNpc == null)
                return 0f;
            return OwnerNpc.GetProperty(name);
        }

        public void AddLing(float v)
        {
            // The GodFabao flag blocks only losses; gains still apply.
            if (GameMain.Instance.GodFabao && v < 0f)
                return;
            Ling += v;
            // Jie clouds skip the refuel and recall logic; Step handles their depletion.
            if (!IsJieCloud)
            {
                // When Ling hits zero outside refuelling, an owner with Ling left triggers
                // refuelling (IdleStep then drains the owner). Otherwise the artifact is recalled.
                if (!NeedLing && Ling <= 0)
                {
                    if (Owner.LingV > 0)
                    {
                        NeedLing = true;
                        State = g_emFaBaoState.Idle;
                    }
                    else
                        Recall();
                }
                else if (Ling >= MaxLing)
                {
                    NeedLing = false;
                    if (Target != null && Target.FB_IsVaild)
                    {
                        State = g_emFaBaoState.WaitAtk;
                    }
                }
            }
        }

        public void SetJieCloudProgress(float p)
        {
            // Has no effect on non-Jie instances (cloudview is null) and once the cloud has begun.
            if (cloudview != null && !JieRuning)
            {
                cloudview.SetP(p);
                CloudP = p;
            }
        }

        public void BeginJieCloud()
        {
            // Needs cloudview, so it must only be called on Jie instances.
            cloudview.Begin();
            JieRuning = true;
        }


        public void Init(int id, ItemThing item, Thing _Owner, g_emFaBaoMode mode = g_emFaBaoMode.None)
        {
            // Mode must be set first, because IsJieCloud reads it below.
            Mode = mode;
            FromItem = item;
            MoveSpeed = 0f;
            Owner = _Owner;
            OwnerNpc = Owner as Npc;
            ID = id;
            IsVaild = true;
            // Marks the item as in combat. KillSelf clears this flag.
            FromItem.Fabao.IsFighting = true;
            if (IsJieCloud)
            {
                obj = UnityEngine.Object.Instantiate(Resources.Load("JieCloud")) as GameObject;
                cloudview = obj.GetComponent<JieCloudView>();
                cloudview.SetColor(GameDefine.GetElementColor(FromItem.ElementKind));
            }
            else
            {
                // Base turn speed only; Step overwrites it every frame with the owner bonus.
                RotSpeed = FromItem.Fabao.GetProperty(g_emFaBaoP.RotSpeed);
                Camp = Owner.Camp;

                // Dictionary.Add throws on a duplicate key, so Init must run only once per
                // instance.
                StateActs.Add(g_emFaBaoState.Idle, IdleStep);
                StateActs.Add(g_emFaBaoState.Move2Center, MoveCenterStep);
                StateActs.Add(g_emFaBaoState.WaitAtk, WaitAtkStep);
                StateActs.Add(g_emFaBaoState.Atk, AtkStep);
                StateActs.Add(g_emFaBaoState.KnockBack, KnockBackStep);
                StateActs.Add(g_emFaBaoState.Back, BackStep);
                StateActs.Add(g_emFaBaoState.None, null);
                obj = ResourceLoader.Inst.NewGameObject("Item/ItemFabao");
                fabaohelper = obj.GetComponent<FabaoHelper>();
                fabaohelper.fabao = this;
                fabaohelper.Init(item);
            }
            // A fresh instance starts at zero and spawns on its owner. A position set earlier is
            // kept.
            if (Pos == Vector3.zero)
            {
                SetPos(_Owner.Pos);
            }

            if (!IsJieCloud)
            {
                float movespeed = FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed) * (1 + GetOwnerProperty("NpcFight_FabaoFlySpeedAddP"));
                // Passes trail length divided by speed. For example, length 20 with speed 40 gives
                // 0.5.
                fabaohelper.SetTrailLength(FromItem.Fabao.GetProperty(g_emFaBaoP.TailLenght) * (1 + GetOwnerProperty("NpcFight_FabaoTrailingLengthAddP")) / movespeed);
                // Only None-mode artifacts start in refuel mode when their item is empty.
                if (Ling <= 0 && Mode == g_emFaBaoMode.None)
                {
                    NeedLing = true;
                }

                fabaohelper.SetTrailIndex(FromItem.Fabao.TrailID);
                //体感 = 源文件 * 自身属性放大比例
                fabaohelper.SetScale(FromItem.def.TexScale * FromItem.Fabao.GetProperty(g_emFaBaoP.Scale));
            }
            else
            {
                // A Jie cloud targets its own owner's fight body.
                SetTarget(Owner.FightBody);
            }
        }


        public void SetPos(Vector3 p)
        {
            Pos = p;
            // obj must already exist, so this works only once Init has created it.
            obj.transform.position = Pos;
        }


        public float GetPower() => FromItem.Fabao.GetProperty(g_emFaBaoP.AttackPower) * (1 + GetOwnerProperty("NpcFight_FabaoPowerAddP"));

        public void SetTarget(IFaBaoTarget target)
        {
            // Reassigning the current target or targeting itself changes nothing, which keeps the
            // lock counts from double-counting.
            if (target == Target)
                return;
            if (target == this)
                return;
            // The old target's lock is released under the same Zhen and None-mode conditions as
            // the increment below, so the counts stay balanced as long as Mode does not change.
            if (Target != null && Mode != g_emFaBaoMode.Zhen && Target.FB_Type == g_emFaBaoTargetType.FaBao && (Target as FabaoBase).Mode == g_emFaBaoMode.None)
                Target.FB_LockCount--;
            Target = target;
            if (target != null && Mode != g_emFaBaoMode.Zhen && (target is FabaoBase tf && tf.Mode == g_emFaBaoMode.None))
                target.FB_LockCount++;
        }

        IFaBaoTarget FindTarget(bool justfb = false)
        {
            IFaBaoTarget target = null;
            // Practice artifacts never pick a target.
            if (IsPractice)
                return target;
            // Player and Friend attack Enemy; every other camp attacks Player.
            g_emFightCamp camp = Camp == g_emFightCamp.Player || Camp == g_emFightCamp.Friend ? g_emFightCamp.Enemy : g_emFightCamp.Player;
            var fabaoids = FightMgr.Instance.FabaoMgr.GetFabaosByCamp(camp);
            if (fabaoids != null)
            {
                float best = float.MinValue;
                foreach (var id in fabaoids)
                {
                    var fb = FightMgr.Instance.FabaoMgr.GetFaBao(id);
                    if (fb == null)
                        continue;
                    // Skips refuelling, empty or heavily locked artifacts, and itself.
                    if (fb.NeedLing || fb.Ling <= 0 || fb.FB_LockCount > 2 || fb == this)
                        continue;
                    if (fb.IsJieCloud)
                    {
                        // A cloud is returned at once only when it shares this artifact's owner
                        // and is running; other clouds are ignored.
                        if (fb.Owner == Owner && fb.JieRuning)
                            return fb;
                        continue;
                    }
                    if (fb.State == g_emFaBaoState.Idle || fb.State == g_emFaBaoState.None)
                        continue;
                    // Score example: an artifact 20 units away, chasing a fighter, with one lock
                    // scores −400 + 100000 − 10000 = 89600. An idle-target artifact 10 units away
                    // with no locks scores −100, so the first one wins.
                    float f = -(fb.Pos - Pos).sqrMagnitude; //近 > 远
                    if (fb.Target != null && fb.Target.FB_Type != g_emFaBaoTargetType.FaBao)
                        f += 100000; //有目标的飞宝加高分
                    f -= fb.FB_LockCount * 10000;   //锁定数越大，分越低

                    if (f > best)
                    {
                        best = f;
                        target = fb;
                    }
                }
            }

            // Any artifact found beats every fight body. With justfb, fight bodies are never
            // searched.
            if (justfb || target != null)
                return target;

            var fightbodys = FightMgr.Instance.GetFightBodys(camp);
            if (fightbodys != null)
            {
                float bestv = float.MinValue;
                foreach (var b in fightbodys)
                {
                    if (b == null)
                        continue;
                    // Skips Npcs that are not healthy or that carry the fight-hide flag.
                    if (b.BodyType == g_emFightBodyType.Npc && (b.Npc.HealthState != g_emNpcHealthState.Normal || b.Npc.CheckSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE) > 0))
                        continue;
                    if (b.BindThing.IsDeath || !b.BindThing.IsValid || b.FB_LockCount > 2)
                        continue;
                    // Animals are never targets. Zhen artifacts target only disciples who are
                    // already fighting.
                    if (b.BodyType == g_emFightBodyType.Npc)
                        if (b.Npc.Race.RaceType == g_emRaceType.Animal || (Mode == g_emFaBaoMode.Zhen && (!b.Npc.IsDisciple || !b.Npc.FightBody.IsFighting)))
                            continue;
                    float f = -(b.BindThing.Pos - Pos).sqrMagnitude; //近 > 远
                    if (b.BodyType == g_emFightBodyType.Npc && b.Npc.HasSpecialFlag(g_emNpcSpecailFlag.SkillSing))
                        f += 100000f;
                    f -= b.FB_LockCount * 10000;   //锁定数越大，分越低


                    // Buildings lose 100000 points. A building 5 units away scores −100025, which
                    // loses to an Npc 300 units away at −90000.
                    if (b.BodyType == g_emFightBodyType.Building)
                        f -= 100000f;   //建筑减分


                    if (f > bestv)
                    {
                        bestv = f;
                        target = b;
                    }
                }

            }
            return target;
        }

        /// <summary>
        /// Makes a Jie cloud snap above its owner on the first frame.
        /// </summary>
        bool nopos = true;
        /// <summary>
        /// Seconds until the next cloud strike.
        /// </summary>
        float StrikeT = 1;
        public void Step(float dt)
        {
            if (IsJieCloud)
            {
                if (!JieRuning)
                {
                    // Before the cloud has begun, losing the owner removes it. After it begins,
                    // the cloud keeps striking.
                    if (Owner == null || !Owner.IsValid || Owner.IsDeath || OwnerNpc.IsCorpse)
                    {
                        CloudKillSelf();
                        return;
                    }
                }

                var inDoAtk = OwnerNpc.CanDoAction;

                if (StrikeT > 0 && JieRuning)
                {
                    StrikeT -= dt;
                    if (StrikeT <= 0)
                    {
                        // Each strike costs as much Ling as it deals. For example, CloudDamage
                        // 5000 gives 5 per strike.
                        var sub = CloudDamage * 0.001f;
                        if (inDoAtk)
                        {
                            for (int i = 0; i < World.RandomRange(1, 3); i++)
                            {
                                Owner.map.StrikePoint(Owner.Key, sub, World.RandomRange(0.1f, 0.5f), Pos + new Vector3(World.RandomRange(-3, 3), World.RandomRange(-2f, 1), 0));
                                AddLing(-sub);
                            }

                            // 30% chance of one extra strike on a random terrain cell, at the same
                            // cost.
                            if (World.RandomRate(0.3f))
                            {
                                Owner.map.StrikePoint(Owner.map.Terrain.RandomTerrain(Owner.Key, null, fabaohelper ? true : false), sub, 0.2f, Pos + new Vector3(World.RandomRange(-3, 3), World.RandomRange(-2f, 1), 0));
                                AddLing(-sub);
                            }

                            // Only a visual bolt toward the owner's own artifact; no Ling is
                            // spent.
                            if (World.RandomRate(0.3f) && Owner.FightBody.FabaoID != 0)
                            {
                                FabaoBase fb = FightMgr.Instance.FabaoMgr.GetFaBao(Owner.FightBody.FabaoID);
                                MapRender.Instance.Strike(Pos + new Vector3(World.RandomRange(-3, 3), World.RandomRange(-2f, 1), 0), fb.Pos, 1, 0.5f);
                            }
                        }
                        else
                        {
                            //灌地面
                            for (int i = 0; i < World.RandomRange(2, 4); i++)
                            {
                                Owner.map.StrikePoint(Owner.map.Terrain.RandomTerrain(Owner.Key, null, fabaohelper ? true : false), 0.6f, 0.2f, Pos + new Vector3(World.RandomRange(-3, 3), World.RandomRange(-2f, 1), 0));
                                AddLing(-100f);
                            }
                        }

                        // An empty cloud removes its view, itself and its item, and stops at once.
                        if (Ling <= 0)
                        {
                            cloudview.Kill();
                            KillSelf();
                            ThingMgr.Instance.RemoveThing(FromItem, false);
                            return;
                        }

                        // Next strike comes after 0.2 to 1 s.
                        StrikeT = World.RandomRange(0.2f, 1f);
                    }
                }
                // The cloud follows 10 units above its owner until it begins and whenever the
                // owner can act. Otherwise it holds its position.
                if (nopos || inDoAtk || !JieRuning)
                {
                    nopos = false;
                    SetPos(Owner.Pos + new Vector3(0, 10));
                }
                return;
            }

            // An artifact whose owner is gone or cannot use magic drops its item at the artifact's
            // grid cell, makes the item non-actable, and then dies.
            if (Owner == null || !Owner.IsValid || Owner.IsDeath || (OwnerNpc != null && !OwnerNpc.CanDoMagic()))
            {
                //法宝独立时，若未联动则销毁法宝
                if (OwnerNpc != null)
                {
                    var unequipitem = OwnerNpc.Equip.UnEquipItem(g_emEquipType.AtkFabao, true, GridMgr.Inst.Postion2Key(Pos, false));
                    if (unequipitem != null)
                        unequipitem.SetActable(false);
                }
                KillSelf();
                return;
            }
            // Previous position, used at the end of the frame to aim the trail along this frame's
            // movement.
            Vector3 oldp = Pos;

            // During cooldown the WaitAtk handler runs every frame, whatever the State except
            // Back, so the heading keeps tracking the target. It may run again later in the same
            // frame.
            if (waitcd > 0)
            {
                waitcd -= dt;
                if (State != g_emFaBaoState.Back)
                    StateActs[g_emFaBaoState.WaitAtk](dt);
            }

            //基础飞行速度发生改变
            float basespeed = Mathf.Min(300f, FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed) * (1 + GetOwnerProperty("NpcFight_FabaoFlySpeedAddP")));
            // speedfix slows the final approach, but never below 10.
            if (State == g_emFaBaoState.Atk)
                basespeed = Mathf.Max(basespeed * speedfix, 10f);

            // Eases toward the target speed by a fraction dt each frame. For example, from 0
            // toward 100 with dt 0.02 it gains 2 on the first frame. After FB_BeHit sets the speed
            // to 0, it ramps back up the same way.
            MoveSpeed = Mathf.Lerp(MoveSpeed, basespeed, 1f * dt);
            RotSpeed = FromItem.Fabao.GetProperty(g_emFaBaoP.RotSpeed) * (1 + GetOwnerProperty("NpcFight_FabaoTurnSpeedAddP"));

            //寻找目标
            if (State != g_emFaBaoState.Back)
                if (!NeedLing)
                {
                    // Fighter targets are re-evaluated every frame outside Atk, so an enemy
                    // artifact that appears takes over. With justfb true only artifacts are
                    // searched, and a null result keeps the current fighter.
                    if (Target == null || !Target.FB_IsVaild || (State != g_emFaBaoState.Atk && Target.FB_Type == g_emFaBaoTargetType.FightBody))
                    {
                        //当前目标不是法宝、验证目标是否有更新
                        bool justfb = Target != null && Target.FB_IsVaild && Target.FB_Type == g_emFaBaoTargetType.FightBody;
                        // This block also runs in KnockBack when the target is a fighter. It then
                        // sets State to WaitAtk, which ends the knockback.
                        var found = FindTarget(justfb);
                        if (found != null || !justfb)
                            SetTarget(found);
                        if (Target == null)
                            State = g_emFaBaoState.Idle;
                        else
                            State = g_emFaBaoState.WaitAtk;
                    }
                }

            // Reset every frame; handlers may add jitter to it.
            AngOffset = 0;
            bool condmove = true;
            //锁定脱离
            if (State != g_emFaBaoState.KnockBack && State != g_emFaBaoState.Back && !atkleave)
            {
                // When chasing an artifact from more than 50 units away from the midpoint between
                // owner and target, the artifact steers to that midpoint first. Zhen artifacts
                // never do this.
                if (!NeedLing && Target != null && State != g_emFaBaoState.WaitAtk && Target.FB_IsVaild && Target.FB_Type == g_emFaBaoTargetType.FaBao
                && (Pos - (Owner.Pos + Target.FB_TargetPos) / 2f).sqrMagnitude > 50 * 50 && Mode != g_emFaBaoMode.Zhen)
                {
                    //攻击目标是法宝 & 移动到双方中部
                    condmove = StateActs[g_emFaBaoState.Move2Center](dt);
                    // Lets the artifact switch to Atk from the midpoint approach once the cooldown
                    // is over. WaitAtk's heading then replaces the midpoint heading.
                    if (waitcd <= 0 && State == g_emFaBaoState.WaitAtk)
                        StateActs[g_emFaBaoState.WaitAtk](dt);
                }
                else
                {
                    // Refuelling, or drifting more than 50 units from the owner outside WaitAtk,
                    // runs the Idle handler without changing State, which pulls the artifact back
                    // toward its owner.
                    if (NeedLing || (Mode != g_emFaBaoMode.Zhen && State != g_emFaBaoState.WaitAtk && (Pos - Owner.Pos).sqrMagnitude > 50 * 50))
                    {
                        //攻击结束距离超出   || //补能量
                        condmove = StateActs[g_emFaBaoState.Idle](dt);
                    }
                    else
                        condmove = StateActs[State]?.Invoke(dt) ?? true;
                }
            }
            else
            {
                // KnockBack, Back and the one-frame atkleave case skip the leash checks and run
                // their own handler.
                atkleave = false;
                condmove = StateActs[State]?.Invoke(dt) ?? true;
            }





            // The view receives the pose from before this frame's movement.
            obj.transform.SetPositionAndRotation(Pos, Quaternion.Euler(0, 0, Ang));

            //高度
            Height = Mathf.MoveTowards(Height, TargetHeight, 10f * dt);
            fabaohelper.SetHeight(Height);

            //飘逸
            if (condmove)
            {
                float oldang = Ang;
                // The turn rate is scaled by the atkkeep boost and tripled in Back, so returning
                // artifacts turn sharply.
                Ang = Mathf.MoveTowardsAngle(Ang,
                TargetAng, RotSpeed * (atkkeep > 2 ? Mathf.Pow(1.7f, atkkeep - 2f) : 1) * (State == g_emFaBaoState.Back ? 3 : 1) * dt);
                Ang = Ang + AngOffset;
                float HeightSpeed = 1;
                // Speeds the artifact up while it is changing height. For example, Height 1 with
                // TargetHeight 4 gives a factor of 1.2.
                if (TargetHeight != 0)
                    HeightSpeed = 1 + Mathf.Abs(Height - TargetHeight) / 15f;
                Pos += (Quaternion.Euler(0, 0, Ang) * Vector2.up) * MoveSpeed * HeightSpeed * dt;
            }




            //保持高度
            if (Mathf.Abs(Height - TargetHeight) < 0.1f && World.RandomRate(0.3f))
            {
                TargetHeight = World.RandomRange(1f, 5f);
            }

            if (State != g_emFaBaoState.KnockBack)
            {
                // Points the trail 10 units ahead along this frame's movement. When the artifact
                // did not move, normalized gives zero and the point is oldp itself.
                var sub = (Pos - oldp).normalized;
                fabaohelper.SetTarget(oldp + sub * 10f);
            }

            //啥时候显示
            if (NeedLing)
                fabaohelper.SetLineEnable(false);
            else
                fabaohelper.SetLineEnable(true);

            //破坏植物
            if (Mode == g_emFaBaoMode.None && Height < 2.0f && World.RandomRate(0.005f))
            {
                var key = GridMgr.Inst.Postion2Key(Pos, false);
                if (GridMgr.Inst.KeyVaild(key))
                {
                    var t = World.Instance.map.Things.GetThingAtGrid(GridMgr.Inst.Postion2Key(Pos, false), g_emThingType.Plant) as PlantThing;
                    if (t != null)
                        if (t.def.Plant.Kind == g_emPlantKind.HighPlant || t.def.Plant.Kind == g_emPlantKind.Mine)
                        {
                            EffectPool.Instance.GetEffect(10000, Pos, 2f);
                            t.ReduceDamage(299f, OwnerNpc, FromItem.ElementKind);
                            if (t.Hp <= 10f)
                            {
                                if (t.def.Plant.Kind == g_emPlantKind.HighPlant)
                                    if (t.View != null)
                                        t.View.CutEnd();
                                t.DoHarvest();
                                t.DoDrop();
                                if (t.def.Plant.Kind == g_emPlantKind.HighPlant)
                                    t.CutRemove();
                                else
                                    ThingMgr.Instance.RemoveThing(t, false);
                            }

                        }
                }
            }
        }

        bool IdleStep(float dt)
        {
            // A None-mode artifact goes home when its owner is not an Npc, or is neither fighting
            // nor flagged BrokenNeck.
            if (Mode == g_emFaBaoMode.None && (OwnerNpc == null || (!OwnerNpc.FightBody.IsFighting && !OwnerNpc.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck))))
            {
                State = g_emFaBaoState.Back;
                return true;
            }
            if (Mode == g_emFaBaoMode.Practice)
            {
                State = g_emFaBaoState.Back;
                return true;
            }


            //auto back
            TargetHeight = 0;

            Vector3 dir = (Owner.ViewPos - Pos).normalized;
            float dist = (Pos - Owner.ViewPos).sqrMagnitude;
            // Far from the owner (10 units or more), the handler aims at the owner and returns
            // true, so Step flies it there at MoveSpeed. A Zhen artifact with Ling left and a
            // valid target resumes attacking instead.
            if (dist >= 10f * 10f)
            {
                TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
                if (Mode == g_emFaBaoMode.Zhen)
                {
                    if (Ling > 0)
                    {
                        if (Target != null && Target.FB_IsVaild)
                        {
                            NeedLing = false;
                            State = g_emFaBaoState.WaitAtk;
                        }
                    }
                    else
                        Recall();
                }
            }
            else
            {
                // Near the owner, the handler moves the artifact itself at a slow 10 units per
                // second and returns false, so Step does not move it again.
                TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
                Ang = Mathf.LerpAngle(Ang, TargetAng, 4f * dt);
                Pos += (Quaternion.Euler(0, 0, Ang) * Vector2.up) * 10f * dt;


                // Ling taken per frame. For example, recover 20 with a 0.5 bonus and dt 0.1 gives
                // 3.
                float r = FromItem.Fabao.GetProperty(g_emFaBaoP.LingRecover) * (1 + GetOwnerProperty("NpcFight_FabaoLingRecoverAddP")) * dt;
                // Transfers only while the owner has more than one frame's amount and the artifact
                // is not full. Otherwise refuelling stops; it resumes the attack when Ling is
                // left, and recalls the artifact when Ling is empty.
                if (Owner.LingV > r && Ling < MaxLing)
                {
                    AddLing(r);
                    Owner.AddLing(-r);
                }
                else
                {
                    if (NeedLing)
                    {
                        NeedLing = false;
                        if (Ling > 0)
                        {
                            if (Target != null && Target.FB_IsVaild)
                            {
                                State = g_emFaBaoState.WaitAtk;
                            }
                        }
                        else
                            Recall();
                    }
                }

                return false;
            }
            return true;
        }
        float backt = 0;
        bool BackStep(float dt)
        {
            // Never reset, so Back gives up and kills the artifact after 5 s in total.
            backt += dt;
            //返回到主人指定区域
            TargetHeight = 0;

            var tpos = Owner.ViewPos;
            // Flattens z so the arrival check ignores depth.
            tpos.z = Pos.z;
            Vector3 dir = (tpos - Pos).normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
            float dist = (Pos - tpos).sqrMagnitude;
            if (dist <= 1f || backt > 5)
            {
                // Only marks the artifact dead; Destroy releases the view and the target lock.
                KillSelf();
            }
            return true;
        }

        bool MoveCenterStep(float dt)
        {
            //移动至目标和主人的中点
            Vector3 center = (Owner.ViewPos + Target.FB_TargetPos) / 2;
            Vector3 dir = (center - Pos).normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;

            //（靠近时）设置目标
            AngOffset = World.RandomRange(-5f, 5f);
            return true;  //正常进入移动状态

        }


        bool KnockBackStep(float dt)
        {
            //击退中不能移动
            if (knocktarget == Vector3.zero || knocktime == 0)
            {
                State = g_emFaBaoState.WaitAtk;
                return fabaohelper ? true : false;
            }

            // Covers knocktime × dt of the remaining gap each frame. For example, 7 × 0.02 = 0.14,
            // so the motion eases out.
            Vector3 p = Vector3.Lerp(Pos, knocktarget, knocktime * dt);
            p.z = 0;
            Pos = p;

            float t = 0;
            // t starts fresh on every call, so no damping velocity carries over between frames.
            knockrot = Mathf.SmoothDampAngle(knockrot, 0, ref t, 0.3f);
            Ang += knockrot * dt;
            // Knockback ends within 1 unit of its end point. Returning false blocks the normal
            // forward move meanwhile.
            if ((Pos - knocktarget).sqrMagnitude <= 1)
            {
                State = g_emFaBaoState.WaitAtk;
            }
            return false;
        }




        bool WaitAtkStep(float dt)
        {

            if (Target == null || !Target.FB_IsVaild)
            {
                // Clearing through SetTarget also releases the lock count.
                SetTarget(null);
                return true;
            }


            //旋转方向
            Vector3 target = Target.FB_TargetPos;

            float dist = (Pos - target).sqrMagnitude;
            // Half-turn time times base fly speed. For example, RotSpeed 90 and FlySpeed 30 give
            // 180/90 × 30 = 60, so the artifact dives only from 60 units or more away.
            float distlimit = 180 / RotSpeed * FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed);
            if (dist >= distlimit * distlimit)
            {
                Vector3 dir = (target - Pos).normalized;
                TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
                if (waitcd <= 0)
                {
                    State = g_emFaBaoState.Atk;
                }
            }
            else
            {
                // Too close to dive, the artifact keeps flying with a jitter to open distance.
                // atkleave also skips the leash checks on the next frame.
                atkleave = true;
                AngOffset = World.RandomRange(-8f, 8f);
            }

            return true;
        }

        /// <summary>
        /// TargetAng的取值
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        bool AtkStep(float dt)
        {
            atkkeep += dt;
            // Needs a non-null Target; only WaitAtkStep switches to Atk, and it requires a valid
            // target.
            TargetHeight = Target.FB_TargetHeight;
            Vector3 target = Target.FB_TargetPos;

            //旋转方向
            Vector3 dir = (target - Pos).normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
            AngOffset = World.RandomRange(-1f, 1f);
            Vector3 noh = Target.FB_TargetPos;
            noh.z = Pos.z;
            // Squared distance in the plane, with the target's depth ignored.
            float dist = (Pos - noh).sqrMagnitude;
            // Passing within 10 units of an idle Npc from another camp that can use magic makes it
            // fight the owner.
            if (OwnerNpc != null && Target.FB_Type == g_emFaBaoTargetType.FightBody)
                if (dist <= 10 * 10)
                {
                    FightBody fb = Target as FightBody;
                    if (fb.Npc != null && !fb.IsFighting)
                        if (fb.Npc.Camp != OwnerNpc.Camp && fb.Npc.CanDoMagic())
                            fb.Npc.FightWith(OwnerNpc);
                }


            // The squared distance is compared with max(1, one frame's travel). For example, speed
            // 50 and dt 0.02 give 1, so a hit needs the artifact within 1 unit.
            if (dist <= Mathf.Max(1f, MoveSpeed * dt))
            {
                //攻击敌人  --->  入侵/袭击 任务
                HitTarget();
                atkkeep = 0;
            }
            else if (dist < 10)
            {
                speedfix = Mathf.Lerp(0.4f, 1f, dist / 10f);
            }

            return true;
        }

        /// <summary>
        /// 距离速度修正
        /// </summary>
        float speedfix = 1f;
        private void HitTarget()
        {
            // For example, AttackRate 2 with no bonus gives a cooldown of 1.6 to 2.4 s.
            waitcd = World.RandomRange(0.8f, 1.2f) * FromItem.Fabao.GetProperty(g_emFaBaoP.AttackRate) * (1 + GetOwnerProperty("NpcFight_FabaoCoolDownAddP"));

            // Practice artifacts get a cooldown but deal no hit.
            if (IsPractice)
                return;

            bool isLive = Target.FB_BeHit(this);

            int hiteff = 10000;

            // In an artifact clash both sides take a hit: this artifact also runs its own FB_BeHit
            // against the target.
            if (Target.FB_Type == g_emFaBaoTargetType.FaBao)
            {
                EffectPool.Instance.GetEffect(hiteff, Pos, 2f);
                FB_BeHit(Target as FabaoBase);
            }
            else
            {
                Vector3 dir = (Target.FB_TargetPos - Pos).normalized;
                // A live fighter knocks the artifact back 2 units with no spin. A dead one knocks
                // it back 5 units, with a ±5° deflection and strong spin.
                if (isLive)
                {
                    KnockBack(dir, 2f, 0, 5f);
                }
                else
                {
                    dir = Quaternion.Euler(0, 0, World.RandomRange(-5f, 5f)) * dir;
                    KnockBack(dir, 5f, 500, 7f);
                }
            }

        }

        public void CloudKillSelf()
        {
            // Jie only, since it needs cloudview.
            cloudview.Kill();
            KillSelf();
            ThingMgr.Instance.RemoveThing(FromItem, false);
        }

        public void KillSelf()
        {
            // Marks the artifact dead and removes its ID from the owner. The view and the target
            // lock stay until Destroy runs.
            FromItem.Fabao.IsFighting = false;
            IsVaild = false;
            if (Owner != null && Owner.FightBody != null)
            {
                Owner.FightBody.RemoveFabaoID(ID);
            }
        }

        public void Destroy()
        {
            if (obj != null)
            {
                // Releases the view; SetTarget(null) then decrements the lock count on any
                // artifact still targeted.
                ResourceLoader.Destroy(obj);
                obj = null;
            }

            SetTarget(null);
        }

        //击退战场
        void KnockBack(Vector3 dir, float dis, float r = 1000, float t = 0.1f)
        {
            // The end point is dis units along dir, which should be unit length. r is the starting
            // spin and t the lerp rate used by KnockBackStep.
            knocktarget = Pos + dir * dis;
            knockrot = r;//旋转不是个好东西
            knocktime = t;
            State = g_emFaBaoState.KnockBack;
        }

        /// <summary>
        /// 法宝击中
        /// </summary>
        /// <param name="fabao"></param>
        public bool FB_BeHit(FabaoBase fabao)
        {
            // Stops the artifact dead; Step's speed lerp brings it back up.
            MoveSpeed = 0;

            float fix = 1;
            GameWatch.Instance.PlaySound(Pos, "Sound/Fight/fabao" + World.RandomRange(1, 4));
            Vector3 dir = (Pos - fabao.FB_TargetPos).normalized;
            dir = Quaternion.Euler(0, 0, World.RandomRange(-10f, 10f)) * dir;
            // Knockback strength is 1 plus the attacker's knockback bonuses minus this artifact's
            // resistances, clamped to 0..3. For example, 1 + 0.5 − 0.3 = 1.2 gives 6 units, spin
            // 2400 and rate 8.4.
            float kd = Mathf.Max((1 + fabao.FromItem.Fabao.GetProperty(g_emFaBaoP.KnockBackAddition) + fabao.GetOwnerProperty("NpcFight_FabaoRepelDistanceAddV")
            - FromItem.Fabao.GetProperty(g_emFaBaoP.KnockBackResistance) - GetOwnerProperty("NpcFight_FabaoRepelResistanceAddV")), 0);
            if (kd > 0)
            {
                kd = Mathf.Min(kd, 3);
                KnockBack(dir, 5f * fix * kd, 2000 * kd * fix, 7 * fix * kd);
            }
            // A hit from an attacker in Atk drains its full power. The victim also turns on the
            // attacker if it had no target or was chasing a fighter.
            if (fabao.State == g_emFaBaoState.Atk)
            {
                AddLing(-fabao.GetPower());

                if (Target == null || Target.FB_Type == g_emFaBaoTargetType.FightBody)
                    SetTarget(fabao);//丢了目标先后就切换
            }
            else
            {
                //其他被击打都是随意打击 - 打哪不一定
                fix = 0.5f;

                // Incidental hits drain less: 2% of CloudDamage from a cloud, half power from
                // others.
                if (fabao.IsJieCloud)
                    AddLing(-fabao.CloudDamage * 0.02f);
                else
                    AddLing(-fabao.GetPower() * 0.5f);

            }

            // Always returns true; HitTarget uses this result only for fight-body targets.
            return true;
        }
    }
}
