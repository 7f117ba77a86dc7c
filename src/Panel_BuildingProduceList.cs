/*
 * Shows a building's production queue in a FairyGUI list and sends each row's button clicks to
 * that building's production machine. SetBuilding has to be called first. After that, OnUpdate
 * sets the list's item count from m_lisProduceList every frame, FairyGUI renders the rows through
 * RenderShowListItem, and row 0 is rendered again each frame. Every row handler finds its task by
 * the row's child index in the list, so a row's position must match its task's position in the
 * machine's list. The loop button saves that index in OnLoopTaskIndex and opens one shared popup
 * menu, and the menu callback applies the chosen loop count to that index.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using XiaWorld;
public class Panel_BuildingProduceList : Panel_Base
{
    GList m_list;
    BuildingThing Building;
    /// <summary>
    /// One popup is shared by every row. Each entry's data2 holds the loop count that
    /// MenuItemCallback passes on: 10, 50, -1 for endless or 0 to cancel.
    /// </summary>
    PopupMenu LoopMenu = new PopupMenu();
    /// <summary>
    /// Row index saved by LoopTask for MenuItemCallback to read once a menu entry is picked.
    /// Because all rows share one menu, the last loop button clicked decides which task is changed.
    /// </summary>
    int OnLoopTaskIndex = 0;
    /// <summary>
    /// Attaches the renderer and builds the loop menu once. No rows appear until SetBuilding gives
    /// a building.
    /// </summary>
    public Panel_BuildingProduceList(GList list)
    {
        m_list = list;
        m_list.itemRenderer = RenderShowListItem;
        LoopMenu.AddItem("循环十次", MenuItemCallback).data2 = 10;
        LoopMenu.AddItem("循环五十次", MenuItemCallback).data2 = 50;
        LoopMenu.AddItem("无限循环", MenuItemCallback).data2 = -1;
        LoopMenu.AddItem("取消循环", MenuItemCallback).data2 = 0;
    }
    /// <summary>
    /// Fills one row from the task at the same index in m_lisProduceList, so Building must be set
    /// and index must be within that list.
    /// </summary>
    private void RenderShowListItem(int index, GObject obj)
    {
        XiaWorld.UI.InGame.UI_Bnt_ProduceItem item = obj as XiaWorld.UI.InGame.UI_Bnt_ProduceItem;
        var data = Building.ProduceMachine.m_lisProduceList[index];
        item.icon = data.thingDef.GetTexPath();
        item.m_icon.color = data.thingDef.Color;

        item.title = data.name;
        item.m_Element.visible = false;
        // The count is shown as, for example, "X3" only when it is above 1, so a single item shows
        // no count.
        if (data.Count > 1)
        {
            item.m_count.text = "X" + data.Count;
        }
        else
        {
            item.m_count.text = string.Empty;
        }

        // The move-up button is hidden on the first row, which has no row above it.
        if (index >= 1)
        {
            item.m_Up.visible = true;
        }
        else
        {
            item.m_Up.visible = false;
        }
        // A Loop value of 0 means not looping. Any other value, -1 included, marks the toggle and
        // is shown as a number.
        item.m_Loop.selected = data.Loop != 0;
        if(data.Loop != 0)
        {
            item.m_Loop.m_counttxt.text = data.Loop.ToString();
        }else 
        {
            item.m_Loop.m_counttxt.text = " ";
        }
        // progress goes straight into fillAmount, so it is read as a fraction from 0 to 1.
        item.m_loading.fillAmount = data.progress;
        item.m_Del.SetSelectedPage("Yes");
        // Rows are recycled, so each handler is removed before it is added to avoid stacking.
        item.m_n14.onClick.Remove(RemoveTask);
        item.m_n14.onClick.Add(RemoveTask);
        item.m_Loop.onClick.Remove(LoopTask);
        item.m_Loop.onClick.Add(LoopTask);
        item.m_Up.onClick.Remove(UpTask);
         item.m_Up.onClick.Add(UpTask);
        string tp = data.thingDef.ThingName + "\n" + data.thingDef.Desc;
       
        // A material can be chosen only when the building definition sets SelectProduceStuff above
        // zero. The right-click handler is removed in the other branch so that a recycled row does
        // not keep it.
        if (Building.def.Building.SelectProduceStuff > 0)
        {
            if (data.StuffDef != null)
            {
                item.m_Stuff.icon = data.StuffDef.GetTexPath();
                item.m_Stuff.m_icon.color = data.StuffDef.Color;
            }
            else {
                // With no material chosen, the row shows the generic any-material icon.
                item.m_Stuff.icon = PathTool.GetUIPath("icon_anything");
            }
            item.m_SelectStuff.SetSelectedPage("Yes");
            item.onRightClick.Remove(ChangeStuff);
            item.onRightClick.Add(ChangeStuff);
        }
        else
        {
            item.m_SelectStuff.SetSelectedPage("No");
            item.onRightClick.Remove(ChangeStuff);
        }
        // A positive Maker is the ID of the thing assigned to this task. Its name is added to the
        // tooltip, and data and data2 carry the maker and building IDs that the hover handlers
        // read back.
        if(data.Maker > 0)
        {
            tp += "\n\n"+string.Format("{0}指定",ThingMgr.Instance.FindThingByID(data.Maker).GetName());
            item.data = data.Maker;
            item.data2 = Building.ID;
            item.onRollOver.Remove(OnProduceBntTouchBegin);
            item.onRollOver.Add(OnProduceBntTouchBegin);
            item.onRollOut.Remove(OnProduceBntTouchEnd);
            item.onRollOut.Add(OnProduceBntTouchEnd);
        }else
        {
            // Zeroing the IDs and removing the hover handlers stops a recycled row from drawing
            // the previous task's maker line.
            item.data = 0;
            item.data2 = 0;
            item.onRollOver.Remove(OnProduceBntTouchBegin);
            item.onRollOut.Remove(OnProduceBntTouchEnd);
        }
        item.tooltips = tp;
    }
    /// <summary>
    /// The button's parent is the row, so the row's child index in the list is the task index.
    /// </summary>
    void LoopTask(EventContext context)
    {
        var button = (GButton)context.sender;
        int index = m_list.GetChildIndex(button.parent);
        OnLoopTaskIndex = index;
        LoopMenu.Show();
        
    }
    /// <summary>
    /// Asks the production machine to move the clicked row's task up. The list shows the new order
    /// on the next OnUpdate.
    /// </summary>
    void UpTask(EventContext context)
    {
        var button = (GButton)context.sender;
        int index = m_list.GetChildIndex(button.parent);
        Building.ProduceMachine.UpTask(index);
    }
     /// <summary>
     /// context.data is the picked menu entry. Its data2 is the loop count, which is applied to the
     /// row saved in OnLoopTaskIndex.
     /// </summary>
     void MenuItemCallback(EventContext context)
    {
        GButton item = context.data as GButton;
        if (item == null || Building == null || Building.ProduceMachine == null) return;
        Building.ProduceMachine.LoopTask(OnLoopTaskIndex,(int)item.data2);
    }
    void OnProduceBntTouchBegin(EventContext context)
    {
        GObject sender = context.sender as GObject;
        int npcID = (int)sender.data;
        int buildID = (int)sender.data2;
        var npc = ThingMgr.Instance.FindThingByID(npcID) as Npc;
        MapRender.Instance.LineView.SetLineBegin(998, npc);
        MapRender.Instance.LineView.LinkTarget(ThingMgr.Instance.FindThingByID(buildID), 998);
    }
    /// <summary>
    /// When the pointer leaves, calls SetLine with the same id 998 that the hover handler used.
    /// RemoveTask makes the same call.
    /// </summary>
    void OnProduceBntTouchEnd(EventContext context)
    {
        MapRender.Instance.LineView.SetLine(998);
    }
     /// <summary>
     /// Removes the clicked row's task and records the same removal as a replay command with the
     /// building ID and index. It then calls SetLine(998) as roll-out does, because the hovered row
     /// has gone.
     /// </summary>
     void RemoveTask(EventContext context)
    {
        var button = (GButton)context.sender;
        int index = m_list.GetChildIndex(button.parent);

        Building.ProduceMachine.RemoveTask(index, true);
        ReplayMgr.Instance.RecordCMD(new ReplayCommandBuildingProduce(Building.ID, index, true));
        MapRender.Instance.LineView.SetLine(998);
    }
    /// <summary>
    /// Runs on right-click. The sender here is the row itself, so its own child index is the task
    /// index.
    /// </summary>
    private void ChangeStuff(EventContext context)
    {
        var button = context.sender as XiaWorld.UI.InGame.UI_Bnt_ProduceItem;
        int index = m_list.GetChildIndex(button);
        var data = Building.ProduceMachine.m_lisProduceList[index];
        // The material can change only before work begins: progress must be 0 and getting must be
        // false. Otherwise the player is told the task is in progress.
        if(data.progress == 0 && !data.getting)
        {
            Wnd_SelectStuff.Instance.Select(data.thingDef,
            (def) =>{
                // Picking the current material does nothing. A null pick means any material and
                // shows the generic icon.
                if(def == data.StuffDef){ return; }
                if(def != null)
                {
                    button.m_Stuff.icon = def.GetTexPath(-1);
                    button.m_Stuff.m_icon.color = def.Color;
                    data.StuffDef = def;
                }else 
                {
                    data.StuffDef = null;
                    button.m_Stuff.icon = "res/Sprs/ui/icon_anything";
                }
                // The machine is told only after data.StuffDef holds the new choice.
                Building.ProduceMachine.UpdateTaskBeg(data);
            });
        }else 
        {
            Wnd_Message.Show("正在进行中，不能修改原材料。");
        }
    }
    public void SetBuilding(BuildingThing bd)
    {
        this.Building = bd;
    }

    public override void OnShow(object[] objs = null)
    {
    }

    public override void OnHide()
    {
    }

    /// <summary>
    /// Every frame, the task count sets how many rows exist, and row 0 is rendered again so that
    /// the first task's progress bar keeps moving.
    /// </summary>
    public override void OnUpdate(float dt)
    {
        if (Building != null)
        {
            m_list.numItems = Building.ProduceMachine.m_lisProduceList.Count;
        }
        else
        {
            m_list.numItems = 0;
        }
        if (m_list.numItems > 0)
        {
            // The gap shrinks as the queue grows. 1 task gives Lerp(6, -30, 0.05) = 4.2, cast to
            // 4. 10 tasks give -12. 20 or more give -30, since Lerp clamps t to 1, so the rows
            // overlap to fit.
            m_list.columnGap = (int)Mathf.Lerp(6, -30, m_list.numItems / 20.0f);
            m_list.itemRenderer(0, m_list.GetChildAt(0));
        }
    }
}
