/*
 * Checks the produce queue panel of building 20, which the constructor selects with a map click
 * and then lets update. The queue starts with three tasks: the first is half done with iron, the
 * second loops ten times on any material, and the third is tied to NPC 1. Tests fire the rows'
 * FairyGUI events, then compare the rows with the machine's task list; the rows catch up with the
 * list after a Step.
 */
using System.Linq;
using FairyGUI;
using Xunit;
using XiaWorld;
using XiaWorld.UI.InGame;

public class ProduceTests : GameTest
{
    public ProduceTests()
    {
        Click(8.5f, 13.5f);
        Step(0.2f);
    }

    static GList List => Wnd_GameMain.Instance.m_ProduceList;
    static UI_Bnt_ProduceItem Row(int i) => (UI_Bnt_ProduceItem)List.GetChildAt(i);
    static ProduceMachine Machine => Get<BuildingThing>(20).ProduceMachine;
    static string[] Names => Machine.m_lisProduceList.Select(t => t.name).ToArray();

    [Fact]
    public void TheRowsShowTheSelectedBuildingsQueue()
    {
        Assert.Equal(3, List.numItems);
        Assert.Equal(0, List.columnGap);
        Assert.Equal("精铁长剑", Row(0).title);
        Assert.Equal("res/Sprs/item/Sword", Row(0).icon);
        Assert.Equal("X3", Row(0).m_count.text);
        Assert.False(Row(0).m_Up.visible);
        Assert.False(Row(0).m_Loop.selected);
        // The first task is half done, so it also counts as in progress when a later test tries to
        // change its material.
        Assert.Equal(0.5f, Row(0).m_loading.fillAmount);
        Assert.Equal("res/Sprs/item/Iron", Row(0).m_Stuff.icon);
        Assert.Equal("Yes", Row(0).m_SelectStuff.selectedPage);
        Assert.Equal(string.Empty, Row(1).m_count.text);
        Assert.True(Row(1).m_Loop.selected);
        Assert.Equal("10", Row(1).m_Loop.m_counttxt.text);
        Assert.Equal("res/Sprs/ui/icon_anything", Row(1).m_Stuff.icon);
        Assert.Equal("飞剑\n以精铁炼成的飞剑。\n\n李青指定", Row(2).tooltips);
        // Seven more tasks bring the queue to ten; after a step the rows draw closer together,
        // with a gap of -12.
        for (int i = 0; i < 7; i++)
            Machine.AddTask(new ProduceTask { thingDef = ThingMgr.Instance.GetDef("Item_Sword") });
        Step(0.1f);
        Assert.Equal(-12, List.columnGap);
    }

    [Fact]
    public void TheDeleteButtonRemovesItsTaskRecordsItAndClearsTheLine()
    {
        // Hovering row 2 first draws its maker line, so the delete that follows must remove that
        // line again.
        Row(2).onRollOver.Call();
        Row(1).m_n14.onClick.Call();
        Assert.Equal(new[] { "精铁长剑", "飞剑" }, Names);
        // Exactly one replay command is recorded, and it names building 20 and the removed index
        // 1.
        var cmd = (ReplayCommandBuildingProduce)ReplayMgr.Instance.Commands.Single();
        Assert.Equal(20, cmd.BuildingID);
        Assert.Equal(1, cmd.Index);
        Assert.Empty(MapRender.Instance.LineView.Lines);
        Step(0.1f);
        Assert.Equal(2, List.numItems);
    }

