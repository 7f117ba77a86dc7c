/*
 * Npc adds rank, health state, special flags, flight and equipment to Thing. The constructor
 * builds the job engine and a fight body, so both exist before the npc is put down. Damage passes
 * through Thing's hp check, then the fight body reacts, and at 0 hp the job is interrupted and the
 * fight ended before the state turns Dead. OnPutDown creates the view object that MoveTo later
 * repositions, and OnPickUp destroys it. NpcEquip keeps one item per equipment slot.
 */
using System.Collections.Generic;
using UnityEngine;
using XiaWorld.Fight;

namespace XiaWorld
{
    public class Npc : Thing
    {
        public g_emNpcRank Rank;
        public g_emNpcHealthState HealthState;
        public bool IsVistor;
        public bool IsPuppet;
        public bool IsSleeping;
        public bool LockStep;
        public bool IsFlying { get; private set; }
        public NpcView view;
        public readonly NpcEquip Equip = new NpcEquip();
        public readonly JobEngine JobEngine;
        public readonly Dictionary<string, float> Propertys = new Dictionary<string, float>();
        /// <summary>
        /// Counts per flag. A flag never added reads as 0.
        /// </summary>
        private readonly Dictionary<g_emNpcSpecailFlag, int> flags = new Dictionary<g_emNpcSpecailFlag, int>();

        public Npc()
        {
            JobEngine = new JobEngine(this);
            // Thing.OnPutDown forwards to FightBody whenever it is set, so the fight body has to
            // be created and initialised here, before any put down.
            FightBody = new FightBody();
            FightBody.Init(this, g_emFightBodyType.Npc);
        }

        public override g_emThingType ThingType => g_emThingType.Npc;
        public override bool IsDeath => HealthState == g_emNpcHealthState.Dead;
        public RaceDef Race => def.Race;
        public bool IsDisciple => Rank == g_emNpcRank.Disciple;
        public bool IsPlayerThing => Camp == g_emFightCamp.Player;
        /// <summary>
        /// Same as IsDeath, so a dead npc counts as a corpse.
        /// </summary>
        public bool IsCorpse => IsDeath;
        public bool CanDoAction => HealthState == g_emNpcHealthState.Normal;
        /// <summary>
        /// Checked only on entering flight. Once set, IsFlying stays true until LeaveFlying, even
        /// if the npc can no longer do magic.
        /// </summary>
        public bool CanFly => CanDoMagic();
        public bool InDark => map.IsInDark(Key);

        // Only disciples cultivate, so only they use magic: artifacts, shields and flight.
        public bool CanDoMagic()
        {
            return IsDisciple && CanDoAction;
        }

        public float GetProperty(string name)
        {
            float v;
            return Propertys.TryGetValue(name, out v) ? v : 0;
        }

        public int CheckSpecialFlag(g_emNpcSpecailFlag flag)
        {
            int v;
            return flags.TryGetValue(flag, out v) ? v : 0;
        }

        public bool HasSpecialFlag(g_emNpcSpecailFlag flag)
        {
            return CheckSpecialFlag(flag) > 0;
        }

        public void AddSpecialFlag(g_emNpcSpecailFlag flag)
        {
            // Each call raises the count by one, so adding a flag twice gives 2. HasSpecialFlag is
            // true for any count above 0.
            flags[flag] = CheckSpecialFlag(flag) + 1;
        }

        public void EnterFlying()
        {
            if (CanFly)
                IsFlying = true;
        }

        public void LeaveFlying()
        {
            IsFlying = false;
        }

        // Fights t, or with null the next enemy that FindNextTarget gives.
        public void FightWith(Thing t)
        {
            // With null, the fight body picks the target. If it has none either, nothing happens.
            if (t == null)
                t = FightBody.FindNextTarget();
            if (t == null)
                return;
            // An npc already in a fight job only changes its target. Any other job is replaced at
            // once by a new JobFight.
            if (JobEngine.CurJob is JobFight)
                FightBody.SetTarget(t);
            else
                JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFight", t, false));
        }

        public override bool ReduceDamage(float v, Npc from, g_emElementKind element = g_emElementKind.None)
        {
            // Base returns false for an npc that is already dead, so the fight body does not react
            // to hits on a corpse.
            if (!base.ReduceDamage(v, from, element))
                return false;
            FightBody.OnBeReduceDamage(from);
            // Hp was clamped at 0 by the base call. HealthState becomes Dead only after the job is
            // interrupted and the fight ended, so IsDeath is still false during those two calls.
            if (Hp <= 0)
            {
                JobEngine.InterruptJob("Dead");
                FightBody.FightEnd();
                HealthState = g_emNpcHealthState.Dead;
            }
            return true;
        }

        public void MoveTo(int key)
        {
            // View must already exist, which OnPutDown ensures, or setting its position fails.
            Key = key;
            view.transform.position = Pos;
        }

        public override void OnPutDown(int key, Map m)
        {
            base.OnPutDown(key, m);
            // Each put down makes a new view object. OnPickUp destroys it, so a pick up and then a
            // put down leaves one view.
            view = ResourceLoader.Inst.NewGameObject("Npc/NpcView").GetComponent<NpcView>();
            view.npc = this;
            view.gameObject.layer = g_CustomLayer.NpcSpr;
            view.transform.position = Pos;
        }

        public override void OnPickUp()
        {
            base.OnPickUp();
            ResourceLoader.Destroy(view.gameObject);
        }
    }

    public class NpcEquip
    {
        /// <summary>
        /// One item per slot. EquipItem overwrites the slot and does not return the item it
        /// replaces.
        /// </summary>
        private readonly Dictionary<g_emEquipType, ItemThing> slots = new Dictionary<g_emEquipType, ItemThing>();

        public ItemThing GetEquipReal(g_emEquipType type)
        {
            ItemThing item;
            return slots.TryGetValue(type, out item) ? item : null;
        }

        // An item made unusable counts as no equipment.
        public ItemThing GetEquip(g_emEquipType type)
        {
            ItemThing item = GetEquipReal(type);
            // An item with Actable false stays in the slot, and GetEquipReal still returns it.
            return item != null && item.Actable ? item : null;
        }

        public void EquipItem(g_emEquipType type, ItemThing item)
        {
            slots[type] = item;
        }

        public ItemThing UnEquipItem(g_emEquipType type, bool drop, int key)
        {
            ItemThing item = GetEquipReal(type);
            if (item == null)
                return null;
            slots.Remove(type);
            // With drop, the item goes onto the world's map at key. Otherwise it is only handed
            // back to the caller.
            if (drop)
                item.OnPutDown(key, World.Instance.map);
            return item;
        }
    }
}
