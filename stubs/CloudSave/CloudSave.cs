// Stand-in for the cloud-save plug-in's data types (not the plug-in): a saved game with its bytes, and the answers
// to a save and a load. The service that keeps them is Services.CloudStorage.
namespace CloudSave
{
    public class CloudSaveData
    {
        public string id;
        public string name;
        public string description;
        public long lastModifiedTimestamp;
        public byte[] data;
    }

    public class SaveResult
    {
        public bool success;
        public string error;
    }

    public class LoadResult
    {
        public bool Success;
        public string error;
        public CloudSaveData data;
    }
}
