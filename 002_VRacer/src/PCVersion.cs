/*
 * Adapts the game for non-VR play. In VR it destroys itself in Awake; otherwise it sets pcVersion
 * and listens to the "game" state machine. On each state change, states decides whether the new
 * state counts as racing. SetView then moves the camera to a third-person offset and shows the
 * neck and helmet, or resets them. Update reapplies the view when the time scale changes during a
 * race, so a time scale of 0 restores the non-race view.
 */
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;

public class PCVersion : MonoBehaviour, IStateListener
{
    public Transform viewParent;
    public Vector3 offset = new Vector3(0, .35f, -2);
	public Vector3 rotation = new Vector3(0, 0, 0);
	public float comfortLeaning = .2f;
    float _timeScale = 1;
    BikerController biker;
    NeonMaterial helmet;

    StateMachine _sm;
    bool _inRace;
    public string[] states;

    public string debugState;

    public static bool pcVersion = false;

	void Awake()
	{
		if (VRInput.isVR)
		{
			this.enabled = false;
			Destroy(this);
		}
	}
	void Start()
	{
		pcVersion = true;
	}

	private void OnEnable()
	{
		_sm = JMonoSingleton<StateManager>.Instance.GetStateMachine("game");
		if (_sm)
		{ 
			_sm.AddListener(this as IStateListener);
		}
	}

	private void Update()
	{
		if (_inRace && _timeScale != Time.timeScale)
		{
			_timeScale = Time.timeScale;
			SetView();
		}
	}

	private void OnDisable()
	{
		if (_sm)
		{
			_sm.RemoveListener(this as IStateListener);
		}
	}

	void SetView()
    {
		var cam = viewParent.GetComponentInChildren<Camera>();
		if (cam == null) return;

		if (_inRace && _timeScale>0)
        {
			cam.transform.localPosition = offset;
			cam.transform.localRotation = Quaternion.Euler(rotation);

			biker = GetComponentInChildren<BikerController>();
			if (biker)
			{
				helmet = biker.neck.GetComponentInChildren<NeonMaterial>(true);

				biker.neck.localScale = Vector3.one;
				helmet.gameObject.SetActive(true);
			}
			
			// Written each time the race view is applied: helmet off, comfort 2, and this
			// component's comfortLeaning.
			JMonoSingleton<LocalSettingsManager>.Instance.Settings.helmet.Value = false;
			JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfort.Value = 2;
			JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfortLeaning.Value = comfortLeaning;
		}
        else 
        {
			cam.transform.localPosition = Vector3.zero;
			if (biker)
			{
				biker.neck.localScale = new Vector3(1,0,1);
				helmet.gameObject.SetActive(false);
			}
        }
    }


	void IStateListener.OnEnterState(SingleState state)
	{
		debugState = state.Id;
		_inRace = false;
		foreach(var s in states)
		{
			if (state.Id == s)
				_inRace = true;
		}
		_timeScale = Time.timeScale;

		SetView();
	}
}
