/*
 * Offers a fullscreen replay view. The button is shown only on Quest servers or in the editor, and
 * the fullscreen object is created only when the user confirms a yes/no popup.
 */
using Meltetor.UI.Interface;
using Meltetor.VR;
using UnityEngine;
using Application = UnityEngine.Application;

namespace Meltetor {
  public class DirectorFullscreenController : JMonoBehaviour {

    public GameObject fullscreenButton;
    public DisplayReplayFullscreenVR fullscreenReplay;

    private DisplayReplayFullscreenVR _fullscreenReplay;

    private void Start()
    {
      fullscreenButton.SetActive(Globals.ServerType == ServerType.Quest || Application.isEditor);
    }

    public void SwitchToFullscreen()
    {
      LobbyManager.Instance.DisplayPopup(new PopupContext("fullscreen title",
        "fullscreen help", PopupContext.Mode.YesNo, true,
        okCallback: () => { _fullscreenReplay = Instantiate(fullscreenReplay);}));
      
      
    }

  }
}
