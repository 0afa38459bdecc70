/*
 * Declares save points listed as files, a presence flag, string saving and a UserProfile callback
 * on profile clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VRacer.DataModel;

namespace Meltetor
{
    public interface ISavePointManager
    {
        List<FileInfo> List { get; }
        bool HasSavePoint { get; }

        void NotifyClearProfile(Action<UserProfile> callback);
        void Save(string data);
    }
}
