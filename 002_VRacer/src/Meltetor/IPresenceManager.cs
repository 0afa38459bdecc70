/*
 * Declares a settable match session id, an invite panel launch and initialization.
 */
namespace Meltetor
{
	public interface IPresenceManager
	{
		string MatchSessionID { get; set; }
		void LaunchInvitePanel();
		void Init();
	}
}
