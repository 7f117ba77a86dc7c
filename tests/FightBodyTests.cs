/*
 * Tests FightBody, each npc's fight state, and in SkillTests its skill handling, on the shared
 * GameTest scene. The tests move npcs with MoveTo, start or end fights, deal damage with
 * ReduceDamage, and advance time either with Step or by setting World.Instance.TolSecond directly.
 * Results are read back from the bodies, FightMgr's camp lists, the npcs' jobs and flight, and a
 * Json.NET round trip of a body.
 */
using System.Linq;
using Newtonsoft.Json;
using Xunit;
using XiaWorld;
using XiaWorld.Fight;

public class FightBodyTests : GameTest
{
    [Fact]
    public void ScanningStartsAfterASecondOutsideTheDarkAndAFightCastsTheAttackFabao()
    {
        // With npc 2 moved to (3, 17), npc 1 must not be fighting after 0.9 s. By 1.2 s it must be
        // fighting npc 3, flying with one fabao cast, while npc 2 is still not fighting.
        Npc(2).MoveTo(GridMgr.Inst.GetKey(3, 17));
        Step(0.9f);
        Assert.False(Npc(1).FightBody.IsFighting);
        Step(0.3f);
        Assert.Equal(3, Npc(1).FightBody.Target.ID);
        Assert.True(Npc(1).IsFlying);
        Assert.Single(Npc(1).FightBody.FabaoIDs);
        Assert.False(Npc(2).FightBody.IsFighting);
    }

    [Fact]
    public void NoFabaoIsCastForAnEmptyItem()
    {
        // Npc 1's equipped fabao is drained to empty. Npc 1 and npc 2 then both fight npc 3
        // without casting any fabao, yet npc 1 still counts as fighting.
        Npc(1).Equip.GetEquip(g_emEquipType.AtkFabao).AddLing(-100);
        Npc(1).FightWith(Npc(3));
        Npc(2).FightWith(Npc(3));
        Step(0.1f);
        Assert.True(Npc(1).FightBody.IsFighting);
        Assert.Empty(Npc(1).FightBody.FabaoIDs);
        Assert.Empty(Npc(2).FightBody.FabaoIDs);
    }

    [Fact]
    public void TargetsAreFilteredByRankRaceFlightStateAndPath()
    {
        // Npc 5's first pick is thing 20, a building; once that building is Virtual it has no
        // pick. A rabbit put at (19, 18) is still not picked, but one at (18, 17) is.
        FightBody wolf = Npc(5).FightBody;
        Assert.Equal(20, wolf.FindNextTarget().ID);
        Get<BuildingThing>(20).BuildingState = g_emBuildingState.Virtual;
        Assert.Null(wolf.FindNextTarget());
        Put<Npc>("Npc_Rabbit", 19, 18);
        Assert.Null(wolf.FindNextTarget());
        var rabbit = Put<Npc>("Npc_Rabbit", 18, 17);
        Assert.Same(rabbit, wolf.FindNextTarget());

        // Npc 1 picks nobody at first and still nobody after npcs 5 and 4 start fighting. Only
        // once npc 1 is flying does it pick npc 4.
        Assert.Null(Npc(1).FightBody.FindNextTarget());
        wolf.FightBegin();
        Npc(4).FightBody.FightBegin();
        Assert.Null(Npc(1).FightBody.FindNextTarget());
        Npc(1).EnterFlying();
        Assert.Same(Npc(4), Npc(1).FightBody.FindNextTarget());
    }

    [Fact]
    public void ATargetIsDroppedTwiceTheWarningRangeFromWhereTheFightBegan()
    {
        FightBody fb = Npc(1).FightBody;
        // After the fight starts, npc 1 moved to (20, 19) keeps its target, but moved on to (23,
        // 19) drops it on the next FightBody step.
        Npc(1).FightWith(Npc(3));
        Npc(1).MoveTo(GridMgr.Inst.GetKey(20, 19));
        fb.Step(0.05f);
        Assert.NotNull(fb.Target);
        Npc(1).MoveTo(GridMgr.Inst.GetKey(23, 19));
        fb.Step(0.05f);
        Assert.Null(fb.Target);
    }

