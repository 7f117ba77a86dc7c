/*
 * UI_Bnt_ProduceItem builds one production-list row in code. It adds two controllers and then its
 * children by name, keeping typed references to each. UI_Bnt_Loop and UI_Bnt_Stuff are the loop
 * and material buttons inside the row, built the same way. Wnd_GameMain's production list makes
 * these rows through its default item.
 */
using FairyGUI;

namespace XiaWorld.UI.InGame
{
    // A row of the production list, built in code as the UI editor's generated classes are.
    public class UI_Bnt_ProduceItem : GButton
    {
        public Controller m_Del;
        public Controller m_SelectStuff;
        public GLoader m_icon;
        public GLoader m_Element;
        public GTextField m_count;
        public GButton m_Up;
        public UI_Bnt_Loop m_Loop;
        public GImage m_loading;
        public GButton m_n14;
        public UI_Bnt_Stuff m_Stuff;

        /// <summary>
        /// Children are added in this order, so each child's index follows it.
        /// </summary>
        public UI_Bnt_ProduceItem()
        {
            name = "ProduceItem";
            m_Del = AddController("Del");
            m_SelectStuff = AddController("SelectStuff");
            // The child is named "icon" and is a GLoader, so GButton.icon on the row reads and
            // writes m_icon rather than the row itself.
            m_icon = (GLoader)AddChild(new GLoader { name = "icon" });
            m_Element = (GLoader)AddChild(new GLoader { name = "Element" });
            m_count = (GTextField)AddChild(new GTextField { name = "count" });
            m_Up = (GButton)AddChild(new GButton { name = "Up" });
            // Each cast returns the object just created, because AddChild hands back its argument.
            m_Loop = (UI_Bnt_Loop)AddChild(new UI_Bnt_Loop { name = "Loop" });
            m_loading = (GImage)AddChild(new GImage { name = "loading" });
            m_n14 = (GButton)AddChild(new GButton { name = "n14" });
            m_Stuff = (UI_Bnt_Stuff)AddChild(new UI_Bnt_Stuff { name = "Stuff" });
        }
    }

    public class UI_Bnt_Loop : GButton
    {
        public GTextField m_counttxt;

        public UI_Bnt_Loop()
        {
            // The loop button holds only this count text, so its own icon is kept on the button.
            m_counttxt = (GTextField)AddChild(new GTextField { name = "counttxt" });
        }
    }

    public class UI_Bnt_Stuff : GButton
    {
        public GLoader m_icon;

        public UI_Bnt_Stuff()
        {
            // Named "icon", so setting the stuff button's icon fills this loader.
            m_icon = (GLoader)AddChild(new GLoader { name = "icon" });
        }
    }
}
