using UnityEngine;

namespace Meltetor.UI
{
    /// <summary>
    /// Tabs with a panel each: selecting a tab shows its panel and hides the others.
    /// </summary>
    public class TabController : MonoBehaviour
    {
        public GameObject[] tabs;
        public GameObject[] panels;

        public PropertyController<int> Selected { get; } = new PropertyController<int>(0);

        void Awake()
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                RadioBinder.Bind(tabs[i], Selected, i);
            }
            Selected.OnValueChanged += Show;
            Show(Selected.Value);
        }

        void Show(int tab)
        {
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i].SetActive(i == tab);
            }
        }
    }
}