    [Fact]
    public void AnAttackersAngerRunsOutThirtySecondsAfterItsLastHit()
    {
        // After 20 s npc 5 is fighting. One hit from npc 1 keeps it fighting 25 s later, but 6 s
        // after that, 31 s past the hit, it has stopped and has no job.
        Step(20);
        Assert.True(Npc(5).FightBody.IsFighting);
        Npc(5).ReduceDamage(1, Npc(1));
        Step(25);
        Assert.True(Npc(5).FightBody.IsFighting);
        Step(6);
        Assert.False(Npc(5).FightBody.IsFighting);
        Assert.Null(Npc(5).JobEngine.CurJob);
    }

    [Fact]
    public void AFightingDisciplLandsNearAGroundedTargetAndTakesOffAgainFarAway()
    {
        // Fighting npc 5 makes npc 1 fly. One FightBody step at (2, 16) lands it, and one at (6,
        // 16) takes it up again. Npc 2 starting the same fight from (15, 13) does not take off.
        Npc(1).FightWith(Npc(5));
        Assert.True(Npc(1).IsFlying);
        Npc(1).MoveTo(GridMgr.Inst.GetKey(2, 16));
        Npc(1).FightBody.Step(0.05f);
        Assert.False(Npc(1).IsFlying);
        Npc(1).MoveTo(GridMgr.Inst.GetKey(6, 16));
        Npc(1).FightBody.Step(0.05f);
        Assert.True(Npc(1).IsFlying);
        var room = GridMgr.Inst.GetKey(15, 13);
        Npc(2).MoveTo(room);
        Npc(2).FightWith(Npc(5));
        Assert.False(Npc(2).IsFlying);
    }

    [Fact]
    public void HitsMakeNpcsStrikeBackRunAwayOrFightBack()
    {
        // A hit from npc 2 sets npc 5's target to npc 2 and its LastHit to 2. A hit on npc 6 gives
        // it a JobRunAway job that carries it away from npc 1 within 3 s and is over within 8 s
        // more. A hit from npc 4 turns npc 2 onto npc 4 and costs npc 2 one hp.
        Npc(5).ReduceDamage(1, Npc(2));
        Assert.Same(Npc(2), Npc(5).FightBody.Target);
        Assert.Equal(2, Npc(5).FightBody.LastHit);

        var rabbit = Npc(6);
        int before = GridMgr.Inst.sqrDistance(rabbit.Key, Npc(1).Key);
        rabbit.ReduceDamage(1, Npc(1));
        Assert.IsType<JobRunAway>(rabbit.JobEngine.CurJob);
        Step(3);
        Assert.True(GridMgr.Inst.sqrDistance(rabbit.Key, Npc(1).Key) > before);
        Step(8);
        Assert.Null(rabbit.JobEngine.CurJob);

        Npc(2).ReduceDamage(1, Npc(4));
        Assert.Same(Npc(4), Npc(2).FightBody.Target);
        Assert.Equal(99, Npc(2).Hp);
    }

    [Fact]
    public void FightsEndWhenNoEnemyIsLeftOrWhenInterrupted()
    {
        // Interrupting npc 1's fight must clear its fighting state, job and flight, and send its
        // fabao Back.
        Npc(1).FightWith(Npc(4));
        Step(0.1f);
        FabaoBase fab = FightMgr.Instance.FabaoMgr.GetFaBao(Npc(1).FightBody.FabaoID);
        Npc(1).FightBody.InterruptFight();
        Assert.False(Npc(1).FightBody.IsFighting);
        Assert.Null(Npc(1).JobEngine.CurJob);
        Assert.False(Npc(1).IsFlying);
        Assert.Equal(g_emFaBaoState.Back, fab.State);

        // With npc 3 dead and npc 4 fighting, npc 2 must move on to npc 4 within 0.1 s. Once npc 4
        // is dead too, npc 2 stops fighting and has no job.
        Npc(2).FightWith(Npc(3));
        Npc(4).FightBody.FightBegin();
        Npc(3).ReduceDamage(1000, null);
        Assert.Equal(g_emNpcHealthState.Dead, Npc(3).HealthState);
        Step(0.1f);
        Assert.Same(Npc(4), Npc(2).FightBody.Target);
        Npc(4).ReduceDamage(1000, null);
        Step(0.1f);
        Assert.False(Npc(2).FightBody.IsFighting);
        Assert.Null(Npc(2).JobEngine.CurJob);
    }

