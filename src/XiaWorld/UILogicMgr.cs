using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    // Holds the map modes and hands the current one the map input, with the cell under the point.
    public class UILogicMgr
    {
        public static UILogicMgr Instance { get; private set; }
        private readonly Dictionary<g_emUILogicMode, UILogicModeBase> modes = new Dictionary<g_emUILogicMode, UILogicModeBase>();
        private readonly HashSet<int> shownhelps = new HashSet<int>();
        public UILogicModeBase CurMode { get; private set; }
        // the mini help on screen, 0 none
        public int MiniHelp;

        public UILogicMgr()
        {
            Instance = this;
        }

        public void AddMode(UILogicModeBase mode)
        {
            modes[mode.Mode] = mode;
        }

        public UILogicModeBase GetMode(g_emUILogicMode mode)
        {
            return modes[mode];
        }

        public void ChangeMode(g_emUILogicMode mode, params object[] objs)
        {
            if (CurMode != null)
                CurMode.OnModeLeave();
            CurMode = modes[mode];
            CurMode.OnModeEnter(objs);
        }

        private int Key(Vector3 pos)
        {
            return GridMgr.Inst.Postion2Key(pos);
        }

        // A right click leaves a mode that allows it for Select.
        public void OnClickMap(Vector3 pos, int bnt)
        {
            if (bnt == 1 && CurMode.Mode != g_emUILogicMode.Select && CurMode.TurnBack())
                ChangeMode(g_emUILogicMode.Select);
            else
                CurMode.OnClickMap(pos, Key(pos), bnt);
        }

        public void OnDragBegin(Vector3 pos, int bnt)
        {
            CurMode.OnDragBegin(pos, Key(pos), bnt);
        }

        public void OnDraging(Vector3 pos, int bnt)
        {
            CurMode.OnDraging(pos, Key(pos), bnt);
        }

        public void OnDragEnd(Vector3 pos, int bnt)
        {
            CurMode.OnDragEnd(pos, Key(pos), bnt);
        }

        public void OnUpdate(float dt)
        {
            CurMode.OnUpdate(Key(Input.mousePosition), dt);
        }

        // once: a help already shown is not shown again
        public void ShowMiniHelp(int id, bool once)
        {
            if (once && !shownhelps.Add(id))
                return;
            MiniHelp = id;
        }
    }
}
