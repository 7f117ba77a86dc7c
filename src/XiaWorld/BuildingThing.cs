using System.Collections.Generic;
using XiaWorld.Fight;

namespace XiaWorld
{
    public class BuildingThing : Thing
    {
        public g_emBuildingState BuildingState;
        public ProduceMachine ProduceMachine;

        public BuildingThing()
        {
            FightBody = new FightBody();
            FightBody.Init(this, g_emFightBodyType.Building);
        }

        public override g_emThingType ThingType => g_emThingType.Building;

        public override void Init(ThingDef d, int id)
        {
            base.Init(d, id);
            if (d.Building.Produce)
                ProduceMachine = new ProduceMachine();
        }
    }

    public class ProduceTask
    {
        public ThingDef thingDef;
        public string name;
        public int Count = 1;
        // 0 no loop, -1 endless, else the rounds left
        public int Loop;
        public float progress;
        public ThingDef StuffDef;
        // ID of the npc who asked for it, 0 none
        public int Maker;
        // the materials are on their way
        public bool getting;
    }

    // A building's production queue.
    public class ProduceMachine
    {
        public readonly List<ProduceTask> m_lisProduceList = new List<ProduceTask>();

        public void AddTask(ProduceTask task)
        {
            m_lisProduceList.Add(task);
            UpdateTaskBeg(task);
        }

        public void UpTask(int index)
        {
            if (index < 1 || index >= m_lisProduceList.Count)
                return;
            ProduceTask t = m_lisProduceList[index];
            m_lisProduceList[index] = m_lisProduceList[index - 1];
            m_lisProduceList[index - 1] = t;
        }

        public void LoopTask(int index, int loop)
        {
            m_lisProduceList[index].Loop = loop;
        }

        // The materials are not kept per task, so nothing is handed back whoever removes it.
        public void RemoveTask(int index, bool byplayer)
        {
            m_lisProduceList.RemoveAt(index);
        }

        // The task is named after its material and product.
        public void UpdateTaskBeg(ProduceTask task)
        {
            task.name = (task.StuffDef != null ? task.StuffDef.ThingName : "") + task.thingDef.ThingName;
        }
    }
}