    [Fact]
    public void TheLoopMenuSetsTheLoopOfTheRowThatOpenedIt()
    {
        // Each menu label is paired with the Loop value it must set: ten, fifty, -1 and 0 in turn;
        // the menu closes after each pick.
        foreach (var (item, loop) in new[] { ("循环十次", 10), ("循环五十次", 50), ("无限循环", -1), ("取消循环", 0) })
        {
            Row(2).m_Loop.onClick.Call();
            var menu = (GComponent)GRoot.inst.GetChild("PopupMenu");
            menu.GetChild(item).onClick.Call();
            Assert.Equal(loop, Machine.m_lisProduceList[2].Loop);
            Assert.Null(GRoot.inst.GetChild("PopupMenu"));
        }
        // Row 1 keeps the ten it started with, so only the row that opened the menu changes.
        Assert.Equal(10, Machine.m_lisProduceList[1].Loop);
    }

    [Fact]
    public void TheUpButtonMovesItsTaskOnePlacePerClick()
    {
        Step(1);
        Row(2).m_Up.onClick.Call();
        Assert.Equal(new[] { "精铁长剑", "飞剑", "长剑" }, Names);
    }

    [Fact]
    public void ARightClickChangesTheMaterialOfATaskNotYetBegun()
    {
        Row(1).onRightClick.Call();
        Assert.True(Wnd_SelectStuff.Instance.isShowing);
        // The window lists three choices; choosing the first one clears the material, as the steps
        // below show.
        Assert.Equal(new[] { "任意", "精铁", "赤铜" }, Enumerable.Range(0, 3).Select(i => Wnd_SelectStuff.Instance.GetChildAt(i).text));
        Wnd_SelectStuff.Instance.GetChild("赤铜").onClick.Call();
        Assert.False(Wnd_SelectStuff.Instance.isShowing);
        Assert.Equal("Item_Copper", Machine.m_lisProduceList[1].StuffDef.Name);
        Assert.Equal("赤铜长剑", Machine.m_lisProduceList[1].name);
        Assert.Equal("res/Sprs/item/Copper", Row(1).m_Stuff.icon);
        Row(1).onRightClick.Call();
        Wnd_SelectStuff.Instance.GetChild("任意").onClick.Call();
        Assert.Null(Machine.m_lisProduceList[1].StuffDef);
        Assert.Equal("res/Sprs/ui/icon_anything", Row(1).m_Stuff.icon);
        Row(1).onRightClick.Call();
        // A map click elsewhere closes the window without making a choice.
        Click(12.5f, 2.5f);
        Assert.False(Wnd_SelectStuff.Instance.isShowing);
    }

    [Fact]
    public void ATaskInProgressOrGettingItsMaterialsKeepsItsMaterial()
    {
        // Row 0 is in progress and row 2 is now fetching materials, so both right clicks show a
        // message instead of the window; clicking the message dismisses it.
        Machine.m_lisProduceList[2].getting = true;
        foreach (int row in new[] { 0, 2 })
        {
            Row(row).onRightClick.Call();
            Assert.False(Wnd_SelectStuff.Instance.isShowing);
            var msg = (GComponent)GRoot.inst.GetChild("Message");
            Assert.Equal("正在进行中，不能修改原材料。", msg.GetChild("text").text);
            msg.onClick.Call();
        }
        Assert.Equal("Item_Iron", Machine.m_lisProduceList[0].StuffDef.Name);
    }

    [Fact]
    public void HoveringARowWithAMakerDrawsALineFromThatNpc()
    {
        Row(0).onRollOver.Call();
        Assert.Empty(MapRender.Instance.LineView.Lines);
        Row(2).onRollOver.Call();
        // Row 2 has a maker, so a line from NPC 1 to building 20 is stored under key 998; row 0
        // has no maker and draws nothing.
        Assert.Equal(new Thing[] { Npc(1), Get<BuildingThing>(20) }, MapRender.Instance.LineView.Lines[998]);
        Row(2).onRollOut.Call();
        Assert.Empty(MapRender.Instance.LineView.Lines);
        // After the move, row 2 holds the task that used to be row 1, which has no maker.
        Row(2).m_Up.onClick.Call();
        Step(0.1f);
        Row(2).onRollOver.Call();
        Assert.Empty(MapRender.Instance.LineView.Lines);
    }
}
