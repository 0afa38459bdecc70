/*
 * Result element that shows the newly unlocked lobby image on start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor {
	public class UIResult_Unlock_Lobby : UIResult_Unlock_Base
	{
		public RawImage img;

		void Start()
		{
			img.texture = JServices.Get<IProfileRoom>().NewLobbyImage();
		}
	}
}
