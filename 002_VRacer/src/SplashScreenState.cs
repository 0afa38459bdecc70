/*
 * Drives the splash screen while its intro timeline plays. Start caches the timeline director and
 * the hangar and activates the listed objects. Once the server reports the profile loaded, it
 * either arms the start panel and checks controllers or, with no panel, pushes the next UI state
 * at once. Update keys everything off the timeline time: it shows the start button, hides the
 * hangar inside a time window, and pushes nextState after timeToSwitchToMenu. On disable the
 * listed objects are destroyed, but only after the profile has loaded.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using DG.Tweening;
using Meltetor.StateMachines;
using Meltetor.UI.Interface;
using Meltetor.VR;
using VRacer.DataModel;
using VRacer.UI.View;

[RequireComponent(typeof(StateActivated))]
public class SplashScreenState : MonoBehaviour
{
    public string nextState = "main.selectmode";
    public GameObject startPanel;
    public GameObject connectTip;
    public Button startButton;
    bool _ready = false;
    public float timeToDisplayStartButton = 6f;
    public float timeToSwitchToMenu = 8f;

    bool _displayStartButton = false;
    public GameObject[] objectsToActivateOnStart;
    public GameObject[] objectsToDeleteOnExit;

    void Start()
    {
        UITimelineStateController handController = GetComponent<UITimelineStateController>();
        _introAnim = handController.anim.GetComponent<PlayableDirector>();
        _hangar = FindObjectOfType<Hangar>();
        foreach (GameObject g in objectsToActivateOnStart)
        {
            g.SetActive(true);
        }

        if (startPanel)
        {
            startPanel.SetActive(false);
        }

        JMonoSingleton<Globals>.Instance.Wait(0.5f, () =>
        {
            JMonoSingleton<Haptics>.Instance.PlayOneShot(Haptics.Event.UI_LetsGo);    
        });
        

        JMonoSingleton<ServerManager>.Instance.OnProfileLoaded += x =>
        {
            _ready = true;
            if (startPanel)
            {
                _displayStartButton = true;
                StartCoroutine(SearchingForControllers());
            }
            else
            {
                // Update can also push the state, so this flag keeps it from being pushed twice.
                if (!_nextStateTriggered)
                {
                    JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState(nextState);
                    _nextStateTriggered = true;
                }
            }
        };
    }
    
    /// <summary>
    /// For PCVR controllers only: waits frame by frame while ControllerTypeFound stays true, then
    /// shows a close-only warning popup once it turns false.
    /// </summary>
    System.Collections.IEnumerator SearchingForControllers()
    {
        VRHandControllerPositioner vr = FindObjectOfType<VRHandControllerPositioner>();
        if (vr.type != VRHandControllerPositioner.ControllerType.PCVR)
        {
            yield break;
        }
        while (vr.ControllerTypeFound)
        {
            yield return Globals.waitForEndOfFrame;
        }

        JMonoSingleton<LobbyManager>.Instance.DisplayPopup(
            new PopupContext(
                "controller type title", "controller type warning", 
                PopupContext.Mode.CloseOnly));
    }

    private PlayableDirector _introAnim;
    public Vector2 timeToHideHangar;
    Hangar _hangar;
    bool _nextStateTriggered;

    void OnEnable()
    {
        // Reset on each enable so that entering the state again can push nextState again.
        _nextStateTriggered = false;
    }

    void Update()
    {
        // _displayStartButton is set only after the profile loads and is cleared below, so the
        // listener is added once.
        if (_displayStartButton && _introAnim.time > timeToDisplayStartButton)
        {
            connectTip.SetActive(false);
            startPanel.SetActive(true);
            startButton.gameObject.SetActive(true);
            // Clicking start hides the panel after a half-second DOTween delay.
            startButton.onClick.AddListener(()=>
            {
                Sequence seq = DOTween.Sequence();
                seq.AppendInterval(0.5f);
                seq.AppendCallback(()=>startPanel.SetActive(false));
                
                
            });
            
            _displayStartButton = false;
        }

        if (_hangar)
        {
            // The Vector2 is a hide window: with (2, 5) the hangar is hidden while timeline time
            // is from 2 to 5 inclusive and shown otherwise.
            _hangar.gameObject.SetActive(_introAnim.time < timeToHideHangar.x || _introAnim.time > timeToHideHangar.y);
        }

        if (!_nextStateTriggered && _introAnim.time > timeToSwitchToMenu)
        {
            JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState(nextState);
            _nextStateTriggered = true;
            // Clearing the reference stops the hangar toggling after the switch.
            _hangar = null;
        }
    }
    
    void OnDisable()
    {
        Delete();
    }

    [ContextMenu("Delete")]
    void Delete()
    {
        // Before the profile has loaded, nothing is destroyed.
        if (_ready)
        {
            for (int i = 0; i < objectsToDeleteOnExit.Length; ++i)
            {
                Destroy(objectsToDeleteOnExit[i]);
            }
        }
    }
}
