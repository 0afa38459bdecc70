// Stand-in for Unity.Services.CloudSave.Internal.Http.IDeserializable (Unity Gaming Services, Cloud
// Save), written for this project: a saved value read back as a type or as text.
namespace Unity.Services.CloudSave.Internal.Http
{
    public interface IDeserializable
    {
        T GetAs<T>();
        string GetAsString();
    }
}
