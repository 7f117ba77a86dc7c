/*
 * Once a second, moves the npc to whichever neighbouring cell lies farthest from the thing stored
 * as its last hit, and ends once RunAway is 0 or less.
 */
namespace XiaWorld
{
    // Flees a cell a second away from the last attacker while the fight body's RunAway counts
    // down (10 s when it begins at 0).
    public class JobRunAway : JobBase
    {
        /// <summary>
        /// Seconds since the last move. It is reset to 0 on each move, so the npc moves at most
        /// once a second.
        /// </summary>
        private float movet;

        public override void Begin()
        {
            if (npc.FightBody.RunAway <= 0)
                npc.FightBody.RunAway = 10;
        }

        public override bool Step(float dt)
        {
            if (npc.FightBody.RunAway <= 0)
                return true;
            movet += dt;
            Thing from = ThingMgr.Instance.FindThingByID(npc.FightBody.LastHit);
            // If the attacker's ID no longer finds a thing, the job idles rather than ending, and
            // it still ends once RunAway drops to 0.
            if (movet < 1 || from == null)
                return false;
            movet = 0;
            GridMgr grid = GridMgr.Inst;
            int[] p = grid.Key2P(npc.Key);
            int best = npc.Key;
            // The 3x3 scan includes the npc's own cell, and best starts there. A neighbour wins
            // only when it is strictly farther, so with no better free cell the npc stays put, and
            // on ties the first cell scanned is kept.
            for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++)
                {
                    int k = grid.GetKey(p[0] + x, p[1] + y);
                    if (k > 0 && !npc.map.Blocks.Contains(k) && grid.sqrDistance(k, from.Key) > grid.sqrDistance(best, from.Key))
                        best = k;
                }
            // MoveTo sets the cell directly, with no path or walking.
            npc.MoveTo(best);
            return false;
        }
    }
}
