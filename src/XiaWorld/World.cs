/*
 * World holds the clock and a shared static random source. Step adds the elapsed time and steps
 * each npc's job. WorldMgr keeps the current world.
 */
using System;
using System.Linq;

namespace XiaWorld
{
    public class World
    {
        public static World Instance { get; private set; }
        public const float DaySecond = 600;
        /// <summary>
        /// Seeded with 1 until a World is built, then replaced by the world's seed, so the same
        /// seed repeats the same random sequence.
        /// </summary>
        private static Random random = new Random(1);

        public readonly Map map = new Map();
        public float TolSecond;

        public World(int seed)
        {
            Instance = this;
            random = new Random(seed);
        }

        // Days count from 1.
        public int DayCount => (int)(TolSecond / DaySecond) + 1;

        public static bool RandomRate(float rate)
        {
            return random.NextDouble() < rate;
        }

        public static float RandomRange(float min, float max)
        {
            // With min 2, max 4 and a draw of 0.5, the result is 3. Max itself is never reached,
            // since NextDouble is below 1.
            return min + (float)random.NextDouble() * (max - min);
        }

        // max is excluded
        public static int RandomRange(int min, int max)
        {
            // Random.Next throws when min is greater than max.
            return random.Next(min, max);
        }

        // Time passes and every npc works at its job.
        public void Step(float dt)
        {
            TolSecond += dt;
            // Iterates over a copy, so jobs that add or remove things do not break the loop.
            foreach (Npc npc in map.Things.All.OfType<Npc>().ToList())
                npc.JobEngine.Step(dt);
        }
    }

    public class WorldMgr
    {
        public static WorldMgr Instance { get; private set; }
        public readonly World curWorld;

        public WorldMgr(World world)
        {
            Instance = this;
            curWorld = world;
        }
    }
}
