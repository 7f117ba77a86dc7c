/*
 * Shares the click and drag-rectangle flow of map modes that act on things or grid cells. A
 * subclass names its target thing type (None for plain cells), decides in CheckThing which keys or
 * things qualify, and acts on them in Apply2Thing. This base looks up the thing at each key,
 * filters it through DoCheckThing (which also rejects fogged grids), applies, and then reports
 * through OnApplyFinish whether anything was applied. A drag previews the qualifying cells while
 * the pointer moves and applies to the whole rectangle on release. OnModeEnter must run before any
 * click or drag, because it fetches the map that every handler uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    //这个类抽象了在地图上进行物品选择的通用行为
    public abstract class UILogicMode_SelectThingsBase : UILogicModeBase
    {
        protected abstract bool CheckThing(int key,Thing t =null );
        protected abstract void Apply2Thing(int key,Thing t = null);
        protected abstract g_emThingType GetThingType();

        /// <summary>
        /// When false, no thing is looked up and only the key is checked and applied. When true
        /// with a target type of None, clicks and drag releases take the same key-only path.
        /// </summary>
        protected bool SelectThing = true;
        protected bool IsDraging = false;
        /// <summary>
        /// When false, the rectangle drag is turned off but single clicks still work.
        /// </summary>
        protected bool CanDrag = true;
        /// <summary>
        /// CheckFog lets DoCheckThing reject fogged grids. CheckMapVaild makes every handler skip
        /// keys the map reports as invalid.
        /// </summary>
        protected bool CheckFog = true;
        protected bool CheckMapVaild = true;
        
        /// <summary>
        /// Tile index painted on the SelectUI layer for preview cells outside Command mode.
        /// OnModeEnter resets it to -1, so a subclass has to set it after calling base.OnModeEnter.
        /// </summary>
        protected int TiledID = -1;

        /// <summary>
        /// Drag start. Every drag position is shifted by half a cell before GetRectGrid, so both
        /// corners of the rectangle are measured the same way.
        /// </summary>
        private int beginkey;
        private Map map;
        private Vector3 beginpos;
        
        protected UILogicMode_SelectThingsBase()
        {
            
        }

        #region  interface
        public override void OnModeEnter(params object[] objs)
        {
            // Clears any leftover preview icons and fetches the current map.
            RenderPool.Instance.RemoveALLUIIcon();
            map=WorldMgr.Instance.curWorld.map;
            TiledID = -1;
        }

        public override void OnDestroy()
        {
            
        }
        

        /// <summary>
        /// Ends any drag and removes all preview output (the tip, icons, screen rectangle and
        /// SelectUI tiles), so nothing is left on screen after the mode changes.
        /// </summary>
        public override void OnModeLeave()
        {
            if(Wnd_TipMouse.Instance != null)
            {
                Wnd_TipMouse.Instance.Hide();
            }
            IsDraging = false;
            RenderPool.Instance.RemoveALLUIIcon();
            MapCamera.Instance.DrawRectBegin = null;
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
        }
        
        public override void OnClickMap(Vector3 v, int key ,int bnt){
            // Clicks are ignored during a drag and for any button other than 0.
            if(IsDraging || bnt != 0)
            {
                return;
            }
            if(CheckMapVaild && !map.CheckKeyVaild(key)) {
                return;
            }
            bool did = false;
            if(SelectThing)
            {
                var type = GetThingType();
                if(type != g_emThingType.None)
                {
                    // An NPC target is found by a collider at the click point rather than by grid
                    // lookup. The key is still passed to the checks.
                    if(type ==  g_emThingType.Npc)
                    {
                        Collider2D col = Physics2D.OverlapPoint(v,1 << g_CustomLayer.NpcSpr);
                        if(col != null)
                        {
                            Npc npc = col.GetComponentInParent<NpcView>().npc;
                            if(npc.def.SelectAble > 0 && DoCheckThing(key,npc))
                            {

                                did = true;
                                Apply2Thing(key,npc);
                            }
                        }
                        
                    }else {
                        Thing t = map.Things.GetThingAtGrid(key,GetThingType());
                        // Other thing types use the thing at the grid, and it must be IsValid
                        // before it is checked.
                        if(t!=null &&t.IsValid)
                        {
                            if(DoCheckThing(key,t))
                            {
                                did = true;
                                Apply2Thing(key,t);
                            }
                        }
                    }
                }else 
                {
                    if(DoCheckThing(key))
                    {
                        did =true;
                        Apply2Thing(key);
                    }
                }
            }
            else{
                if(DoCheckThing(key))
                {
                    did = true;
                    Apply2Thing(key);
                }
            }
            // Called for every click that passes the early checks, with did true only if
            // Apply2Thing ran.
            OnApplyFinish(did);
            
        }

        /// <summary>
        /// A key is rejected as fogged only when both it and the grid above are dark. For example,
        /// a dark key under a lit grid still goes on to CheckThing.
        /// </summary>
        protected bool DoCheckThing(int key ,Thing t= null)
        {
            if(CheckFog)
            {
                //检查下面的迷雾
                bool dark = false;
                int upkey = GridMgr.Inst.GetGrid(key, g_emGridDir.Up);
                if(GridMgr.Inst.KeyVaild(upkey))
                {
                    dark = map.IsInDark(upkey);
                }
                if(map.IsInDark(key) && dark)
                {
                    return false;
                }
            }
            return CheckThing(key,t);
        }
        /// <summary>
        /// lastkey stops the preview from being rebuilt while the pointer stays in one grid.
        /// OnDragBegin resets it to 0.
        /// </summary>
        int lastcount = 0;
        int lastkey = 0;
        public override void OnDragBegin(Vector3 pos, int key,int bnt)
        {
            // In Command mode a left press starts the screen rectangle even when dragging is off.
            // The drag itself starts only for button 0, a positive key and CanDrag.
            if(bnt ==0)
            if(Mode == g_emUILogicMode.Command)
            {
                MapCamera.Instance.DrawRectBegin = Input.mousePosition;
            }
            if(bnt != 0 || key <= 0 || !CanDrag)return;
            IsDraging = true;
            beginpos = pos + new Vector3(0.5f,0.5f,0);
            beginkey = key;
            lastkey = 0;
        }
        /// <summary>
        /// Each time the pointer enters a new grid, the whole preview is rebuilt: icons and tiles
        /// are cleared, then every qualifying cell in the rectangle is marked.
        /// </summary>
        public override void OnDraging(Vector3 pos, int key,int bnt)
        {
            if(bnt !=0 || !CanDrag || !IsDraging)return;
            Vector3 endpos = pos + new Vector3(0.5f,0.5f,0);
            int endkey = GridMgr.Inst.Postion2Key(endpos);
            if(endkey == lastkey)return;
            lastkey = endkey;
            List<int> list = GridMgr.Inst.GetRectGrid(beginpos,endpos);
            int[] p1 =  GridMgr.Inst.Key2P(beginkey);
            int[] p2 =  GridMgr.Inst.Key2P(key);
            // The size tip counts cells inclusively. For example, dragging from grid 3,4 to 5,4
            // shows |3-5|+1 by |4-4|+1, which is 3x1.
            Wnd_TipMouse.Instance.Show(string.Format("{0}x{1}",Mathf.Abs(p1[0] - p2[0]) + 1,Mathf.Abs(p1[1] - p2[1]) + 1));
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
            RenderPool.Instance.RemoveALLUIIcon();
            for(int i=0;i<list.Count;i++)
            {
                int k = list[i];
                if(CheckMapVaild && !map.CheckKeyVaild(k)) {
                    continue;
                }
                // Unlike the apply paths, the preview passes whatever GetThingAtGrid returns, null
                // included, to DoCheckThing.
                Thing t = map.Things.GetThingAtGrid(k,GetThingType());
                if(DoCheckThing(k,t)){
                    // Command mode draws the mode's icon on each cell, but draws none when the
                    // icon is empty or ends in icon_ban. Other modes paint TiledID tiles instead.
                    if(Mode == g_emUILogicMode.Command){
                        if(!string.IsNullOrEmpty(icon) && !icon.EndsWith("icon_ban"))
                        {
                            RenderPool.Instance.AddUIIcon(k,icon);
                        }
                    }else 
                        MapRender.Instance.SetTileData(g_emTileMapType.SelectUI,k,0,TiledID);
                }
                
                
            }
            lastcount = list.Count;
        }

        protected virtual void OnApplyFinish(bool did)
        {
            
        }
        public override void OnDragEnd(Vector3 pos, int key, int bnt)
        {
            // The tip, and for button 0 the screen rectangle, are cleared even when no drag was
            // running. Cells are applied only for an active drag.
            if(Wnd_TipMouse.Instance != null)
            {
                Wnd_TipMouse.Instance.Hide();
            }
            if(bnt == 0)
            {
                MapCamera.Instance.DrawRectBegin = null;
            }
            if(!IsDraging || !CanDrag) return;
            RenderPool.Instance.RemoveALLUIIcon();
            IsDraging = false;
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
            
            // Covers the same rectangle as the preview, from the drag start to the release point.
            List<int> list = GridMgr.Inst.GetRectGrid(beginpos,pos + new Vector3(0.5f,0.5f,0));
          
            bool did = false;
            for(int i=0;i<list.Count;i++)
            {
                int k = list[i];
                if(CheckMapVaild && !map.CheckKeyVaild(k)) {
                    continue;
                }
                if(SelectThing)
                {
                    g_emThingType  t = GetThingType();
                    if(t != g_emThingType.None)
                    {
                        Thing thing = map.Things.GetThingAtGrid(k,GetThingType());
                        if(thing != null && thing.IsValid )
                        {
                            if(DoCheckThing(k,thing))
                            {
                                did = true;
                                Apply2Thing(k,thing);
                            }
                            
                        }
                    }else{
                        if(DoCheckThing(k))
                        {
                            did = true;
                            Apply2Thing(k);
                        }
                    }
                }
                
                else {
                     if(DoCheckThing(k))
                     {
                        did = true;
                        Apply2Thing(k);
                    }
                    
                }

            }
            // OnApplyFinish runs once for the whole rectangle, with did true if any cell was
            // applied.
            OnApplyFinish(did);
        }
        #endregion
    }
}
