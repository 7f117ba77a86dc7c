/*
 * PlantThing is a plant that turns Dead when damage brings its hp to 0. Harvest happens in two
 * steps: DoHarvest creates the items from the def and holds them, and DoDrop places them on the
 * plant's cell and forgets them. CutRemove takes the plant out of ThingMgr entirely.
 */
using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    public class PlantThing : Thing
    {
        public g_emPlantState PlantState;
        public PlantView View;
        private readonly List<ItemThing> harvest = new List<ItemThing>();

        public override g_emThingType ThingType => g_emThingType.Plant;
        public override bool IsDeath => PlantState == g_emPlantState.Dead;

        public override bool ReduceDamage(float v, Npc from, g_emElementKind element = g_emElementKind.None)
        {
            if (!base.ReduceDamage(v, from, element))
                return false;
            if (Hp <= 0)
                PlantState = g_emPlantState.Dead;
            return true;
        }

        // Makes the def's harvest items; DoDrop lays them on the plant's cell.
        public void DoHarvest()
        {
            // Each call adds another HarvestCount items, so calling it twice before DoDrop drops
            // twice as many.
            for (int i = 0; i < def.Plant.HarvestCount; i++)
                harvest.Add((ItemThing)ThingMgr.Instance.CreateThing(def.Plant.Harvest));
        }

        public void DoDrop()
        {
            foreach (ItemThing item in harvest)
                item.OnPutDown(Key, map);
            // The list is cleared after the drop, so a second DoDrop places nothing.
            harvest.Clear();
        }

        public void CutRemove()
        {
            // RemoveThing picks the plant up from the map first when it lies on the ground, and
            // then marks it invalid.
            ThingMgr.Instance.RemoveThing(this, false);
        }

        public override void OnPutDown(int key, Map m)
        {
            base.OnPutDown(key, m);
            View = new GameObject(GetName()).AddComponent<PlantView>();
        }
    }
}
