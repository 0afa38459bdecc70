/*
 * Runs the post-race reward pick. The player chooses one of three buttons, and Choice rolls a win
 * whose chance moves from probabilityRange.x toward .y as the race count nears maxRaceCount. A win
 * tries, in order, a decal, then a multiplier lasting three races, then an animated cash amount,
 * shown under the chosen button. A miss gives 1 credit and shows, faded under another button, a
 * reward that is not granted. Any choice makes every button non-interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using Meltetor.UI;
using VRacer.UI.View;

public class UIResults_Reward : MonoBehaviour {

	/// <summary>
	/// Default win chance: 0.8 at zero races, falling to 0.3 at maxRaceCount races or more.
	/// </summary>
	public Vector2 probabilityRange = new Vector2( 0.8f, 0.3f );
	public float maxRaceCount = 100;

	public Transform missed, decal, multiplierPanel;
	public RawImage decalImage;
	public int maxCash = 100;
	public AudioClip winSound, cashSound;
	public Transform cash;
	public TextMeshProUGUI cashAmount;
	public TextMeshProUGUI multiplierValue;
	public LocalizedText multiplierType;
	public Button[] buttons;

	public float decalProbability = 0.5f;
	public float multiplierProbability = 0.5f;


	public int forceWinDecalEveryXRace = 5;
	int _sinceLastWinDecal;

	void Awake() {
		missed.gameObject.SetActive( false );
		decal.gameObject.SetActive( false );
		cash.gameObject.SetActive( false );
		multiplierPanel.gameObject.SetActive( false );
	}

	public void Choice( int index ) {

		RaceEntryFilter filter = new RaceEntryFilter();
		filter.engine = -1;
		int raceCount = Globals.Profile.Stats.RaceCount( filter );

		// For example, 50 races with maxRaceCount 100 gives 0.5 and a chance of 0.55.
		float p = Mathf.Lerp( probabilityRange.x, probabilityRange.y, Mathf.Clamp01( raceCount / maxRaceCount ) );

		bool isWin = Random.value < p;

		// Disable buttons
		foreach ( var b in buttons ) {
			b.interactable = false;

			foreach ( var t in b.GetComponentsInChildren<TextMeshProUGUI>() )
				t.gameObject.SetActive( false );
		}

		if ( !isWin ) {
			_sinceLastWinDecal++;
			Show( missed, index );

			Globals.Profile.EarnCredits( 1 );

			// The integer Range excludes its maximum, so random is 1 or 2 and next is always
			// another button; from index 2 it gives 0 or 1.
			int random = Random.Range( 1, 3 );
			int next = ( index + random ) % 3;

			// Passing false shows the decal or multiplier faded without granting it.
			if ( Random.value < decalProbability && WinDecal( next, false ) )
				return;

			if ( Random.value < multiplierProbability && WinMultiplier( next, false ) )
				return;

			Show( cash, next, true );
			// Random.Range(1, 10) is an int from 1 to 9 here, so with maxCash 100 the amount is
			// 10, 20 and so on up to 90.
			int amount = Mathf.RoundToInt( Random.Range( 1, 10 ) * maxCash / 10f );

			cashAmount.text = Globals.FormatCredit( Mathf.RoundToInt( amount ) );
		} else {
			Meltetor.VR.Haptics.Instance.PlayOneShot( Meltetor.VR.Haptics.Event.Win );

			JServices.Get<ISoundManager>().Play( SoundEvent.UI_Win, gameObject );

			// Once forceWinDecalEveryXRace choices have passed without a granted decal, a decal is
			// tried whatever the roll. The counter resets only when a decal is actually granted.
			if ( Random.value < decalProbability || _sinceLastWinDecal >= forceWinDecalEveryXRace ) {
				if ( WinDecal( index ) ) {
					_sinceLastWinDecal = 0;
					return;
				}
			}
			_sinceLastWinDecal++;

			if ( Random.value < multiplierProbability && WinMultiplier( index ) ) {
				return;
			}

			StartCoroutine( WinCash( index ) );
		}
	}

	void Show( Transform t, int index, bool fade = false ) {
		if ( fade )
			t.gameObject.AddComponent<CanvasGroup>().alpha = 0.1f;

		t.gameObject.SetActive( true );
		t.transform.SetParent( buttons[index].transform );
		t.transform.localPosition = Vector3.zero;
	}

	private bool WinDecal( int index, bool actuallyWin = true ) {
		// The count of decals already unlocked is passed in. A null result makes this return
		// false, so the caller moves on to the next reward.
		var unlocked = JMonoSingleton<Livery.DecalManager>.Instance.library.GetUnlockable( Globals.Profile.raceHistory.unlockedDecals );

		if ( unlocked == null ) {
			return false;
		}

		Show( decal, index, !actuallyWin );
		decalImage.texture = unlocked.Image;
		// Multiplying by 1f makes the division floating-point, so the fitter gets width over
		// height.
		decalImage.GetComponent<AspectRatioFitter>().aspectRatio = decalImage.texture.width * 1f / decalImage.texture.height;

		if ( actuallyWin ) {
			Globals.Profile.raceHistory.unlockedDecals++;
			Globals.Profile.Save( false );
		}

		return true;
	}

	private bool WinMultiplier( int index, bool actuallyWin = true ) {
		// No new multiplier is offered, even as a preview, while one still has races remaining.
		if ( Globals.Profile.raceHistory.multiplierRemaining > 0 ) {
			return false;
		}

		float random = Random.value;

		// The factor is 2 with chance 0.4, 3 with chance 0.35 and 5 with chance 0.25. Below, x
		// picks XP or credits evenly.
		int factor = random < 0.4f ? 2 : random < 0.75f ? 3 : 5;
		float x = Random.value;

		if ( actuallyWin ) {
			if ( x < 0.5f )
				Globals.Profile.raceHistory.xpMultiplier = factor;
			else
				Globals.Profile.raceHistory.creditMultiplier = factor;

			// UIResult_XP_Controller uses one of these per results screen and resets both factors
			// to 1 when none remain.
			Globals.Profile.raceHistory.multiplierRemaining = 3;
		}

		Show( multiplierPanel, index, !actuallyWin );
		multiplierType.key = x < 0.5f ? "xp" : "credits";
		multiplierType.Process();
		multiplierValue.text = "X" + factor.ToString();
		return true;
	}

	IEnumerator WinCash( int index ) {
		Show( cash, index );

		float p = 0f;
		int amount = Mathf.RoundToInt( Random.Range( 1, 10 ) * maxCash / 10f );

		// Credits are granted at once; the loop below only animates the label over about two
		// seconds.
		Globals.Profile.EarnCredits( amount );

		JServices.Get<ISoundManager>().Play( SoundEvent.UI_Win, gameObject );
		JServices.Get<ISoundManager>().Play( SoundEvent.UI_Cash, gameObject );

		while ( p < 1 ) {
			p += Time.deltaTime / 2f;

			cashAmount.text = Globals.FormatCredit( Mathf.RoundToInt( amount * p ) );

			yield return Globals.waitForEndOfFrame;
		}
	}

}
