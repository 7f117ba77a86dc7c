/*
 * Handles plain selection on the map. A left click picks an NPC, item, building, plant or virtual
 * building, or a plant, room or storage area, at the clicked grid, and the main window shows it.
 * Clicking the same grid again moves through these kinds in turn, because LastSort records where
 * the next search starts. If nothing is found, the grid below is tried. SelectThing selects a
 * given thing directly, while ClearSelect resets the selection fields, camera lock and info
 * window; both select paths call it first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    public class UILogicMode_Select : UILogicModeBase
    {
        /// <summary>
        /// The newest instance is stored in the static Instance, and OnDestroy sets it back to
        /// null.
        /// </summary>
        public UILogicMode_Select() {
            Mode = g_emUILogicMode.Select;
            Instance = this;
        }

        public static UILogicMode_Select Instance {get; private set;}
        public g_emSelectThingSort CurSelectType {get; private set;}

        public Thing CurSelectThing{get; private set;}
        public AreaBase CurSelectArea {get; private set;}
        /// <summary>
        /// Grid key of the last search. SelectObj compares the new key with it to decide whether
        /// the kind cycle restarts at Npc.
        /// </summary>
        public int CurSelectKey {get; private set;}
        /// <summary>
        /// When nonzero, SelectObj keeps only the thing with this ID and drops any area or other
        /// thing. When it is -1, OnClickMap ignores clicks.
        /// </summary>
        public int JustThing = 0;

        public override void OnModeEnter(params object[] objs)
        {
            
        }

        public override void OnDestroy()
        {
            Instance = null;
        }
        
        //选择物品 
        private void SelectObj(Vector3 pos,int k){
            // The selection is cleared first, so a click that finds nothing leaves no selection at
            // all.
            ClearSelect();
            // keydark is the grid's own darkness, which blocks item, building and plant picks.
            // dark records whether the fog also covers the grid above.
            bool valid = GridMgr.Inst.KeyVaild(k);
            bool dark = false;
            bool keydark = World.Instance.map.IsInDark(k);
            int upkey = GridMgr.Inst.GetGrid(k, g_emGridDir.Up);
            if(GridMgr.Inst.KeyVaild(upkey))
            {
                dark = MapRender.Instance.Fog.IsInDrak(upkey);
            }
            //选择小人
            if(MapRender.Instance.Fog.IsInDrak(pos) && dark)
            {
                Collider2D col = Physics2D.OverlapPoint(pos,1 << g_CustomLayer.NpcSpr);
                if (col != null)
                {
                    Npc npc = col.GetComponentInParent<NpcView>().npc;

                    if(npc.FightBody.IsAttacker && npc.def.SelectAble > 0)
                    {
                        CurSelectThing = npc;
                        CurSelectType = g_emSelectThingSort.Npc;
                        return;
                    }
                }
            }
            // A click on a new grid restarts the cycle at Npc. A repeat click goes on from the
            // kind after the last one found.
            if(k != CurSelectKey)
            {
                LastSort = g_emSelectThingSort.Npc;
            }
            Map map = WorldMgr.Instance.curWorld.map;
            CurSelectKey = k;
            g_emSelectThingSort sort = g_emSelectThingSort.None;
            // Each kind is tried once, starting at LastSort and wrapping past Max back to Npc. For
            // example, if LastSort is the last kind before Max, i=0 checks that kind and i=1 gives
            // n equal to Max, which wraps to Npc.
            for(int i=0;i<(int)g_emSelectThingSort.Max;i++)
            {
                int n = (int)LastSort + i;
                if(n >= (int)g_emSelectThingSort.Max)
                {
                    n = n - (int)g_emSelectThingSort.Max + (int)g_emSelectThingSort.Npc;
                }
                // Each case either finds a match and jumps to __end, or breaks out of the switch
                // so that the loop tries the next kind.
                switch(n){
                    case (int)g_emSelectThingSort.Npc:
                    {
                        // NPCs are found by a sprite collider hit test at the exact click point,
                        // not by grid.
                        Collider2D col = Physics2D.OverlapPoint(pos,1 << g_CustomLayer.NpcSpr);
                        if(col != null)
                        {
                            CurSelectThing = col.GetComponentInParent<NpcView>().npc;
                        }
                        if(CurSelectThing == null || CurSelectThing.def.SelectAble == 0 ||CurSelectThing.IsHide)
                        {
                            CurSelectThing = null;
                            break;
                        }
                        sort = g_emSelectThingSort.Npc;
                        CurSelectType = g_emSelectThingSort.Npc;
                        goto __end;
                    }
                    case (int)g_emSelectThingSort.Item:
                    {
                        // The item, building and plant cases skip invalid or dark grids. A hidden
                        // or unselectable thing counts as no match and leaves CurSelectThing null.
                        if(!valid||keydark)break;
                        CurSelectThing = map.Things.GetThingAtGrid(k,g_emThingType.Item);
                        if(CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || CurSelectThing.IsHide)
                        {
                            CurSelectThing = null;
                            break;
                        }
                        sort = g_emSelectThingSort.Item;
                        CurSelectType = g_emSelectThingSort.Item;
                        goto __end;
                    }
                    case (int)g_emSelectThingSort.Building:
                    {
                        if(!valid||keydark)break;
                        CurSelectThing = map.Things.GetThingAtGrid(k,g_emThingType.Building);
                        if(CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || CurSelectThing.IsHide)
                        {
                            CurSelectThing = null;
                            break;
                        }
                        sort = g_emSelectThingSort.Building;
                        CurSelectType = g_emSelectThingSort.Building;
                        goto __end;
                    }
                    case (int)g_emSelectThingSort.Plant:
                    {
                        if(!valid||keydark)break;
                        CurSelectThing = map.Things.GetThingAtGrid(k,g_emThingType.Plant);
                        // Plants must also not be dead to be selected.
                        if(CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || (CurSelectThing as PlantThing).PlantState == g_emPlantState.Dead || CurSelectThing.IsHide)
                        {
                            CurSelectThing = null;
                            break;
                        }
                        sort = g_emSelectThingSort.Plant;
                        CurSelectType = g_emSelectThingSort.Plant;
                        goto __end;
                    }
                    case (int)g_emSelectThingSort.PlantSpace:
                    {
                        // Area cases check only that the key is valid, not darkness. A plant area
                        // is looked up as "Plant" first, then as "DisciplePlant".
                        if(!valid)break;
                        CurSelectArea = AreaMgr.Instance.CheckArea(k,"Plant");
                        if(CurSelectArea == null)
                        {
                            CurSelectArea = AreaMgr.Instance.CheckArea(k,"DisciplePlant");
                        }
                        if(CurSelectArea == null)break;
                        CurSelectType = g_emSelectThingSort.PlantSpace;
                        sort = CurSelectType;
                        goto __end;
                    }
                    case (int)g_emSelectThingSort.RoomSpace:
                    {
                         if(!valid)break;
                        CurSelectArea = AreaMgr.Instance.CheckArea(k,"Room");
                        if(CurSelectArea == null)break;
                        CurSelectType = g_emSelectThingSort.RoomSpace;
                        sort = CurSelectType;
                        goto __end;
                    }
                    case (int)g_emSelectThingSort.StorageSpace:
                    {
                        if(!valid)break;
                        CurSelectArea = AreaMgr.Instance.CheckArea(k,"Storage");
                        if(CurSelectArea == null)break;
                        CurSelectType = g_emSelectThingSort.StorageSpace;
                        sort = CurSelectType;
                        goto __end;
                    }
                    case (int)g_emSelectThingSort.VBuilding:
                    {
                        if(!valid)break;
                        // The first virtual building on the grid is shown as a Building selection,
                        // but sort records VBuilding so that the cycle goes on from the kind after
                        // it.
                        List<BuildingThing> bds= map.Things.GetVirtualBuildings(k);
                        if(bds!=null && bds.Count > 0)
                        {
                            
                            CurSelectThing = bds[0];
                            CurSelectType = g_emSelectThingSort.Building;
                            sort = g_emSelectThingSort.VBuilding;
                            goto __end;
                        }
                        break;
                    }
                }
            }
            // The next search on this grid starts one kind after the one found. When nothing was
            // found, sort is None, so the next start is the kind after None, or Npc if that
            // reaches Max.
            __end:
            LastSort = (g_emSelectThingSort)((int)sort + 1);
            if(LastSort >= g_emSelectThingSort.Max)
            {
                LastSort = g_emSelectThingSort.Npc;
            }
            // With JustThing set, a thing with another ID or any area turns the result into None.
            if(JustThing != 0)
            {
                if((CurSelectThing!= null && CurSelectThing.ID != JustThing)
                    || CurSelectArea!= null)
                {
                    sort = g_emSelectThingSort.None;
                }
            }
            // A None result clears all three fields together, so callers never get a partial
            // selection.
            if(sort == g_emSelectThingSort.None)
            {
                CurSelectArea = null;
                CurSelectThing = null;
                CurSelectType = g_emSelectThingSort.None;
            }

        }

        /// <summary>
        /// Kind where the next search starts. It persists across clicks so that repeated clicks on
        /// one grid move through overlapping things.
        /// </summary>
        private g_emSelectThingSort LastSort = g_emSelectThingSort.Npc;
        /// <summary>
        /// Selects a known thing without searching, and keeps the kind cycle's start as it was.
        /// Thing types other than building, item, NPC and plant leave CurSelectType at None,
        /// although CurSelectThing is still set. Selecting an NPC fires SelectNpc, as a click does.
        /// </summary>
        public void SelectThing(Thing t)
        {
            ClearSelect();
            CurSelectKey = t.Key;
            switch (t.ThingType)
            {
                case g_emThingType.Building:
                    CurSelectType = g_emSelectThingSort.Building;
                    break;
                case g_emThingType.Item:
                    CurSelectType = g_emSelectThingSort.Item;
                    break;
                case g_emThingType.Npc:
                    CurSelectType = g_emSelectThingSort.Npc;
                    break;
                case g_emThingType.Plant:
                    CurSelectType = g_emSelectThingSort.Plant;
                    break;
                default:
                    break;
            }
            CurSelectThing = t;
            if(CurSelectType == g_emSelectThingSort.Npc)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.SelectNpc,CurSelectThing as Npc);
            }
            Wnd_GameMain.Instance.ShowThingInfo(t);
        }
        /// <summary>
        /// Also frees the camera from any locked thing when a camera exists, and clears the main
        /// window's info and selection. CurSelectKey is kept, so the kind cycle survives a clear.
        /// </summary>
        public void ClearSelect()
        {
            CurSelectThing = null;
            CurSelectArea = null;
            CurSelectType = g_emSelectThingSort.None;
            if( MapCamera.Instance != null)
                MapCamera.Instance.LockAtThing(null);
            Wnd_GameMain.Instance.ShowThingInfo(null);
            Wnd_GameMain.Instance.CancelSelect();

        }

        public override void OnClickMap(Vector3 v, int k, int bnt)
        {
            // Only button 0 selects.
            if(isdraging || bnt != 0)
            {
                return;
            }
            if(JustThing == -1)
            {
                return;
            }
            SelectObj(v,k);
            if(CurSelectType  == g_emSelectThingSort.None)
            {
                // When nothing is found, the grid below is searched once with the same click
                // point, so NPC hit tests still use the original position.
                k = GridMgr.Inst.GetGrid(k,g_emGridDir.Down);
                if(GridMgr.Inst.KeyVaild(k)) {
                    SelectObj(v,k);
                }
            }
            if(CurSelectType == g_emSelectThingSort.Npc)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.SelectNpc,CurSelectThing as Npc);
            }
            // The info window is updated after every click, and receives nulls when nothing was
            // picked.
            Wnd_GameMain.Instance.ShowThingInfo(CurSelectThing,CurSelectArea);
        }

        private Vector3 dragbegin;
	    private bool isdraging;
        public override void OnDragBegin(Vector3 pos,int key,int bnt)
        {
            base.OnDragBegin(pos,key,bnt);
        }
        
        public override void OnDragEnd(Vector3 pos, int key,int bnt)
        {
            base.OnDragEnd(pos,key,bnt);
        }

        

    }
}
