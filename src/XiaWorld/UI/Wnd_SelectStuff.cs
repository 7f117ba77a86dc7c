/*
 * Three windows that appear by adding themselves to the UI root. The material picker rebuilds its
 * buttons on each Select, and each button closes the window before reporting its def. The message
 * window is a single static instance that hides when clicked. The mouse tip sets its text and then
 * shows.
 */
using System;
using FairyGUI;

namespace XiaWorld
{
    // Lists the materials a def can be made of, and "任意" (null); a click calls back and closes.
    public class Wnd_SelectStuff : Window
    {
        public static Wnd_SelectStuff Instance { get; private set; }

        public Wnd_SelectStuff()
        {
            Instance = this;
            name = "SelectStuff";
        }

        public void Select(ThingDef def, Action<ThingDef> callback)
        {
            // Clears the buttons of the previous call, so only this def's choices remain.
            RemoveChildren();
            // The first choice passes a null def to the callback.
            AddItem(null, "任意", PathTool.GetUIPath("icon_anything"), callback);
            // def.Item must be set. Each name goes through GetDef, whose dictionary lookup throws
            // on a name it does not know.
            foreach (string s in def.Item.Stuffs)
            {
                ThingDef stuff = ThingMgr.Instance.GetDef(s);
                AddItem(stuff, stuff.ThingName, stuff.GetTexPath(), callback);
            }
            Show();
        }

        private void AddItem(ThingDef def, string title, string icon, Action<ThingDef> callback)
        {
            var bnt = (GButton)AddChild(new GButton { name = title, title = title, icon = icon });
            bnt.onClick.Add(context =>
            {
                // The window is hidden before the callback runs, so a callback that opens the
                // picker again is not undone.
                Hide();
                callback(def);
            });
        }
    }

    public class Wnd_Message : Window
    {
        /// <summary>
        /// Created when the class is first used. With the constructor private, the static Show is
        /// the only way in.
        /// </summary>
        private static readonly Wnd_Message inst = new Wnd_Message();
        private readonly GTextField m_text;

        private Wnd_Message()
        {
            name = "Message";
            m_text = (GTextField)AddChild(new GTextField { name = "text" });
            // A click anywhere on the window closes it.
            onClick.Add(context => Hide());
        }

        public static void Show(string text)
        {
            inst.m_text.text = text;
            inst.Show();
        }
    }

    // The tip that follows the mouse.
    public class Wnd_TipMouse : Window
    {
        public static Wnd_TipMouse Instance { get; private set; }
        private readonly GTextField m_text;

        public Wnd_TipMouse()
        {
            Instance = this;
            name = "TipMouse";
            m_text = (GTextField)AddChild(new GTextField { name = "text" });
        }

        public void Show(string text)
        {
            m_text.text = text;
            // Calls the parameterless Show inherited from Window, which adds the tip to the root.
            Show();
        }
    }
}
