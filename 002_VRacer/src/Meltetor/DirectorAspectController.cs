/*
 * Binds a combo slider to the replay manager's aspect labels, selects aspect 0 at start, and
 * forwards each later choice to the replay manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor {
  public class DirectorAspectController : JMonoBehaviour {

    [SerializeField] private ComboSliderController aspectCombo;

    private IRaceReplayManager _replayManager;

    private PropertyController<int> _aspect = new PropertyController<int>();

    private void Start()
    {
      _replayManager = JServices.Get<IRaceReplayManager>();
      aspectCombo.Bind(_aspect, new Vector2Int(0,_replayManager.Aspects.aspectLabels.Length - 1), _replayManager.Aspects.aspectLabels);
      _replayManager.SetAspect(0);
      _aspect.OnValueChanged += (x) => {
        _replayManager.SetAspect(x);
      };
    }

  }
}