    [Fact]
    public void CampsMoveBetweenListsAndBodiesFollowTheMap()
    {
        FightBody fb = Npc(2).FightBody;
        // After SetCamp(Enemy, true), npc 2's body is still in the Player list. After
        // SetCamp(Player, true) and then a plain SetCamp(Friend), it is in Friend's list and not
        // in Player's.
        fb.SetCamp(g_emFightCamp.Enemy, true);
        Assert.Contains(fb, FightMgr.Instance.GetFightBodys(g_emFightCamp.Player));
        fb.SetCamp(g_emFightCamp.Player, true);
        fb.SetCamp(g_emFightCamp.Friend);
        Assert.DoesNotContain(fb, FightMgr.Instance.GetFightBodys(g_emFightCamp.Player));
        Assert.Contains(fb, FightMgr.Instance.GetFightBodys(g_emFightCamp.Friend));
        // Picking npc 2 up takes its body out of the camp list, and putting it down at its old key
        // puts it back.
        int key = Npc(2).Key;
        Npc(2).OnPickUp();
        Assert.DoesNotContain(fb, FightMgr.Instance.GetFightBodys(g_emFightCamp.Friend));
        Npc(2).OnPutDown(key, World.Instance.map);
        Assert.Contains(fb, FightMgr.Instance.GetFightBodys(g_emFightCamp.Friend));
    }

    [Fact]
    public void TheSavedStateIsWrittenAndReadWithTheTargetResolvedFromItsID()
    {
        // Round-trips npc 1's body through Json.NET while it fights npc 3. The loaded body must
        // resolve the very same npc 3 object and keep the fighting flag, camp, normal attack,
        // skill keys and fabao ids.
        Npc(1).FightWith(Npc(3));
        string json = JsonConvert.SerializeObject(Npc(1).FightBody);
        var loaded = JsonConvert.DeserializeObject<FightBody>(json);
        Assert.True(loaded.IsFighting);
        Assert.Same(Npc(3), loaded.Target);
        Assert.Equal(g_emFightCamp.Player, loaded.Camp);
        Assert.Equal("Skill_NormalAtk", loaded.NormalAttack);
        Assert.Equal(new[] { "Skill_NormalAtk" }, loaded.Skills.Keys);
        Assert.Equal(Npc(1).FightBody.FabaoIDs, loaded.FabaoIDs);
    }
}

public class SkillTests : GameTest
{
    /// <summary>
    /// Builds the cast data that CheckSkillCast, GetSkillTargets and GetSkillCastTarget read: the
    /// skill name, an optional target thing, and a target key that is 0 when none is given.
    /// </summary>
    static SkillCastData Cast(string skill, Thing thing = null, int key = 0) => new SkillCastData { Skill = skill, Thing = thing, TargetKey = key };

    [Fact]
    public void SkillsAreAddedReplacedAndRemoved()
    {
        FightBody fb = Npc(1).FightBody;
        // Adding Skill_FireBall sets UILogicMgr's MiniHelp to 37. After MiniHelp is cleared,
        // adding Skill_Heal to npcs 1 and 3 leaves it at 0.
        fb.AddSkill("Skill_FireBall");
        Assert.Equal(37, UILogicMgr.Instance.MiniHelp);
        UILogicMgr.Instance.MiniHelp = 0;
        fb.AddSkill("Skill_Heal");
        Npc(3).FightBody.AddSkill("Skill_Heal");
        Assert.Equal(0, UILogicMgr.Instance.MiniHelp);
        // SetNormalAttack puts Skill_Bind in place of Skill_NormalAtk among the skill keys rather
        // than adding it alongside.
        fb.SetNormalAttack("Skill_Bind");
        Assert.Equal(new[] { "Skill_Bind", "Skill_FireBall", "Skill_Heal" }, fb.Skills.Keys.OrderBy(k => k));
        fb.RemoveSkill("Skill_Heal");
        Assert.Equal(new[] { "Skill_Bind", "Skill_FireBall" }, fb.Skills.Keys.OrderBy(k => k));
    }

