// Part of the stand-in for Unity Gaming Services' Cloud Save, written for this project: the
// signed-in player's keys are kept on this machine in
// Application.persistentDataPath/cloudsave/<PlayerId>.json (key -> value as JSON, write lock).
// Calls need a signed-in player, as the service does; tasks complete on the main thread in a later
// frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Services.Authentication;
using Unity.Services.CloudSave.Models;
using UnityEngine;

namespace Unity.Services.CloudSave
{
    /// <summary>
    /// LoadAsync and SaveAsync each read the player's whole file, and SaveAsync writes it all back
    /// after giving every saved key a fresh write lock. A null or empty key set loads every key,
    /// and a null value is stored as JSON null. PlayerFile casts the authentication instance to the
    /// local service, so any other implementation makes it throw.
    /// </summary>
    internal sealed class LocalPlayerDataService : IPlayerDataService
    {
        private sealed class StoredItem
        {
            public JToken value;
            public string writeLock;
        }

        public async Task<Dictionary<string, Item>> LoadAsync(ISet<string> keys)
        {
            await Task.Yield();
            Dictionary<string, StoredItem> all = Read(PlayerFile());
            Dictionary<string, Item> result = new Dictionary<string, Item>();
            foreach (KeyValuePair<string, StoredItem> pair in all)
            {
                if (keys == null || keys.Count == 0 || keys.Contains(pair.Key)) result[pair.Key] = ToItem(pair.Value);
            }
            return result;
        }

        public async Task<Dictionary<string, string>> SaveAsync(IDictionary<string, object> data)
        {
            await Task.Yield();
            if (data == null) throw new CloudSaveException("No data to save.");
            string path = PlayerFile();
            Dictionary<string, StoredItem> all = Read(path);
            Dictionary<string, string> locks = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> pair in data)
            {
                if (string.IsNullOrEmpty(pair.Key)) throw new CloudSaveException("A key is empty.");
                StoredItem item;
                if (!all.TryGetValue(pair.Key, out item))
                {
                    item = new StoredItem();
                    all[pair.Key] = item;
                }
                item.value = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
                item.writeLock = Guid.NewGuid().ToString("N");
                locks[pair.Key] = item.writeLock;
            }
            Write(path, all);
            return locks;
        }

        private static string PlayerFile()
        {
            LocalAuthenticationService auth = (LocalAuthenticationService)AuthenticationService.Instance;
            if (!auth.IsSignedIn || string.IsNullOrEmpty(auth.PlayerId))
                throw new CloudSaveException("Access token is missing - ensure you are signed in through the Authentication SDK and try again.");
            return Path.Combine(Application.persistentDataPath, "cloudsave", auth.PlayerId + ".json");
        }

        private static Dictionary<string, StoredItem> Read(string path)
        {
            if (!File.Exists(path)) return new Dictionary<string, StoredItem>();
            return JsonConvert.DeserializeObject<Dictionary<string, StoredItem>>(File.ReadAllText(path)) ?? new Dictionary<string, StoredItem>();
        }

        private static void Write(string path, Dictionary<string, StoredItem> all)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(all, Formatting.Indented));
        }

        private static Item ToItem(StoredItem stored)
        {
            return new Item(stored.value);
        }
    }
}
