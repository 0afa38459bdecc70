/*
 * Drives the mine attack heads-up display from a race state controller. Enabling it resets the
 * bonus pools, power bar and combos, and swaps the main HUD objects for the mine attack ones;
 * disabling swaps them back. Combo, power and bonus changes arrive through controller events
 * subscribed in Start. Score, medal and countdown are polled every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class MineAttackHUD : MonoBehaviour {
    public Image countdownTimer;
    public MineAttackRaceState controller;
    public Text gateCombo;
    public Text mineCombo;
    public Image powerBar;
    public Text totalScore;
    public Text targetScore;
    public Text timer;
    public Sprite[] medals;
    public Image targetMedal;
    public Color lowTimeColor;
    public Color criticalTimeColor;
    public Transform extraTimeContainer;
    public Transform extraScoreContainer;

    public GameObject[] toHideInMineAttack;
    public GameObject[] toShowInMineAttack;

    public int lowTime = 15;
    public int criticalTime = 7;

    private void OnEnable() {
        ClearDisplay(extraTimeContainer);
        ClearDisplay(extraScoreContainer);

        powerBar.fillAmount = 0;
        SetCombo(gateCombo, 1);
        SetCombo(mineCombo, 1);

        ShowMainHud(false);
    }

    private void OnDisable() {
        ShowMainHud(true);
    }

    private void Start() {
        controller.OnGateComboChanged += x => SetCombo(gateCombo, x);
        controller.OnMineComboChanged += x => SetCombo(mineCombo, x);
        controller.OnBikePowerChanged += x => powerBar.fillAmount = x;
        controller.OnAdditionalScore += x => DisplayExtra(extraScoreContainer, "+ " + x);
        controller.OnAdditionalTime += x => DisplayExtra(extraTimeContainer, "+ " + x + "s");
    }

    void SetCombo(Text t, int count) {
        // A combo of 1 or less shows nothing; a combo of 3 shows "x 3".
        t.text = count > 1 ? "x " + count : "";
    }

    private void Update() {
        totalScore.text = controller.TotalScore.ToString();
        targetScore.text = controller.TargetScore.ToString();
        // TargetMedal is used directly as an index into medals.
        targetMedal.sprite = medals[controller.TargetMedal];

        // display countdown
        countdownTimer.fillAmount = TimeManager.Instance.NormalizedCountDownTime;
        int t = Mathf.RoundToInt(TimeManager.Instance.CountDownTime);
        timer.text = t.ToString();
        // Thresholds are inclusive and the critical one is checked first: with the defaults, 10
        // seconds shows the low-time color and 7 shows the critical one.
        Color color = t <= criticalTime ? criticalTimeColor : t <= lowTime ? lowTimeColor : Color.white;
        timer.color = color;
        countdownTimer.color = color;
    }

    void DisplayExtra(Transform t, string text) {
        // Uses the first inactive child of the pool; when every child is active, the text is not
        // shown.
        for (int i = 0; i < t.childCount; i++) {
            if (t.GetChild(i).gameObject.activeSelf == false) {
                t.GetChild(i).gameObject.SetActive(true);
                t.GetChild(i).GetComponent<Text>().text = text;
                break;
            }
        }
    }

    /// <summary>
    /// The template child is deactivated before cloning so that copies start inactive. The pool is
    /// filled to five entries, and then every entry is hidden.
    /// </summary>
    void ClearDisplay(Transform t) {
        t.GetChild(0).gameObject.SetActive(false);
        while (t.childCount < 5)
            Instantiate(t.GetChild(0), t);
        for (int i = 0; i < t.childCount; i++) {
            t.GetChild(i).gameObject.SetActive(false);
        }
    }

    void ShowMainHud(bool state) {
        foreach (var o in toHideInMineAttack) {
            o.SetActive(state);
        }
        foreach (var o in toShowInMineAttack) {
            o.SetActive(!state);
        }
    }
}