    [Fact]
    public void CheckSkillCastRefusesChantingLingPaceCoolDownAndMissingTargets()
    {
        FightBody fb = Npc(1).FightBody;
        // Game time is set through TolSecond. The normal attack needs a target; stamped by
        // RecoverCD at 0.5 s, it is refused at 0.75 s and allowed again at 1 s.
        World.Instance.TolSecond = 0.5f;
        Assert.False(fb.CheckSkillCast(Cast("Skill_NormalAtk")));
        fb.SetTarget(Npc(3));
        Assert.True(fb.CheckSkillCast(Cast("Skill_NormalAtk")));
        fb.RecoverCD("Skill_NormalAtk");
        World.Instance.TolSecond = 0.75f;
        Assert.False(fb.CheckSkillCast(Cast("Skill_NormalAtk")));
        World.Instance.TolSecond = 1;
        Assert.True(fb.CheckSkillCast(Cast("Skill_NormalAtk")));

        // Skill_FireBall stamped at 1 s is refused at 5.5 s and allowed at 6 s. Taking 490 ling
        // from npc 1 then makes it refused.
        fb.RecoverCD("Skill_FireBall");
        World.Instance.TolSecond = 5.5f;
        Assert.False(fb.CheckSkillCast(Cast("Skill_FireBall")));
        World.Instance.TolSecond = 6;
        Assert.True(fb.CheckSkillCast(Cast("Skill_FireBall")));
        Npc(1).AddLing(-490);
        Assert.False(fb.CheckSkillCast(Cast("Skill_FireBall")));

        // At 20 s, Roar needs no target, Thunder needs a target key and Bind needs a target thing.
        // With a Bind queued and moved into Casting, Shield is refused.
        World.Instance.TolSecond = 20;
        Assert.True(fb.CheckSkillCast(Cast("Skill_Roar")));
        Assert.False(fb.CheckSkillCast(Cast("Skill_Thunder")));
        Assert.True(fb.CheckSkillCast(Cast("Skill_Thunder", null, Npc(3).Key)));
        Assert.False(fb.CheckSkillCast(Cast("Skill_Bind")));
        Assert.True(fb.CheckSkillCast(Cast("Skill_Bind", Npc(4))));
        fb.CastSkill("Skill_Bind", Npc(4));
        fb.Casting = fb.WaitCast;
        Assert.False(fb.CheckSkillCast(Cast("Skill_Shield")));
    }

    [Fact]
    public void CastSkillQueuesItAndDropsAnInterruptibleChant()
    {
        FightBody fb = Npc(1).FightBody;
        // A cast during a Skill_FireBall chant drops the chant and queues the new skill with its
        // thing in WaitCast. During a Skill_Bind chant, casting Skill_Shield leaves the chant in
        // place.
        fb.Casting = Cast("Skill_FireBall");
        fb.CastSkill("Skill_Bind", Npc(3));
        Assert.Null(fb.Casting);
        Assert.Equal("Skill_Bind", fb.WaitCast.Skill);
        Assert.Same(Npc(3), fb.WaitCast.Thing);
        fb.Casting = Cast("Skill_Bind");
        fb.CastSkill("Skill_Shield");
        Assert.NotNull(fb.Casting);
    }

