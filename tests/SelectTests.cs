/*
 * Covers the select mode and the attack command mode that is entered from it. Map clicks go
 * through UILogicMgr, and the tests read the selection, the info text, the camera lock and the
 * produce list back from the singletons. Selection cycles through the kinds on one tile, skips
 * dead plants, falls back to the tile below an empty one and finds only NPCs in the dark.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using Xunit;
using XiaWorld;

public class SelectTests : GameTest
{
    static UILogicMode_Select Select => UILogicMode_Select.Instance;

    [Fact]
    public void ClickOnAnNpcSpriteSelectsItRaisesSelectNpcAndShowsIt()
    {
        var raised = new List<object>();
        // Collects the first argument of each SelectNpc event, which shows that the click raises
        // the event exactly once, with the NPC.
        EventMgr.Instance.RegisterEvent(g_emEvent.SelectNpc, objs => raised.Add(objs[0]));
        Click(4.5f, 4.5f);
        Assert.Same(Npc(1), Select.CurSelectThing);
        Assert.Equal(g_emSelectThingSort.Npc, Select.CurSelectType);
        Assert.Equal(new object[] { Npc(1) }, raised);
        Assert.True(Wnd_GameMain.Instance.m_info.visible);
        Assert.StartsWith("李青", Wnd_GameMain.Instance.m_info.text);
        Assert.Same(Npc(1), MapCamera.Instance.LockThing);
    }

    [Fact]
    public void RepeatedClicksOnOneTileCycleThroughItsKindsAndWrap()
    {
        var seen = new List<string>();
        // Six clicks on one tile: five kinds come in a fixed order, then the sixth click wraps
        // back to the NPC.
        for (int i = 0; i < 6; i++)
        {
            Click(20.5f, 14.5f);
            seen.Add(Select.CurSelectType + ":" + (Select.CurSelectThing != null ? Select.CurSelectThing.GetName() : Select.CurSelectArea.Name));
        }
        Assert.Equal(new[] { "Npc:灵兔", "Item:精铁", "Plant:松树", "StorageSpace:仓库", "Building:石墙", "Npc:灵兔" }, seen);
        // Clicking another tile and coming back starts the cycle over at the NPC.
        Click(20.5f, 14.5f);
        Click(4.5f, 4.5f);
        Click(20.5f, 14.5f);
        Assert.Equal(g_emSelectThingSort.Npc, Select.CurSelectType);
    }

    [Fact]
    public void DeadPlantsAreSkippedEmptyTilesTryBelowAndRightClicksSelectNothing()
    {
        Click(5.5f, 12.5f);
        Assert.Equal(g_emSelectThingSort.PlantSpace, Select.CurSelectType);
        Assert.Equal("灵田", Wnd_GameMain.Instance.m_info.text);
        Click(8.5f, 14.5f, 1);
        Assert.Equal("灵田", Select.CurSelectArea.Name);
        // Tile (8, 14) is empty, so the building at (8, 13) below it is picked.
        Click(8.5f, 14.5f);
        Assert.Equal(20, Select.CurSelectThing.ID);
        Click(12.5f, 2.5f);
        Assert.Equal(g_emSelectThingSort.None, Select.CurSelectType);
        Assert.False(Wnd_GameMain.Instance.m_info.visible);
        // Killing plant 30 drops it from the cycle, so the third click now lands on the storage
        // area.
        Get<PlantThing>(30).ReduceDamage(1000, null);
        Click(20.5f, 14.5f);
        Click(20.5f, 14.5f);
        Click(20.5f, 14.5f);
        Assert.Equal(g_emSelectThingSort.StorageSpace, Select.CurSelectType);
    }

    [Fact]
    public void JustThingTurnsSelectionOffOrKeepsOnlyThatThing()
    {
        // A value of -1 turns selection off; a thing ID lets only that thing be selected, and
        // areas are refused too.
        Select.JustThing = -1;
        Click(4.5f, 4.5f);
        Assert.Null(Select.CurSelectThing);
        Select.JustThing = 20;
        Click(4.5f, 4.5f);
        Assert.Null(Select.CurSelectThing);
        Click(5.5f, 12.5f);
        Assert.Null(Select.CurSelectArea);
        Click(8.5f, 13.5f);
        Assert.Equal(20, Select.CurSelectThing.ID);
    }

    [Fact]
    public void InTheDarkOnlyNpcsAreFound()
    {
        // An item on a dark tile is not found, while NPC 5 in the dark next to it is.
        Put<ItemThing>("Item_Iron", 2, 18);
        Click(2.5f, 18.5f);
        Assert.Equal(g_emSelectThingSort.None, Select.CurSelectType);
        Click(1.5f, 18.5f);
        Assert.Same(Npc(5), Select.CurSelectThing);
    }

    [Fact]
    public void SelectThingShowsAGivenThingAndClearSelectEmptiesIt()
    {
        // A building shows the produce list; an NPC hides it and takes the camera lock, and
        // ClearSelect undoes all of it.
        Select.SelectThing(Get<BuildingThing>(20));
        Assert.Equal(g_emSelectThingSort.Building, Select.CurSelectType);
        Assert.True(Wnd_GameMain.Instance.m_ProduceList.visible);
        Select.SelectThing(Npc(2));
        Assert.False(Wnd_GameMain.Instance.m_ProduceList.visible);
        Assert.Same(Npc(2), MapCamera.Instance.LockThing);
        Select.ClearSelect();
        Assert.Null(Select.CurSelectThing);
        Assert.Equal(g_emSelectThingSort.None, Select.CurSelectType);
        Assert.Null(MapCamera.Instance.LockThing);
        Assert.False(Wnd_GameMain.Instance.m_info.visible);
    }
}

public class AttackOrderTests : GameTest
{
    /// <summary>
    /// Selects the NPC and presses the attack button, which must switch the game to command mode.
    /// </summary>
    void EnterWith(int npc)
    {
        UILogicMode_Select.Instance.SelectThing(Npc(npc));
        Wnd_GameMain.Instance.m_Attack.onClick.Call();
        Assert.Equal(g_emUILogicMode.Command, UILogicMgr.Instance.CurMode.Mode);
    }

    [Fact]
    public void AClickOnAnEnemyOrdersTheSelectedNpcToFightIt()
    {
        Assert.Equal(PathTool.GetUIPath("icon_attack"), Wnd_GameMain.Instance.m_Attack.icon);
        EnterWith(2);
        Click(12.5f, 6.5f);
        Assert.True(Npc(2).FightBody.IsFighting);
        Assert.Equal(3, Npc(2).FightBody.Target.ID);
    }

    [Fact]
    public void ADragPreviewsEachEnemyAndOrdersThemAtItsEnd()
    {
        EnterWith(2);
        Input.mousePosition = new Vector3(11, 5);
        UILogicMgr.Instance.OnDragBegin(new Vector3(11, 5), 0);
        Assert.NotNull(MapCamera.Instance.DrawRectBegin);
        UILogicMgr.Instance.OnDraging(new Vector3(14, 9), 0);
        // Tiles 11 to 14 and 5 to 9 are both counted inclusively, giving 4 wide and 5 high.
        Assert.Equal("4x5", ((GTextField)Wnd_TipMouse.Instance.GetChild("text")).text);
        // During the drag, NPCs 3 and 4 only get preview icons; no order is given yet.
        Assert.Equal(new[] { Npc(3).Key, Npc(4).Key }, RenderPool.Instance.Icons.Keys);
        Assert.False(Npc(2).FightBody.IsFighting);
        UILogicMgr.Instance.OnDragEnd(new Vector3(14, 9), 0);
        // Ending the drag gives the order, here against NPC 4, and clears the icons, the tip and
        // the rectangle.
        Assert.Equal(4, Npc(2).FightBody.Target.ID);
        Assert.Empty(RenderPool.Instance.Icons);
        Assert.False(Wnd_TipMouse.Instance.isShowing);
        Assert.Null(MapCamera.Instance.DrawRectBegin);
    }

    [Fact]
    public void FriendsEmptyTilesAndTheDarkAreRefusedAndARightClickTurnsBack()
    {
        EnterWith(2);
        // NPC 1 is a friend, (9, 9) is empty and NPC 5 stands in the dark, so none of these clicks
        // starts a fight.
        Click(4.5f, 4.5f);
        Click(9.5f, 9.5f);
        Click(1.5f, 18.5f);
        Assert.False(Npc(2).FightBody.IsFighting);
        UILogicMgr.Instance.OnDragBegin(new Vector3(11, 5), 0);
        UILogicMgr.Instance.OnDraging(new Vector3(14, 9), 0);
        // A right click during a drag returns to select mode and removes the drag's previews.
        Click(14, 9, 1);
        Assert.Same(UILogicMode_Select.Instance, UILogicMgr.Instance.CurMode);
        Assert.Empty(RenderPool.Instance.Icons);
        Assert.False(Wnd_TipMouse.Instance.isShowing);
        Assert.Null(MapCamera.Instance.DrawRectBegin);
    }
}
