/*
 * Shows the race HUD only while the player is racing: it appears when the player crosses the start
 * line and hides when they stop racing. Each time it is enabled, it shows or hides the training
 * message, energy bar and mine-attack panel to match the current game mode. Its canvas follows the
 * HUD setting. While training, it shows the AI gear assistance as a percentage.
 */
using UnityEngine;
using Meltetor.UI;
using UnityEngine.UI;

public class MiniMapHUD : JMonoBehaviour
{
    public Transform energyContainer;
    public GameObject mineAttackHud;
    public Text trainingMessage;
    private Canvas _canvas;
    private string _training = "hud.training";

    void OnEnable()
    {
        trainingMessage.gameObject.SetActive(Globals.GameMode == GameMode.Training);
        energyContainer.gameObject.SetActive(Globals.GameContext.ShowEnergyBar);
        mineAttackHud.gameObject.SetActive(Globals.GameMode == GameMode.MineAttack);
    }

    void Start()
    {
        GameManager.Instance.OnPlayerCrossStartLine += OnCrossStartLine;
        GameManager.Instance.OnPlayerStopRacing += OnStopRacing;
        // Start runs only once, so the event subscriptions above stay in place while the object is
        // hidden. It stays inactive until the start-line event turns it back on.
        gameObject.SetActive(false);

        _canvas = GetComponent<Canvas>();
        LocalSettingsManager.Instance.Settings.hud.OnValueChanged += x=>
        {
            _canvas.enabled = x;
        };

        _canvas.enabled = LocalSettingsManager.Instance.Settings.hud.Value;
    }

    void Update()
    {
        if (trainingMessage.gameObject.activeInHierarchy)
        {
            // The assistance fraction is rounded to a whole percent; for example, 0.456 becomes
            // 46.
            var trainingAssistance = Mathf.RoundToInt(Globals.MainBike.Gears.aiTransmission * 100);
            trainingMessage.text = LocalizationManager.Instance.Get(_training) + " " + trainingAssistance + "%";
            // Once the message is hidden, the activeInHierarchy check skips this block until the
            // next OnEnable shows it again in training mode.
            if (trainingAssistance == 100)
                trainingMessage.gameObject.SetActive(false);
        }
    }

    void OnCrossStartLine()
    {
        gameObject.SetActive(true);
    }

    void OnStopRacing()
    {
        gameObject.SetActive(false);
    }
}
