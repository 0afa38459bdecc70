/*
 * Lists four connectivity states numbered zero to three, with None first and Ready last.
 */
namespace Meltetor
{
	public enum InternetState
	{
		None = 0,
		NoInternet = 1,
		NoUnityCloud,
		Ready
	}
}
