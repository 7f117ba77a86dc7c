using System.Collections.Generic;

namespace XiaWorld
{
    // Records the player's commands with the time they were given, for a replay.
    public class ReplayMgr
    {
        public static ReplayMgr Instance { get; private set; }
        public readonly List<ReplayCommand> Commands = new List<ReplayCommand>();

        public ReplayMgr()
        {
            Instance = this;
        }

        public void RecordCMD(ReplayCommand cmd)
        {
            cmd.Time = World.Instance.TolSecond;
            Commands.Add(cmd);
        }
    }

    public abstract class ReplayCommand
    {
        public float Time;
    }

    // A change to a building's production queue: the task at Index was removed.
    public class ReplayCommandBuildingProduce : ReplayCommand
    {
        public int BuildingID;
        public int Index;
        public bool ByPlayer;

        public ReplayCommandBuildingProduce(int buildingID, int index, bool byplayer)
        {
            BuildingID = buildingID;
            Index = index;
            ByPlayer = byplayer;
        }
    }
}
