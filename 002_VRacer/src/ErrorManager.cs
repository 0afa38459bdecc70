/*
 * Shows an error message in a panel and always logs it, even without a panel, and hides the panel
 * when its close button is pressed. Start hides the panel at launch; without a close button the
 * component disables itself and never hooks up hiding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ErrorManager : JMonoSingleton<ErrorManager>
{
    public GameObject errorPanel;
    public TextMeshProUGUI errorLabel;
    public Button closeButton;

    void Start ()
    {
        if (closeButton == null) {
            enabled = false;
            return;
        }

        closeButton.onClick.AddListener (Hide);
        Hide();
    }

    string _error;

    public void Show(string message) {
        if (errorPanel) {
            enabled = true;
            errorPanel.SetActive(true);
            errorLabel.text = message;
        }
        Debug.LogError(message);
    }

    public void Hide() {
        enabled = false;
        if (errorPanel) {
            errorPanel.SetActive(false);
        }
    }
}