    [Fact]
    public void SkillTargetsFollowEachTargetTypeAndRadius()
    {
        FightBody fb = Npc(1).FightBody;
        int center;
        // Shield targets the caster, with the center at its own key. Body, and NormalAtk with no
        // target, give null. FireBall gives the current target and Bind the given thing. Thunder
        // at npc 3's key gives an empty list centred there, and Thunder with no key gives null.
        // Roar gives npcs 3 to 6 in that order.
        Assert.Equal(new[] { fb }, fb.GetSkillTargets(Cast("Skill_Shield"), out center));
        Assert.Equal(Npc(1).Key, center);
        Assert.Null(fb.GetSkillTargets(Cast("Skill_Body"), out center));
        Assert.Null(fb.GetSkillTargets(Cast("Skill_NormalAtk"), out center));
        fb.SetTarget(Npc(3));
        Assert.Equal(new[] { Npc(3).FightBody }, fb.GetSkillTargets(Cast("Skill_FireBall"), out center));
        Assert.Equal(new[] { Npc(4).FightBody }, fb.GetSkillTargets(Cast("Skill_Bind", Npc(4)), out center));
        Assert.Empty(fb.GetSkillTargets(Cast("Skill_Thunder", null, Npc(3).Key), out center));
        Assert.Equal(Npc(3).Key, center);
        Assert.Null(fb.GetSkillTargets(Cast("Skill_Thunder"), out center));
        Assert.Equal(new[] { 3, 4, 5, 6 }, fb.GetSkillTargets(Cast("Skill_Roar"), out center).Select(b => b.BindThing.ID));

        // Rain at (5, 4) takes in the caster, and npc 2 as well once npc 2 is fighting. Heal picks
        // the caster until npc 2's hp is set to 50, then picks npc 2 with the center at npc 2's
        // key.
        Assert.Equal(new[] { fb }, fb.GetSkillTargets(Cast("Skill_Rain", null, GridMgr.Inst.GetKey(5, 4)), out center));
        Npc(2).FightBody.FightBegin();
        Assert.Equal(new[] { fb, Npc(2).FightBody }, fb.GetSkillTargets(Cast("Skill_Rain", null, GridMgr.Inst.GetKey(5, 4)), out center));
        Assert.Equal(new[] { fb }, fb.GetSkillTargets(Cast("Skill_Heal"), out center));
        Npc(2).Hp = 50;
        Assert.Equal(new[] { Npc(2).FightBody }, fb.GetSkillTargets(Cast("Skill_Heal"), out center));
        Assert.Equal(Npc(2).Key, center);
    }

    [Fact]
    public void TheCastTargetAndKeyFollowTheTargetType()
    {
        FightBody fb = Npc(1).FightBody;
        int key;
        // Shield returns the caster. Roar returns no thing but the caster's key. Thunder returns
        // no thing and passes its key, 77, straight through. FireBall gives null before SetTarget
        // and afterwards the target with its key. Bind gives the given thing and its key.
        Assert.Same(Npc(1), fb.GetSkillCastTarget(Cast("Skill_Shield"), out key));
        Assert.Null(fb.GetSkillCastTarget(Cast("Skill_Roar"), out key));
        Assert.Equal(Npc(1).Key, key);
        Assert.Null(fb.GetSkillCastTarget(Cast("Skill_Thunder", null, 77), out key));
        Assert.Equal(77, key);
        Assert.Null(fb.GetSkillCastTarget(Cast("Skill_FireBall"), out key));
        fb.SetTarget(Npc(3));
        Assert.Same(Npc(3), fb.GetSkillCastTarget(Cast("Skill_FireBall"), out key));
        Assert.Equal(Npc(3).Key, key);
        Assert.Same(Npc(4), fb.GetSkillCastTarget(Cast("Skill_Bind", Npc(4)), out key));
        Assert.Equal(Npc(4).Key, key);
    }

    [Fact]
    public void CostingLingFollowsTheNpcsPropertyAndRecoverCDStampsTheTime()
    {
        // With SpellLingCostAddP at 0.5, one FireBall cost leaves npc 1 at 470 ling. RecoverCD
        // then stores the current TolSecond under the skill's key in Skills.
        Npc(1).Propertys["NpcFight_SpellLingCostAddP"] = 0.5f;
        Npc(1).FightBody.CostSkillLing("Skill_FireBall");
        Assert.Equal(470, Npc(1).LingV);
        Step(2);
        Npc(1).FightBody.RecoverCD("Skill_NormalAtk");
        Assert.Equal(World.Instance.TolSecond, Npc(1).FightBody.Skills["Skill_NormalAtk"]);
    }
}
