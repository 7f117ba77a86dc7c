/*
 * Gives each test a freshly started game: every test instance adds a GameMain component to a new
 * GameObject, and Dispose removes every thing from ThingMgr afterwards. Step advances time by
 * calling Update directly, and the helpers find, place and click things through shared singletons,
 * so tests run one at a time.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using XiaWorld;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts GameMain on the shipped world, as Unity would, for each test.
public abstract class GameTest : IDisposable
{
    protected readonly GameMain Game = new GameObject("GameMain").AddComponent<GameMain>();

    public void Dispose()
    {
        // Copies the values first, so that RemoveThing cannot alter the dictionary while it is
        // being enumerated.
        foreach (Thing t in ThingMgr.Instance.Things.Values.ToList())
            ThingMgr.Instance.RemoveThing(t, false);
    }

    protected void Step(float seconds)
    {
        // Runs seconds / deltaTime updates, rounded to the nearest whole number; a step shorter
        // than half a frame runs none.
        for (int i = (int)Math.Round(seconds / Time.deltaTime); i > 0; i--)
            Game.Update();
    }

    protected static T Get<T>(int id) where T : Thing => (T)ThingMgr.Instance.FindThingByID(id);
    protected static Npc Npc(int id) => Get<Npc>(id);

    protected static void Click(float x, float y, int bnt = 0) => UILogicMgr.Instance.OnClickMap(new Vector3(x, y), bnt);

    protected static T Put<T>(string def, int x, int y) where T : Thing
    {
        var t = (T)ThingMgr.Instance.CreateThing(def);
        t.OnPutDown(GridMgr.Inst.GetKey(x, y), World.Instance.map);
        return t;
    }
}

public class StartTests : GameTest
{
    [Fact]
    public void TheShippedWorldStartsAndEnemiesInRangeEngage()
    {
        Assert.Same(UILogicMode_Select.Instance, UILogicMgr.Instance.CurMode);
        Assert.False(Npc(1).FightBody.IsFighting);
        Step(5);
        Assert.Equal(3, Npc(1).FightBody.Target.ID);
        Assert.Single(Npc(1).FightBody.FabaoIDs);
        Assert.Equal(1, Npc(3).FightBody.Target.ID);
        Assert.True(Npc(3).Hp < 100);
        Assert.Equal(20, Npc(5).FightBody.Target.ID);
    }
}
