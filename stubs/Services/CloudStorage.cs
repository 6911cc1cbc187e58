// Stand-in for the cloud-save service (not a real cloud): a saved game's bytes are kept in a file on this machine,
// in UnityEngine.Engine.DataFolder (or the temp folder), and given back on Load; answers come in the next frame.
using System;
using System.IO;
using CloudSave;

namespace Services
{
    public static class CloudStorage
    {
        static string PathOf(string fileName)
        {
            string folder = string.IsNullOrEmpty(UnityEngine.Engine.DataFolder) ? Path.GetTempPath() : UnityEngine.Engine.DataFolder;
            return Path.Combine(folder, "cloud_" + fileName + ".sav");
        }

        public static void Save(string fileName, CloudSaveData data, Action<SaveResult> done)
        {
            SaveResult result = new SaveResult();
            try
            {
                File.WriteAllBytes(PathOf(fileName), data.data ?? new byte[0]);
                result.success = true;
            }
            catch (Exception e)
            {
                result.error = e.Message;
            }
            ServiceCallbacks.Post(() => done(result));
        }

        public static void Load(string fileName, Action<LoadResult> done)
        {
            string path = PathOf(fileName);
            LoadResult result = new LoadResult();
            if (File.Exists(path))
            {
                result.data = new CloudSaveData { id = fileName, name = fileName, data = File.ReadAllBytes(path), lastModifiedTimestamp = File.GetLastWriteTime(path).Ticks };
                result.Success = true;
            }
            else
            {
                result.error = "No saved game in the cloud";
            }
            ServiceCallbacks.Post(() => done(result));
        }
    }
}
