namespace XiaWorld.SaveLoad
{
    // A class that writes its state into a save record of type T and reads it back.
    public abstract class SLClassDataAddion<T>
    {
        public abstract T GetSaveData();
        public abstract void LoadSaveData(T data);
    }

    public class SL_FightBody
    {
    }
}
