/*
 * Defines the map mode behind the attack button, with targets limited to valid enemy npcs.
 */
namespace XiaWorld
{
    // The attack order: the npc selected in Select mode fights each enemy clicked or dragged over.
    public class UILogicMode_Attack : UILogicMode_SelectThingsBase
    {
        public UILogicMode_Attack()
        {
            // Registered under Command, the mode Wnd_GameMain's attack button switches to.
            Mode = g_emUILogicMode.Command;
            icon = PathTool.GetUIPath("icon_attack");
        }

        protected override g_emThingType GetThingType()
        {
            return g_emThingType.Npc;
        }

        protected override bool CheckThing(int key, Thing t = null)
        {
            Npc npc = t as Npc;
            // Only enemy-camp npcs whose fight body reports valid can be picked.
            return npc != null && npc.Camp == g_emFightCamp.Enemy && npc.FightBody.FB_IsVaild;
        }

        protected override void Apply2Thing(int key, Thing t = null)
        {
            // The attacker is Select mode's current selection. When that is not an npc, nothing
            // happens.
            Npc npc = UILogicMode_Select.Instance.CurSelectThing as Npc;
            if (npc != null)
                npc.FightWith(t);
        }
    }
}
