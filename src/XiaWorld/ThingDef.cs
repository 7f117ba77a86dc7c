using System.Collections.Generic;
using UnityEngine;

namespace XiaWorld
{
    // A kind of thing, read from Data/Defs.json.
    public class ThingDef
    {
        public string Name;
        public g_emThingType ThingType;
        public string ThingName;
        public string Desc;
        public string Tex;
        public Color Color = Color.white;
        public int SelectAble = 1;
        public float TexScale = 1;
        public float Hp = 100;
        public RaceDef Race;
        public PlantDef Plant;
        public BuildingDef Building;
        public ItemDef Item;
        public Dictionary<g_emFaBaoP, float> Fabao;

        // index picks a texture variant; -1 is the plain texture
        public string GetTexPath(int index = -1)
        {
            return index < 0 ? Tex : Tex + index;
        }
    }

    public class RaceDef
    {
        public g_emRaceType RaceType;
        public float StrikeBack;
    }

    public class PlantDef
    {
        public g_emPlantKind Kind;
        public string Harvest;
        public int HarvestCount;
    }

    public class BuildingDef
    {
        public int SelectProduceStuff;
        public bool Produce;
    }

    public class ItemDef
    {
        public g_emElementKind Element;
        public float AttackSpeed = 1;
        public int TrailID;
        public List<string> PhysicalLables;
        public List<string> Stuffs = new List<string>();
    }

    public class PhysicalLableDef
    {
        public string Name;
        public List<FightDamageDef> Damages;
    }

    // One kind of wound that a blow may leave: its chance and the hp it costs.
    public class FightDamageDef
    {
        public string Name;
        public float Rate = 1;
        public float Damage;
    }
}
