/*
 * Button that toggles passthrough on click and deactivates itself when passthrough is off in
 * settings.
 */
namespace Meltetor {

public class UIMRButton : JMonoBehaviour {
	void OnEnable () {
		if (!Globals.Settings.Passthrough) {
			gameObject.SetActive (false);	
		}
	}
	public void OnClick () {
		JServices.Get<IPassthrough> ().PassthroughWanted = !JServices.Get<IPassthrough> ().PassthroughWanted;
	}
}

}
