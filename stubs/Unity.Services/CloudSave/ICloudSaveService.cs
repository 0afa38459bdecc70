// Stand-in for Unity.Services.CloudSave.ICloudSaveService, ICloudSaveDataService and
// IPlayerDataService (Unity Gaming Services, Cloud Save), written for this project.
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.CloudSave.Models;

namespace Unity.Services.CloudSave
{
    public interface ICloudSaveService
    {
        ICloudSaveDataService Data { get; }
    }

    public interface ICloudSaveDataService
    {
        IPlayerDataService Player { get; }
    }

    public interface IPlayerDataService
    {
        Task<Dictionary<string, Item>> LoadAsync(ISet<string> keys);
        Task<Dictionary<string, string>> SaveAsync(IDictionary<string, object> data);
    }
}
