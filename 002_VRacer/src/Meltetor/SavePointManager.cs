using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VRacer.DataModel;

namespace Meltetor
{
    /// <summary>
    /// Keeps save points of the player's profile: each local save of the profile also writes the
    /// day's save point (one file a day, named after the date, the newest kept), from which a
    /// cleared profile can be restored.
    /// </summary>
    public class SavePointManager : JMonoBehaviour, IService, ISavePointManager
    {
        /// <summary>
        /// The save points' file extension; the list shows the file names without it.
        /// </summary>
        public static string extension = ".sav";

        [Tooltip("Save points kept; older ones are deleted.")]
        public int maxSavePoints = 10;

        [Tooltip("The list the player picks a save point from.")]
        [SerializeField] private SavePointList _list;

        private string Folder
        {
            get { return Path.Combine(Application.persistentDataPath, "SavePoints"); }
        }

        /// <summary>
        /// The save point files, the newest first.
        /// </summary>
        public List<FileInfo> List
        {
            get
            {
                DirectoryInfo folder = new DirectoryInfo(Folder);
                if (!folder.Exists)
                {
                    return new List<FileInfo>();
                }
                return folder.GetFiles("*" + extension).OrderByDescending(f => f.Name).ToList();
            }
        }

        public bool HasSavePoint
        {
            get { return List.Count > 0; }
        }

        private void Awake()
        {
            RegisterService();
        }

        public void RegisterService()
        {
            JServices.Register<ISavePointManager>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<ISavePointManager>(this);
        }

        /// <summary>
        /// Writes the profile data (as UserProfile saves it) to the day's save point and deletes
        /// the oldest ones beyond maxSavePoints.
        /// </summary>
        public void Save(string data)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, DateTime.Now.ToString("yyyy-MM-dd") + extension), data);
            foreach (FileInfo old in List.Skip(Mathf.Max(1, maxSavePoints)))
            {
                old.Delete();
            }
        }

        /// <summary>
        /// Called when the profile is found cleared: with save points, the player picks one from
        /// the list (or cancels it); the callback receives its profile, or null when there is no
        /// save point, the player cancels, or the file can't be read.
        /// </summary>
        public void NotifyClearProfile(Action<UserProfile> callback)
        {
            if (!HasSavePoint)
            {
                callback?.Invoke(null);
                return;
            }
            Instantiate(_list).Init(callback);
        }
    }
}
