/// <summary>
/// Static accessor to a scene singleton: Manager&lt;X&gt;.Instance and .Exists give the same object
/// as X.Instance and X.Exists, for code that names the manager through its type argument.
/// </summary>
public static class Manager<T> where T : JMonoSingleton<T>
{
    public static T Instance
    {
        get { return JMonoSingleton<T>.Instance; }
    }

    public static bool Exists
    {
        get { return JMonoSingleton<T>.Exists; }
    }
}
