// Stand-in for Unity.Services.CloudCode.ICloudCodeService (Unity Gaming Services, Cloud Code),
// written for this project.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.CloudCode
{
    public interface ICloudCodeService
    {
        Task<TResult> CallEndpointAsync<TResult>(string function, Dictionary<string, object> args = null);
    }
}
