using System;
using CloudSave;
using Services;

namespace LS.P31
{
    /// <summary>Cloud save: keeps a saved game under a file name and gives it back.</summary>
    public class CloudSavePlugin
    {
        public void Save(string fileName, CloudSaveData data, Action<SaveResult> done)
        {
            CloudStorage.Save(fileName, data, done);
        }

        public void Load(string fileName, Action<LoadResult> done)
        {
            CloudStorage.Load(fileName, done);
        }
    }
}
