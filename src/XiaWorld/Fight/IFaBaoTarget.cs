using UnityEngine;

namespace XiaWorld.Fight
{
    // What a flying artifact can aim at and hit: another artifact or a fight body.
    public interface IFaBaoTarget
    {
        Vector3 FB_TargetPos { get; }
        int FB_Key { get; }
        g_emFaBaoTargetType FB_Type { get; }
        int FB_LockCount { get; set; }
        bool FB_IsVaild { get; }
        float FB_TargetHeight { get; }
        float FB_TargetAng { get; }
        bool FB_BeHit(FabaoBase fabao);
    }
}
