/// <summary>
/// Holds an enum naming the XR plugin backends: OpenXR, Oculus and OpenVR.
/// </summary>
public static class XRPluginManagementSettings
{
	public enum Plugin
	{
		OpenXR,
		Oculus,
		OpenVR
	}
}
