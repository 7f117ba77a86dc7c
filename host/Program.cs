// Unity's part and no more: creates the GameMain object, calls its Update once a frame, and turns
// the commands read from standard input into map input and UI events, printing what a player sees.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using FairyGUI;
using UnityEngine;
using XiaWorld;
using XiaWorld.Fight;

static class Program
{
    /// <summary>
    /// The single game object that every command drives; Main sets it once, before reading any
    /// input.
    /// </summary>
    static GameMain game;

    static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        // In Unity, AddComponent runs Awake at once, so the defs, world, managers and windows all
        // exist before the first command is read.
        game = new GameObject("GameMain").AddComponent<GameMain>();
        string line;
        // Reads until standard input ends or until a line whose first word is quit; quit itself is
        // not echoed.
        while ((line = Console.ReadLine()) != null)
        {
            // Because of RemoveEmptyEntries, words may be separated by several spaces, and a blank
            // or all-space line gives an empty array, which is skipped.
            string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0)
                continue;
            if (a[0] == "quit")
                break;
            Console.WriteLine("> " + line);
            try
            {
                // Only bad numbers, missing words and unknown commands print the usage line; any
                // other exception leaves the loop and ends the program.
                Run(a);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine("usage: step S | click X Y [B] | drag X1 Y1 X2 Y2 [B] | ui PATH [click|rightclick|over|out] | show | quit");
            }
        }
    }

    /// <summary>
    /// The invariant culture means coordinates and seconds always use a dot, as in 2.5, whatever
    /// the machine's locale; a bad number throws FormatException.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Run(string[] a)
    {
        switch (a[0])
        {
            case "step":
                // Runs as many frames as fit in S seconds at the current frame time, rounded: with
                // deltaTime 0.02, step 1 gives 50 Update calls, and a zero or negative S runs
                // none.
                for (int i = (int)Math.Round(F(a[1]) / Time.deltaTime); i > 0; i--)
                    game.Update();
                break;
            case "click":
                // The mouse position is set before the call so that code reading
                // Input.mousePosition sees the clicked point; the optional B is the button, 0 when
                // left out.
                Input.mousePosition = new Vector3(F(a[1]), F(a[2]));
                UILogicMgr.Instance.OnClickMap(Input.mousePosition, a.Length > 3 ? int.Parse(a[3]) : 0);
                break;
            case "drag":
                Drag(new Vector3(F(a[1]), F(a[2])), new Vector3(F(a[3]), F(a[4])), a.Length > 5 ? int.Parse(a[5]) : 0);
                break;
            case "ui":
                Fire(a[1], a.Length > 2 ? a[2] : "click");
                break;
            case "show":
                Show();
                break;
            default:
                // An unknown command word throws here so that Main prints the usage line.
                throw new FormatException();
        }
    }

    // Begin, one move per cell on the way, end.
    static void Drag(Vector3 from, Vector3 to, int bnt)
    {
        Input.mousePosition = from;
        UILogicMgr.Instance.OnDragBegin(from, bnt);
        // n is the larger of the x and y distances, truncated: from (2,3) to (7.5,4) gives n = 5
        // and moves at 0.2, 0.4, up to 1.0 of the way, the last one on the end point itself.
        // Points less than a cell apart give n = 0, so only begin and end are sent.
        int n = (int)Math.Max(Math.Abs(to.x - from.x), Math.Abs(to.y - from.y));
        for (int i = 1; i <= n; i++)
        {
            Input.mousePosition = Vector3.Lerp(from, to, (float)i / n);
            UILogicMgr.Instance.OnDraging(Input.mousePosition, bnt);
        }
        Input.mousePosition = to;
        UILogicMgr.Instance.OnDragEnd(to, bnt);
    }

    // PATH: child names or indexes from the root, joined by '/'.
    static void Fire(string path, string evt)
    {
        GObject obj = GRoot.inst;
        foreach (string part in path.Split('/'))
        {
            var com = obj as GComponent;
            // A part that parses as a number below the child count picks a child by index; any
            // other part is looked up by name. A non-component on the way, or no match, ends the
            // walk with a message.
            obj = com == null ? null : (int.TryParse(part, out int i) && i < com.numChildren ? com.GetChildAt(i) : com.GetChild(part));
            if (obj == null)
            {
                Console.WriteLine("no UI object " + path);
                return;
            }
        }
        // Any event word other than rightclick, over or out falls back to click.
        var listener = evt == "rightclick" ? obj.onRightClick : evt == "over" ? obj.onRollOver : evt == "out" ? obj.onRollOut : obj.onClick;
        listener.Call();
    }

    static void Show()
    {
        Console.WriteLine("== UI ==");
        ShowUI(GRoot.inst, "");
        Console.WriteLine("== Map ==");
        var select = UILogicMode_Select.Instance;
        // The selected name comes from the selected thing, else from the selected area, else it is
        // left empty.
        Console.WriteLine("mode {0}, selected {1} {2}, camera on {3}, mini help {4}", UILogicMgr.Instance.CurMode.Mode, select.CurSelectType,
            select.CurSelectThing != null ? select.CurSelectThing.GetName() : select.CurSelectArea?.Name, MapCamera.Instance.LockThing?.GetName(), UILogicMgr.Instance.MiniHelp);
        foreach (var l in MapRender.Instance.LineView.Lines)
            Console.WriteLine("line {0}: {1} -> {2}", l.Key, l.Value[0]?.GetName(), l.Value[1]?.GetName());
        foreach (var i in RenderPool.Instance.Icons)
            Console.WriteLine("icon at {0}: {1}", Cell(i.Key), i.Value);
        // Each tile entry lists the cells it covers as (x,y).
        foreach (var t in MapRender.Instance.Tiles)
            Console.WriteLine("tiles {0}: {1}", t.Key, string.Join(" ", t.Value.Keys.Select(Cell)));
        if (MapCamera.Instance.DrawRectBegin != null)
            Console.WriteLine("drawing a rectangle from " + MapCamera.Instance.DrawRectBegin);
        Console.WriteLine("lightning strikes {0}, time {1:0.0}s", MapRender.Instance.StrikeCount, World.Instance.TolSecond);
        Console.WriteLine("== Npcs ==");
        // Only Npcs are listed; each line ends with the current job name, then one segment for
        // each artifact the fight body holds, looked up by ID in FabaoMgr.
        foreach (Npc npc in ThingMgr.Instance.Things.Values.OfType<Npc>())
        {
            FightBody fb = npc.FightBody;
            Console.Write("#{0} {1} {2} {3} hp {4:0}/{5:0} ling {6:0} {7}{8}{9} {10}", npc.ID, npc.GetName(), fb.Camp, Cell(npc.Key), npc.Hp, npc.def.Hp,
                npc.LingV, npc.HealthState, fb.IsFighting ? " fighting " + fb.Target?.GetName() : "", npc.IsFlying ? " flying" : "", npc.JobEngine.CurJob?.jobdef.Name);
            foreach (int id in fb.FabaoIDs)
            {
                FabaoBase f = FightMgr.Instance.FabaoMgr.GetFaBao(id);
                Console.Write(" | artifact {0} {1} {2} ling {3:0} at {4}", f.ID, f.FromItem.GetName(), f.State, f.Ling, f.Pos);
            }
            Console.WriteLine();
        }
    }

    static string Cell(int key)
    {
        // Converts a cell key back to (x,y): on a map 10 wide, key 23 is (22 % 10, 22 / 10) =
        // (2,2).
        int[] p = GridMgr.Inst.Key2P(key);
        return "(" + p[0] + "," + p[1] + ")";
    }

    static void ShowUI(GObject obj, string indent)
    {
        var sb = new StringBuilder(indent + obj.name);
        if (!obj.visible)
            sb.Append(" [hidden]");
        if (!string.IsNullOrEmpty(obj.text))
            sb.Append(" \"" + obj.text.Replace("\n", " / ") + "\"");
        // A button's icon is not printed, and a loader's color is printed only when the loader has
        // an icon.
        if (obj is not GButton && !string.IsNullOrEmpty(obj.icon))
            sb.Append(" icon=" + obj.icon);
        if (obj is GLoader loader && !string.IsNullOrEmpty(loader.icon))
            sb.Append(" color=" + loader.color);
        if (obj is GImage img)
            sb.Append(" fill=" + img.fillAmount);
        if (obj is GButton b && b.selected)
            sb.Append(" [selected]");
        if (obj is GList list)
            sb.Append(" gap=" + list.columnGap);
        if (!string.IsNullOrEmpty(obj.tooltips))
            sb.Append(" tip=\"" + obj.tooltips.Replace("\n", " / ") + "\"");
        if (obj is GComponent com)
            foreach (Controller c in com.Controllers)
                sb.Append(" " + c.name + "=" + c.selectedPage);
        Console.WriteLine(sb);
        // Children of hidden components are not listed, and each level adds two spaces of indent.
        if (obj is GComponent parent && obj.visible)
            for (int i = 0; i < parent.numChildren; i++)
                ShowUI(parent.GetChildAt(i), indent + "  ");
    }
}
