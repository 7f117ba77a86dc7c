using FairyGUI;
using XiaWorld.UI.InGame;

namespace XiaWorld
{
    // The main window: what is selected, the production list of a selected building, and the
    // button of the attack order.
    public class Wnd_GameMain : Window
    {
        public static Wnd_GameMain Instance { get; private set; }
        public readonly GTextField m_info;
        public readonly GList m_ProduceList;
        public readonly GButton m_Attack;
        private readonly Panel_BuildingProduceList producepanel;

        public Wnd_GameMain()
        {
            Instance = this;
            name = "GameMain";
            m_info = (GTextField)AddChild(new GTextField { name = "info", visible = false });
            m_ProduceList = (GList)AddChild(new GList { name = "ProduceList", visible = false, defaultItem = () => new UI_Bnt_ProduceItem() });
            producepanel = new Panel_BuildingProduceList(m_ProduceList);
            m_Attack = (GButton)AddChild(new GButton { name = "bnt_Attack", icon = UILogicMgr.Instance.GetMode(g_emUILogicMode.Command).icon });
            m_Attack.onClick.Add(context => UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Command));
            Show();
        }

        // Shows the name and description of the thing, or the zone's name; null for both hides it.
        public void ShowThingInfo(Thing thing, AreaBase area = null)
        {
            m_info.visible = thing != null || area != null;
            m_info.text = thing != null ? thing.GetName() + "\n" + thing.def.Desc : (area != null ? area.Name : "");
            BuildingThing bd = thing as BuildingThing;
            if (bd != null && bd.ProduceMachine != null)
            {
                producepanel.SetBuilding(bd);
                m_ProduceList.visible = true;
                producepanel.OnShow();
            }
            else
            {
                producepanel.SetBuilding(null);
                m_ProduceList.visible = false;
                producepanel.OnHide();
            }
        }

        // The material picker belongs to the old selection.
        public void CancelSelect()
        {
            Wnd_SelectStuff.Instance.Hide();
        }

        public void OnUpdate(float dt)
        {
            producepanel.OnUpdate(dt);
        }
    }
}
