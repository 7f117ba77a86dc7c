/*
 * Tests flying artifacts (fabao) in fights on the shared GameTest scene of numbered npcs. Out
 * starts a fight and runs one game update so the attacker's fabao exists. The tests then change
 * its target, state, ling, height or position and advance time with Step or the fabao's own Step.
 * Assertions read the fabao, the npcs, the items and the stub render records (EffectPool.Played,
 * MapRender.StrikeCount, PlantView.Cut), not anything drawn.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using XiaWorld;
using XiaWorld.Fight;

public class FabaoTests : GameTest
{
    /// <summary>
    /// Starts the fight and runs one GameMain update so the attacker has cast its fabao, then looks
    /// it up by the id the attacker's FightBody records; GetFaBao gives null for an id with no
    /// fabao, as the recall test asserts.
    /// </summary>
    static FabaoBase Out(int npc, int target)
    {
        Npc(npc).FightWith(Npc(target));
        GameMain.Instance.Update();
        return FightMgr.Instance.FabaoMgr.GetFaBao(Npc(npc).FightBody.FabaoID);
    }

    /// <summary>
    /// Creates an item of the given def and gives it that much ling, ready for CastFabaoFromBag or
    /// CreateFaBao.
    /// </summary>
    static ItemThing NewItem(string def, float ling)
    {
        var item = (ItemThing)ThingMgr.Instance.CreateThing(def);
        item.AddLing(ling);
        return item;
    }

    [Fact]
    public void TheArtifactFliesToItsTargetAndHitsIt()
    {
        // Retargeting mid-fight to npc 4 moves the fabao already out onto npc 4's body, and the
        // test expects it not to be sent Back.
        FabaoBase fab = Out(1, 3);
        Npc(1).FightWith(Npc(4));
        Assert.Same(Npc(4).FightBody, fab.Target);
        Assert.True(Npc(1).FightBody.IsFighting);
        Assert.NotEqual(g_emFaBaoState.Back, fab.State);
        // Steps in 0.05 s slices for at most 10 s of game time (200 × 0.05), stopping once npc 4
        // has lost any of its 100 hp, so the test does not hang on the exact flight time.
        for (int i = 0; i < 200 && Npc(4).Hp == 100; i++)
            Step(0.05f);
        Assert.True(Npc(4).Hp < 100);
        // LastHit is expected to hold 1, the id of the npc whose fabao landed the hit.
        Assert.Equal(1, Npc(4).FightBody.LastHit);
    }

    [Fact]
    public void AHitOnABodyRollsTheFabaoElementAndLabelDamages()
    {
        FabaoBase fab = Out(1, 3);
        // A landed hit returns true. The damage may take one of two values: 16 or 19 from npc 3's
        // 100 hp, and 24 or 27 from npc 5's 150 hp, so either roll passes.
        Assert.True(Npc(3).FightBody.FB_BeHit(fab));
        Assert.Contains(100 - Npc(3).Hp, new[] { 16f, 19f });
        Assert.True(Npc(5).FightBody.FB_BeHit(fab));
        Assert.Contains(150 - Npc(5).Hp, new[] { 24f, 27f });
        // Once npc 3 is dead, a further hit on its body is refused and returns false.
        Npc(3).ReduceDamage(1000, null);
        Assert.False(Npc(3).FightBody.FB_BeHit(fab));
    }

    [Fact]
    public void EnemyArtifactsComeFirstAndLockCountsFollowTheTargets()
    {
        FabaoBase a = Out(1, 3);
        Step(0.1f);
        // Npc 3 casts its own sword. After a step each fabao must pick the other fabao over the
        // enemy bodies, and each must be locked by exactly one.
        FabaoBase b = Npc(3).FightBody.CastFabaoFromBag(NewItem("Item_FlyingSword", 100));
        Step(0.1f);
        Assert.Same(b, a.Target);
        Assert.Same(a, b.Target);
        Assert.Equal(1, a.FB_LockCount);
        Assert.Equal(1, b.FB_LockCount);
        // Clearing a's target must take its lock off b, dropping b's count to 0.
        a.SetTarget(null);
        Assert.Equal(0, b.FB_LockCount);
        // With b's lock count forced to 3, the test expects a to skip b and go for npc 3's body
        // instead.
        b.FB_LockCount = 3;
        a.Step(0.05f);
        Assert.Same(Npc(3).FightBody, a.Target);
        b.FB_LockCount = 0;
        // Aims a at b from b's own position in attack state. Once b is marked as needing ling, the
        // next step must leave b with no locks.
        a.SetTarget(b);
        a.SetPos(b.Pos);
        a.State = g_emFaBaoState.Atk;
        a.Step(0.05f);
        b.NeedLing = true;
        a.Step(0.05f);
        Assert.Equal(0, b.FB_LockCount);
    }

    [Fact]
    public void BodiesAreScoredByDistanceAndChantingAndAnimalsAreSkipped()
    {
        FabaoBase a = Out(1, 3);
        // Npc 6 is moved to (5, 5) and npc 3 is killed, so a must choose among the rest. It picks
        // npc 4, not npc 6.
        Npc(6).MoveTo(GridMgr.Inst.GetKey(5, 5));
        Npc(3).ReduceDamage(1000, null);
        a.Step(0.05f);
        Assert.Same(Npc(4).FightBody, a.Target);
        // Giving npc 5 the SkillSing flag and clearing the target makes npc 5 the next pick over
        // npc 4.
        Npc(5).AddSpecialFlag(g_emNpcSpecailFlag.SkillSing);
        a.SetTarget(null);
        a.Step(0.05f);
        Assert.Same(Npc(5).FightBody, a.Target);
    }

    [Fact]
    public void ArtifactHitsAreMutualAndKnockBackByBonusAndResistance()
    {
        FabaoBase a = Out(1, 3);
        FabaoBase b = Npc(3).FightBody.CastFabaoFromBag(NewItem("Item_FlyingSword", 100));
        // a must be in Atk for this hit. The hit costs b 10 ling (100 to 90), turns b onto a and
        // puts b in KnockBack until b's own steps end it.
        a.State = g_emFaBaoState.Atk;
        Vector3 p = b.Pos;
        b.FB_BeHit(a);
        Assert.Equal(90, b.Ling);
        Assert.Same(a, b.Target);
        Assert.Equal(g_emFaBaoState.KnockBack, b.State);
        // Steps b until KnockBack ends. The total push is expected to be between 4 and 5 units.
        while (b.State == g_emFaBaoState.KnockBack)
            b.Step(0.05f);
        Assert.InRange((b.Pos - p).magnitude, 4, 5);

        // With the attacker's repel distance raised by 5, the test expects a single 0.05 s step to
        // move b about 15 units (14.9 to 15.1).
        Npc(1).Propertys["NpcFight_FabaoRepelDistanceAddV"] = 5;
        p = b.Pos;
        b.FB_BeHit(a);
        b.Step(0.05f);
        Assert.InRange((b.Pos - p).magnitude, 14.9f, 15.1f);

        // With npc 3's repel resistance at 9 and a only waiting to attack, this hit gives no
        // knockback. The second and third hits together leave b at 75 ling, 15 below the 90 left
        // by the first.
        Npc(3).Propertys["NpcFight_FabaoRepelResistanceAddV"] = 9;
        a.State = g_emFaBaoState.WaitAtk;
        b.FB_BeHit(a);
        Assert.Equal(75, b.Ling);
        Assert.NotEqual(g_emFaBaoState.KnockBack, b.State);
    }

    [Fact]
    public void ADryArtifactRechargesFromItsOwnerOrIsRecalled()
    {
        FabaoBase fab = Out(1, 3);
        // Raises npc 1's fabao max ling by half. The expected refill of about 150, checked below,
        // matches 100 raised by half.
        Npc(1).Propertys["NpcFight_FabaoMaxLingAddP"] = 0.5f;
        // Emptying the fabao marks it NeedLing and parks it in Idle while it waits to be
        // recharged.
        fab.AddLing(-100);
        Assert.True(fab.NeedLing);
        Assert.Equal(g_emFaBaoState.Idle, fab.State);
        // After four seconds it must be refilled to about 150, and the owner's ling must sit
        // between 348 and 350, having paid for the refill.
        Step(4);
        Assert.False(fab.NeedLing);
        Assert.InRange(fab.Ling, 150, 152);
        Assert.InRange(Npc(1).LingV, 348, 350);

        // With GodFabao on, draining 200 must leave the fabao's ling unchanged.
        GameMain.Instance.GodFabao = true;
        fab.AddLing(-200);
        Assert.InRange(fab.Ling, 150, 152);
        GameMain.Instance.GodFabao = false;
        // With the owner drained and GodFabao off, emptying the fabao again sends it Back instead
        // of waiting in Idle.
        Npc(1).AddLing(-500);
        fab.AddLing(-200);
        Assert.Equal(g_emFaBaoState.Back, fab.State);
    }

    [Fact]
    public void ARecalledArtifactFliesHomeAndIsRemoved()
    {
        FabaoBase fab = Out(1, 3);
        // Puts the fabao 200 units from where it was, then ends the fight with warning range 0. It
        // must still be valid at 4.9 s of flight home. By 5.1 s it must be gone from FabaoMgr, its
        // id must be off the body and its equipment fabao must no longer count as fighting.
        fab.SetPos(fab.Pos + new Vector3(200, 0));
        Npc(1).FightBody.SetWarningRange(0);
        Npc(1).FightBody.InterruptFight();
        Assert.Equal(g_emFaBaoState.Back, fab.State);
        Step(4.9f);
        Assert.True(fab.IsVaild);
        Step(0.2f);
        Assert.Null(FightMgr.Instance.FabaoMgr.GetFaBao(fab.ID));
        Assert.Empty(Npc(1).FightBody.FabaoIDs);
        Assert.False(Npc(1).Equip.GetEquip(g_emEquipType.AtkFabao).Fabao.IsFighting);

        fab = Out(1, 3);
        // Recall with no argument removes the fabao only after the next step. Recall(true) removes
        // it at once and clears the owner's fabao ids.
        fab.Recall();
        Step(0.05f);
        Assert.False(fab.IsVaild);
        fab = Out(1, 3);
        fab.Recall(true);
        Assert.False(fab.IsVaild);
        Assert.Empty(Npc(1).FightBody.FabaoIDs);

        fab = Out(1, 3);
        // RecallFaBao(true) removes the fabao at once. The fight goes on, so the next step casts a
        // new fabao with a different id.
        Npc(1).FightBody.RecallFaBao(true);
        Assert.False(fab.IsVaild);
        Assert.Empty(Npc(1).FightBody.FabaoIDs);
        Step(0.05f);
        Assert.True(FightMgr.Instance.FabaoMgr.GetFaBao(Npc(1).FightBody.FabaoID).IsVaild);
        Assert.NotEqual(fab.ID, Npc(1).FightBody.FabaoID);
    }

    [Fact]
    public void AnArtifactWhoseOwnerCanNoLongerDoMagicFallsUnusable()
    {
        FabaoBase fab = Out(1, 3);
        ItemThing item = Npc(1).Equip.GetEquip(g_emEquipType.AtkFabao);
        // Killing the owner invalidates the fabao on the next step. Its item leaves the equip slot
        // and lies on the ground at the key under the fabao's last position. The item is no longer
        // Actable, so equipping it on npc 2 leaves npc 2's slot empty.
        Npc(1).ReduceDamage(1000, null);
        Step(0.05f);
        Assert.False(fab.IsVaild);
        Assert.Null(Npc(1).Equip.GetEquipReal(g_emEquipType.AtkFabao));
        Assert.True(item.AtG);
        Assert.Equal(GridMgr.Inst.Postion2Key(fab.Pos), item.Key);
        Assert.False(item.Actable);
        Npc(2).Equip.EquipItem(g_emEquipType.AtkFabao, item);
        Assert.Null(Npc(2).Equip.GetEquip(g_emEquipType.AtkFabao));
    }

    [Fact]
    public void FlyingLowItBreaksATallPlantWhichIsHarvested()
    {
        FabaoBase fab = Out(1, 3);
        PlantThing pine = Get<PlantThing>(30);
        // Pins the fabao at height 0 over (20.5, 14.5) for up to 3000 steps of 0.01 s. Position
        // and height are reset each step because the fabao's own flight would move it. The pine
        // must break, mark its view as cut and leave two Item_Wood on its tile.
        for (int i = 0; i < 3000 && pine.IsValid; i++)
        {
            fab.SetPos(new Vector3(20.5f, 14.5f));
            fab.Height = 0;
            fab.Step(0.01f);
        }
        Assert.False(pine.IsValid);
        Assert.True(pine.View.Cut);
        Assert.Equal(2, World.Instance.map.Things.All.Count(t => t.Key == pine.Key && t.def.Name == "Item_Wood"));
    }

    [Fact]
    public void APracticeArtifactStrikesWithoutDamage()
    {
        // Npc 1's equipped fabao is emptied so that only npc 2's practice fabao flies. Aimed at
        // npc 3, it must come within 1.5 units during 10 s while npc 3 keeps all 100 hp.
        Npc(1).Equip.GetEquip(g_emEquipType.AtkFabao).AddLing(-100);
        FabaoBase fab = Npc(2).FightBody.CastFabaoFromBag(NewItem("Item_FlyingSword", 100), g_emFaBaoMode.Practice);
        fab.SetTarget(Npc(3).FightBody);
        float min = float.MaxValue;
        for (int i = 0; i < 200; i++)
        {
            Step(0.05f);
            min = Mathf.Min(min, (fab.Pos - Npc(3).Pos).magnitude);
        }
        Assert.True(min < 1.5f);
        Assert.Equal(100, Npc(3).Hp);
    }

    [Fact]
    public void AZhenArtifactTargetsOnlyFightingDisciplesAndDiesWithItsItemWhenEmpty()
    {
        ItemThing item = NewItem("Item_FlyingSword", 50);
        // With npc 1 moved to (12, 8) and npc 2 fighting, npc 4's Zhen fabao must pick npc 2.
        // Draining npc 4 and then the fabao must remove both the fabao and its item, with effect
        // 51 recorded as played.
        Npc(1).MoveTo(GridMgr.Inst.GetKey(12, 8));
        Npc(2).FightBody.FightBegin();
        FabaoBase fab = Npc(4).FightBody.CastFabaoFromBag(item, g_emFaBaoMode.Zhen);
        Step(0.1f);
        Assert.Same(Npc(2).FightBody, fab.Target);
        Npc(4).AddLing(-100);
        fab.AddLing(-100);
        Assert.False(fab.IsVaild);
        Assert.False(item.IsValid);
        Assert.Contains(51, EffectPool.Instance.Played);
    }

    [Fact]
    public void AStormCloudStrikesItsOwnerUntilDrainedAndItsOwnersArtifactsAttackIt()
    {
        FabaoBase sword = Out(1, 3);
        ItemThing item = NewItem("Item_JieCloud", 20);
        FabaoBase cloud = FightMgr.Instance.FabaoMgr.CreateFaBao(item, Npc(2), 0, g_emFaBaoMode.Jie);
        // Before BeginJieCloud no strike happens. Once the cloud has begun, SetJieCloudProgress no
        // longer changes CloudP, which stays at 0.4.
        cloud.CloudDamage = 5000;
        cloud.SetJieCloudProgress(0.4f);
        Step(0.5f);
        Assert.Equal(0, MapRender.Instance.StrikeCount);
        cloud.BeginJieCloud();
        cloud.SetJieCloudProgress(0.9f);
        Assert.Equal(0.4f, cloud.CloudP);
        // After 1.05 s strikes have hit npc 2. Hp lost must equal the ling the cloud spent, in
        // multiples of 5, and npc 1's sword must not target the cloud.
        Step(1.05f);
        Assert.True(MapRender.Instance.StrikeCount > 0);
        Assert.Equal(100 - Npc(2).Hp, 20 - cloud.Ling);
        Assert.Equal(0, (20 - cloud.Ling) % 5);
        Assert.NotSame(cloud, sword.Target);

        // A fabao cast by the cloud's own owner must target the cloud, and within 10 s the cloud
        // and its item must be gone.
        FabaoBase own = Npc(2).FightBody.CastFabaoFromBag(NewItem("Item_FlyingSword", 100));
        Step(0.1f);
        Assert.Same(cloud, own.Target);
        Step(10);
        Assert.False(cloud.IsVaild);
        Assert.False(item.IsValid);
    }

    [Fact]
    public void AStormCloudWhoseOwnerIsGoneBeforeItBeginsIsKilled()
    {
        ItemThing item = NewItem("Item_JieCloud", 20);
        FabaoBase cloud = FightMgr.Instance.FabaoMgr.CreateFaBao(item, Npc(2), 0, g_emFaBaoMode.Jie);
        // Removing the owner before the cloud begins must kill both the cloud and its item on the
        // next step.
        ThingMgr.Instance.RemoveThing(Npc(2), false);
        Step(0.05f);
        Assert.False(cloud.IsVaild);
        Assert.False(item.IsValid);
    }
}
