/*
 * Plays UI sounds, announcements or in-game effects, optionally tied to a source object.
 */
using UnityEngine;

public interface ISoundManager {
	void Play (SoundEvent evt, GameObject src = null);
	void Play(AnnounceEvent evt, GameObject src = null);
	void Play(InGameFxEvent evt, GameObject src = null);
}
