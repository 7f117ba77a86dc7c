/*
 * Wraps an npc's fight body as a job: Begin starts fighting the given target, Step keeps picking
 * new targets, and the fight ends when no target is found or the job is interrupted.
 */
namespace XiaWorld
{
    // Fights Target, then whatever FindNextTarget gives, until no enemy is left.
    public class JobFight : JobBase
    {
        public override void Begin()
        {
            npc.FightBody.FightBegin(CantStop);
            npc.FightBody.SetTarget(Target);
        }

        public override bool Step(float dt)
        {
            // A fight that ended elsewhere also finishes the job.
            if (!npc.FightBody.IsFighting)
                return true;
            if (npc.FightBody.Target == null)
            {
                Thing next = npc.FightBody.FindNextTarget();
                if (next == null)
                {
                    npc.FightBody.FightEnd();
                    return true;
                }
                npc.FightBody.SetTarget(next);
            }
            return false;
        }

        public override void OnInterrupt(string reason)
        {
            npc.FightBody.FightEnd();
        }
    }
}
