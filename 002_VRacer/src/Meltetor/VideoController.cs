/*
 * Plays a list of training clips onto a UI image and lets the user step through them. Awake
 * renders the player into its own texture, mutes game music and registers freeZone with the spray
 * gun, and OnDestroy undoes all three. Init sets the list and starts the clip at the current
 * index. Exit releases held handles before destroying the root.
 */
using System.Collections;
using System.Collections.Generic;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Meltetor {
  public class VideoController : JMonoBehaviour {

    public SphereCollider freeZone;
    public List<VideoClip> clips;

    public VideoPlayer player;

    public int width;
    public int height;

    public RawImage img;

    public GameObject root;

    public GameObject next;

    public GameObject previous;

    public Image playButtonImage;

    public Sprite playSprite;
    public Sprite pauseSprite;

    public SubtitleManager subs;
    
    private RenderTexture _rt;

    private int _index;
    private float _storedVolume;

    public float volume = 0.1f;

    private Livery.SprayGunInteractor gun;

    [SerializeField]
    private HandHandle[] _handles;

    private void Awake()
    {
      _rt = new RenderTexture(width, height, 0);
      img.texture = _rt;
      player.targetTexture = _rt;
      gun=FindObjectOfType<Livery.SprayGunInteractor>();
      if(gun)
      {
        gun.freeZone.Add(freeZone);
      }
      _storedVolume = LocalSettingsManager.Instance.Settings.music.Value;
      LocalSettingsManager.Instance.Settings.music.Value = 0;
      player.SetDirectAudioVolume(0, volume);
    }

    private void OnDestroy()
    {
      LocalSettingsManager.Instance.Settings.music.Value = _storedVolume;
      if(gun != null)
      {
        gun.freeZone.Remove(freeZone);
      }
      Destroy(_rt);
    }

    public void Init(List<VideoClip> list)
    {
      clips = list;
      PlayVideo();
    }

    public void PlayPause()
    {
      if (player.isPlaying)
      {
        player.Pause();
        playButtonImage.sprite = pauseSprite;
      }
      else
      {
        player.Play();
        playButtonImage.sprite = playSprite;
      }
    }

    public void Next()
    {
      // Indices wrap: with three clips, Next goes 2 → 0 and Previous goes 0 → 2, though PlayVideo
      // hides the buttons at either end.
      _index = (_index + 1)%clips.Count;
      PlayVideo();
    }

    public void Previous()
    {
      _index = (_index + clips.Count-1) % clips.Count;
      PlayVideo();
    }

    public void Exit()
    {
      StartCoroutine(DoExit());
    }

    private IEnumerator DoExit()
    {
      // Waits half a second before ungrabbing the handles and destroying the root.
      yield return new WaitForSeconds(0.5f);
      foreach (var c in _handles)
        c.Ungrab();
      Destroy(root);
    }

    private void PlayVideo()
    {
      player.Stop();
      player.clip = clips[_index];
      player.Play();
      playButtonImage.sprite = playSprite;
      // Subtitles are looked up by the clip's name.
      subs.Load(clips[_index].name);
      next.SetActive(_index < clips.Count - 1);
      previous.SetActive(_index > 0);
    }
  }
}
