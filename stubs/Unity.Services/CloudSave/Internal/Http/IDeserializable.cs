// Stand-in for Unity.Services.CloudSave.Internal.Http.IDeserializable (Unity Gaming Services, Cloud
// Save), written for this project: a saved value read back as text.
namespace Unity.Services.CloudSave.Internal.Http
{
    public interface IDeserializable
    {
        string GetAsString();
    }
}
