/*
 * Bridges the game's volume settings to both FMOD buses and a Unity AudioMixer, and switches
 * between two alternating music emitters and a menu emitter. Start runs InitVolume, which fetches
 * the FMOD buses, applies the stored settings through the property setters and keeps those setters
 * subscribed to later changes. The setters write to the bus fields, so they rely on InitVolume
 * having fetched the buses first. The voice slider works in two halves: its upper half lowers the
 * FMOD master bus in multiplayer, and its lower half lowers the Unity master mixer. Headset
 * presence mutes and restores the FMOD master bus.
 */
using System;
using System.Collections;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : JMonoBehaviour, IService, IMusicManager, IStateListener
{
	public AudioMixer mixer;

	public StudioEventEmitter music1;

	public StudioEventEmitter music2;

	public StudioEventEmitter menuEmitter;

	private StudioEventEmitter _currentMusicEmitter;

	public string firstTrack = "spot fat mstrA_12";

	private float _musicLowThreshHold = 0.02f;

	public string musicBus = "bus:/Master/Music";

	public string fxBus = "bus:/Master/SFX";

	public string uiBus = "bus:/Master/UI";

	public string masterBus = "bus:/Master";

	private Bus _fmodMusicBus;

	private Bus _fmodFxBus;

	private Bus _fmodUiBus;

	private Bus _fmodMasterBus;

	public float musicDb = -20f;

	[SerializeField]
	private float _musicVolume = 1f;

	[SerializeField]
	private float _generalVolume = 1f;

	[SerializeField]
	private float voiceVolume = 1f;

	private float _generalMultiVolume = 1f;

	[SerializeField]
	private float _sfxVolume = 1f;

	[SerializeField]
	private float _sfxVolumeFade = 1f;

	private float _previousVolume;

	public float MusicVolume
	{
		get
		{
			return _musicVolume;
		}
		set
		{
			// The linear 0..1 value goes to the FMOD bus as is, while the Unity mixer takes
			// decibels: 0.5 with musicDb at -20 gives -10 dB.
			_musicVolume = value;
			_fmodMusicBus.setVolume(_musicVolume);
			mixer.SetFloat("musicVolume", Mathf.Lerp(musicDb, 0f, _musicVolume));
		}
	}

	public float GeneralVolume
	{
		get
		{
			return _generalVolume;
		}
		set
		{
			_generalVolume = value;
			// Re-runs the VoiceVolume setter so the master bus picks up the new general level.
			VoiceVolume = voiceVolume;
		}
	}

	public float VoiceVolume
	{
		get
		{
			return voiceVolume;
		}
		set
		{
			voiceVolume = value;
			// Example: a voice value of 0.75 gives (0.25*2) = 0.5 times the general volume, while
			// any voice value at or below 0.5 leaves the full general volume.
			_generalMultiVolume = Mathf.Clamp01((1f - voiceVolume) * 2f) * _generalVolume;
			float f = ((Globals.GameType == GameType.MultiPlayer) ? _generalMultiVolume : _generalVolume);
			_fmodMasterBus.setVolume(f);
			float value2 = Mathf.Clamp01(voiceVolume * 2f);
			// A voice value of 0.25 maps to -15 dB, and from 0.5 upward the mixer stays at 0 dB.
			mixer.SetFloat("masterVolume", Mathf.Lerp(-30f, 0f, value2));
		}
	}

	public float SFXVolume
	{
		get
		{
			return _sfxVolume;
		}
		set
		{
			_sfxVolume = value;
			mixer.SetFloat("sfxVolume", Mathf.Lerp(-40f, 0f, _sfxVolume * _sfxVolumeFade));
			// The fade scales only the FX bus; the UI bus follows the plain SFX setting, so
			// FadeSFX does not touch UI sounds.
			_fmodFxBus.setVolume(_sfxVolume * _sfxVolumeFade);
			_fmodUiBus.setVolume(_sfxVolume);
		}
	}

	public float SFXVolumeFade
	{
		get
		{
			return _sfxVolumeFade;
		}
		set
		{
			_sfxVolumeFade = value;
			mixer.SetFloat("sfxVolume", Mathf.Lerp(-60f, 0f, _sfxVolume * _sfxVolumeFade));
			_fmodFxBus.setVolume(_sfxVolume * _sfxVolumeFade);
		}
	}

	private void Awake()
	{
		RegisterService();
	}

	public void RegisterService()
	{
		JServices.Register<IMusicManager>(this);
	}

	private void OnDestroy()
	{
		JServices.Unregister<IMusicManager>(this);
	}

	private IEnumerator Start()
	{
		_currentMusicEmitter = music1;
		StartCoroutine(InitVolume());
		// Music starts after a one-second wait. PlayMusic toggles away from music1, so the first
		// track heard comes from music2.
		yield return new WaitForSeconds(1f);
		JMonoSingleton<StateManager>.Instance.AddListener("ui", this);
		PlayMusic();
		// SFX fade down to zero over three seconds at startup.
		FadeSFX(fadeIn: false);
		JServices.Get<IVRRendering>().OnPresenceChanged += OnPresenceChanged;
	}

	private IEnumerator InitVolume()
	{
		if (JMonoSingleton<LocalSettingsManager>.Exists && JMonoSingleton<LocalSettingsManager>.Instance.Settings != null)
		{
			LocalSettings settings = JMonoSingleton<LocalSettingsManager>.Instance.Settings;
			bool fmodReady = false;
			// While GetBus throws, it is retried once per frame, and the other three buses are
			// fetched only after the music bus succeeds.
			while (!fmodReady)
			{
				try
				{
					_fmodMusicBus = RuntimeManager.GetBus(musicBus);
					fmodReady = true;
				}
				catch (Exception)
				{
				}
				if (!fmodReady)
				{
					yield return Globals.waitForEndOfFrame;
				}
			}
			_fmodFxBus = RuntimeManager.GetBus(fxBus);
			_fmodUiBus = RuntimeManager.GetBus(uiBus);
			_fmodMasterBus = RuntimeManager.GetBus(masterBus);
			MusicVolume = settings.music.Value;
			GeneralVolume = settings.globalVolume.Value;
			VoiceVolume = settings.voiceVolume.Value;
			SFXVolume = settings.sfxVolume.Value;
			settings.music.OnValueChanged += delegate(float x)
			{
				MusicVolume = x;
			};
			settings.sfxVolume.OnValueChanged += delegate(float x)
			{
				SFXVolume = x;
			};
			settings.globalVolume.OnValueChanged += delegate(float x)
			{
				GeneralVolume = x;
			};
			settings.voiceVolume.OnValueChanged += delegate(float x)
			{
				VoiceVolume = x;
			};
			// On a game type change the master bus is tweened over one second to the multiplayer
			// or general level instead of jumping to it.
			Globals.OnGameTypeSet += delegate
			{
				float volume = 0f;
				_fmodMasterBus.getVolume(out volume);
				float endValue = ((Globals.GameType == GameType.MultiPlayer) ? _generalMultiVolume : _generalVolume);
				DOTween.To(() => volume, delegate(float v)
				{
					volume = v;
					_fmodMasterBus.setVolume(v);
				}, endValue, 1f);
			};
		}
	}

	public void PlayMusic()
	{
		_currentMusicEmitter.enabled = false;
		// Each call alternates between the two music emitters.
		_currentMusicEmitter = ((_currentMusicEmitter == music1) ? music2 : music1);
		_currentMusicEmitter.enabled = true;
		menuEmitter.enabled = false;
	}

	public void StopMusic()
	{
		_currentMusicEmitter.enabled = false;
		menuEmitter.enabled = false;
	}

	public void OnEnterState(SingleState state)
	{
		if (state.Id == "selectmode")
		{
			menuEmitter.enabled = true;
			_currentMusicEmitter.enabled = false;
		}
	}

	public void FadeSFX(bool fadeIn)
	{
		JLog("FadeSFX,  fadeIn=" + fadeIn);
		DOTween.To(() => SFXVolumeFade, delegate(float x)
		{
			SFXVolumeFade = x;
		}, fadeIn ? 1 : 0, 3f);
	}

	private void OnPresenceChanged(bool state)
	{
		if (!state)
		{
			// Stores the current level so that returning presence can restore it.
			_fmodMasterBus.getVolume(out _previousVolume);
			_fmodMasterBus.setVolume(0f);
		}
		else
		{
			_fmodMasterBus.setVolume(_previousVolume);
		}
	}
}
