/*
 * Keeps one training-video player for the director view. ShowVideo creates it at videoAnchor and
 * hands it the clip list; disabling the component stops replay playback and destroys that player.
 */
using Meltetor.UI;
using Meltetor.UI.Interface;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Serialization;
using Application = UnityEngine.Application;

namespace Meltetor {
  public class DirectorController : JMonoBehaviour {

    public Transform videoAnchor;
    public GameObject video;
    private GameObject _video;

    public VideoList trainingVideos;
    
    private GameObject _selectReplayScreen;

    private IRaceReplayManager _replayManager;

    private void OnEnable()
    {     
      _replayManager = JServices.Get<IRaceReplayManager>();
    }
    
    private void OnDisable()
    {
      _replayManager.Speed = 0;
      Destroy(_video);
    }

    public void ShowVideo()
    {
      // Only one player exists at a time, so further calls do nothing until it is destroyed.
      if(_video != null) 
        return;
      _video = Instantiate(video);
      _video.transform.position = videoAnchor.position;
      _video.GetComponentInChildren<VideoController>().Init(trainingVideos.clips);
    }

  }
}
