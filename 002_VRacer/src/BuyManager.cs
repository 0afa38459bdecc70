/// <summary>
/// Declares a singleton component with no members of its own.
/// </summary>
public class BuyManager : JMonoSingleton<BuyManager>
{
}
