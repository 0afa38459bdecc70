using Meltetor.UI;

/// <summary>
/// The legacy name of LocalizedSpace, kept by older UI: its space prefixes the localization keys
/// of the object it is on.
/// </summary>
public class OldLocalizedSpace : LocalizedSpace
{
}
