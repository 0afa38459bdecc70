/*
 * One league toggle: its label is leagueName[id], it is on when the bound property equals id, and
 * an optional rank lock uses the unlock rank for leagueId[id].
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class UIWeeklyLeagueToggle : IntToggle
    {
        public TextMeshProUGUI  label;

        public void Init(PropertyController<int> prop, int id)
        {
            label.text      = JMonoSingleton<WeeklyChallengeManager>.Instance.leagueName[id];
            _id             = id;
            InitToggle(prop);
            _toggle.isOn    = prop.Value == id;


            LockByRank rk = GetComponentInChildren<LockByRank>();
            if (rk) rk.Init(JMonoSingleton<UnlockManager>.Instance.GetModeUnlockRank(JMonoSingleton<WeeklyChallengeManager>.Instance.leagueId[id]) );
        }
    }
}
