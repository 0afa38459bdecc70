/*
 * Plays an FMOD event while the main bike is inside this trigger volume. Entering enables the
 * emitter and leaving disables it, and OnValidate ties the event's play and stop to those enable
 * changes. Entering the "ui" state of the "game" state machine also disables it. In the editor,
 * OnValidate builds a child AudioReverbZone sized from the box collider along one chosen axis.
 * Every instance's reverb zone gets the same static preset in Awake.
 */
using UnityEngine;
using FMODUnity;
using Meltetor.StateMachines;

[RequireComponent(typeof(StudioEventEmitter))]
public class FMODCollisionTrigger : JMonoBehaviour , IStateListener
{
    private StudioEventEmitter emitter;

    [Header("UnityAudioZoneSettings")]
    [Range(1, 2)]
    public float overSize = 1;
    public ReverbAxis sizeAxis;
    public enum ReverbAxis
    {
        X,
        Y,
        Z,
    }

    static AudioReverbPreset preset = AudioReverbPreset.StoneCorridor;

    void Awake()
    {
        GetComponentInChildren<AudioReverbZone>().reverbPreset = preset;


        emitter = GetComponent<StudioEventEmitter>();
        // The state listener is only added when the StateManager already exists at Awake.
        if (StateManager.Exists)
            JMonoSingleton<StateManager>.Instance.GetStateMachine("game").AddListener(this);
    }
    private void OnValidate()
    {
        if (!Application.isPlaying)
        {
            StudioEventEmitter emitter = GetComponent<StudioEventEmitter>();
            // Because the event plays on enable and stops on disable, toggling emitter.enabled is
            // the whole sound control. Starting disabled keeps it silent until the bike enters.
            emitter.PlayEvent = EmitterGameEvent.ObjectEnable;
            emitter.StopEvent = EmitterGameEvent.ObjectDisable;
            emitter.enabled = false;

            // The scale is forced to one so collider.size maps straight to the reverb distances.
            transform.localScale = Vector3.one;

            AudioReverbZone audioReverbZone = GetComponentInChildren<AudioReverbZone>();
            if(audioReverbZone == null)
            {
                audioReverbZone = new GameObject("AudioReverbZone").AddComponent<AudioReverbZone>();
                audioReverbZone.transform.SetParent(transform);
            }

            BoxCollider collider = GetComponent<BoxCollider>();
            if(collider == null)
            {
                collider = gameObject.AddComponent<BoxCollider>();
            }

            audioReverbZone.transform.localPosition = collider.center;

            // The dot product keeps half the collider size on the chosen axis. For example, size
            // (4, 6, 10) on axis Z with overSize 1.5 gives 1.5 × 5 = 7.5, so minDistance is 6 and
            // maxDistance is 7.5.
            float size = overSize * Vector3.Dot(collider.size/2, new Vector3(sizeAxis == ReverbAxis.X ? 1 : 0,
                                                                             sizeAxis == ReverbAxis.Y ? 1 : 0,
                                                                             sizeAxis == ReverbAxis.Z ? 1 : 0));

            audioReverbZone.minDistance = 0.8f * size;
            audioReverbZone.maxDistance = size;
        }

    }

    private void OnDestroy()
    {
        if (StateManager.Exists)
            JMonoSingleton<StateManager>.Instance.GetStateMachine("game").RemoveListener(this);
    }

    void OnTriggerEnter(Collider other)
    {
        BikeEngine bikeEngine = other.GetComponent<BikeEngine>();
        // Other colliders and other bikes are ignored; only the main bike starts the sound.
        if(bikeEngine != null && bikeEngine == Globals.MainBike)
        {
            emitter.enabled = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        BikeEngine bikeEngine = other.GetComponent<BikeEngine>();
        if (bikeEngine != null && bikeEngine == Globals.MainBike)
        {
            emitter.enabled = false;
        }
    }

    public void OnEnterState(SingleState state)
    {
        if(state.Id == "ui")
        {
            emitter.enabled = false;
        }
    }
}
