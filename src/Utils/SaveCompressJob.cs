/*
 * Turns an online save into a JSON string inside the job's ThreadFunction; any exception is logged
 * and leaves SaveString empty, so an empty string marks a failed conversion.
 */
namespace Utils
{
    public class SaveCompressJob : ThreadedJob
    {
        private readonly Saves.OnlineSaveData _saveData;
        public string SaveString { get; private set; }
        
        public SaveCompressJob(Saves.OnlineSaveData saveData)
        {
            _saveData = saveData;
        }
        
        protected override void ThreadFunction()
        {
            try
            {
                SaveString = new Cloud.CloudSaveRecord(_saveData).ToJson();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e);
                SaveString = string.Empty;
            }
        }
    }
}
