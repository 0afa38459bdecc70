/*
 * Shows this object only from a chosen graphics level upward; below Medium performance it is
 * hidden at Start.
 */
using Meltetor;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class SceneDetails:MonoBehaviour
{
    public enum Level
    {
        Low,Medium,High
    }

    public Level level = Level.Medium;

    void Start()
    {
        if (JServices.Get<IPerformanceManager>().CurrentLevel<GraphicsSetting.Level.Medium)
        {
            gameObject.SetActive(false);
            return;
        }
        if (!LocalSettingsManager.Exists)
        {
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// Active when the settings level is at least this object's level. For example, level High (2)
    /// with setting 1 stays hidden.
    /// </summary>
    private void Refresh(int settingsLevel)
    {
        gameObject.SetActive(settingsLevel>=(int)level);
    }

    private void OnDestroy()
    {
    }
}
