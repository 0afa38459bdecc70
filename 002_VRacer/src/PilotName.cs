/*
 * A floating name label above a pilot's bike. It turns its object on or off with the pilot-names
 * setting. Each frame it hides the canvas when the bike is invisible, too far away or fully faded.
 * Otherwise it fades the label with distance, turns it to face along the camera's view, and scales
 * it by depth so its on-screen size stays within limits.
 */
using UnityEngine;
using TMPro;


public class PilotName : MonoBehaviour
{
    public TextMeshProUGUI label;
    public DashBoardEnergyTimeBar energy;

    public float scaling = 0.001f;
    public Vector2 distanceToView = new Vector2(20, 40);
    public Vector2 scaleLimits = new Vector2(0.005f, 0.01f);

    CanvasGroup _group;

    Canvas _canvas;
    float _tan;

    BikeEngine _bike;
    BikeFade _bikeFade;

    void Awake()
    {
        // Without the settings manager, the component disables itself before subscribing, so Start
        // and LateUpdate do not run.
        if(LocalSettingsManager.Exists == false)
        {
            enabled = false;
            return;
        }
    
        LocalSettingsManager.Instance.Settings.pilotNames.OnValueChanged += ShowHide;

        // The half field-of-view tangent is cached once; later camera FOV changes are not picked
        // up.
        _tan = Mathf.Tan(Globals.Camera.fieldOfView * Mathf.Deg2Rad / 2.0f);
        _canvas = gameObject.GetComponent<Canvas>();
        _group = gameObject.AddComponent<CanvasGroup>();
        _bike = GetComponentInParent<BikeEngine>();

        if (Globals.GameContext.ShowEnergyBar == false)
        {
            Destroy(energy.gameObject);
        }
    }

    void Start()
    {
        ShowHide(LocalSettingsManager.Instance.Settings.pilotNames.Value);

        _bikeFade = GetComponentInParent<BikeFade>();
    }

    void OnDestroy()
    {
        if(LocalSettingsManager.Exists)
            LocalSettingsManager.Instance.Settings.pilotNames.OnValueChanged -= ShowHide;
    }

    void ShowHide(bool state)
    {
        // This toggles the whole object, which also stops LateUpdate while it is hidden.
        gameObject.SetActive(state);   
    }
    void LateUpdate()
    {

        var dir = transform.position - Globals.Camera.transform.position;
        var distance = dir.magnitude;

        _canvas.enabled = _bike.Visible && distance < distanceToView.y && (_bikeFade == null || _bikeFade.CurrentFade != 0);
        if (_canvas.enabled == false || distance > distanceToView.y)
            return;

        // With the default range of 20 to 40, a distance of 30 gives an alpha of 0.5, and anything
        // at 20 or closer gives 1.
        _group.alpha = 1.0f - Mathf.Clamp01((distance - distanceToView.x) / (distanceToView.y - distanceToView.x));

        // Points the label's forward along the camera-to-label direction, using the bike's up
        // vector.
        transform.LookAt(transform.position + dir, _bike.transform.up);
        // For example, a depth of 30, a 60° FOV (tan ≈ 0.577) and a scaling of 0.001 give 0.0173,
        // which is clamped to 0.01.
        transform.localScale = Mathf.Clamp(scaling * _tan * Globals.Camera.transform.InverseTransformPoint(transform.position).z, scaleLimits.x, scaleLimits.y) * Vector3.one;
    }
}
