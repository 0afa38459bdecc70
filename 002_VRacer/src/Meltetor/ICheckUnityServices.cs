/*
 * Exposes an internet connection state.
 */
namespace Meltetor {
public interface ICheckUnityServices {
	InternetState State { get; }
}

}
