// Stand-ins for the game's view scripts (npc sprite, flying artifact, storm cloud, plant): they
// keep the state they would draw.
using UnityEngine;
using XiaWorld.Fight;

namespace XiaWorld
{
    public class NpcView : MonoBehaviour
    {
        public Npc npc;
        public bool Shield;

        public void ShieldHit() => Shield = true;
        public void CloseShield() => Shield = false;
    }

    public class FabaoHelper : MonoBehaviour
    {
        public FabaoBase fabao;
        public ItemThing Item;
        public float TrailLength;
        public int TrailIndex;
        public float Scale;
        public float Height;
        public Vector3 Target;
        public bool LineEnable;

        public void Init(ItemThing item) => Item = item;
        public void SetTrailLength(float v) => TrailLength = v;
        public void SetTrailIndex(int v) => TrailIndex = v;
        public void SetScale(float v) => Scale = v;
        public void SetHeight(float v) => Height = v;
        public void SetTarget(Vector3 v) => Target = v;
        public void SetLineEnable(bool v) => LineEnable = v;
    }

    public class JieCloudView : MonoBehaviour
    {
        public Color Color;
        public float P;
        public bool Begun;
        public bool Killed;

        public void SetColor(Color c) => Color = c;
        public void SetP(float p) => P = p;
        public void Begin() => Begun = true;
        public void Kill() => Killed = true;
    }

    public class PlantView : MonoBehaviour
    {
        public bool Cut;

        public void CutEnd() => Cut = true;
    }
}
