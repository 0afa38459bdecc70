using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// The custom tracks (ui state customtracks, the main menu's coming soon button, opened with
    /// the debug keys held): UICustomTrackSelector's tabs and list on the menu panel (the node
    /// server's lists), the chosen track's preview and its rating (UIRateThisTrack, posted as the
    /// page closes), the play button (UICoreController.TryPlay) and back.
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildCustomTracks(Transform states, UICoreController core)
        {
            GameObject page = Page("CustomTracks", states, "customtracks", StateSearchPattern.OnlyThisState);
            Add<UICustomTrackSelector>(page, s =>
            {
                s.trackRoot = New("TrackPreview", page.transform).transform;
                s.trackButton = CustomTrackItemTemplate();
                s.rateThisTrack = RateThisTrack(page.transform);
            });
            MenuButton(page.transform, "Play", core, "TryPlay");
            BackButton(page.transform, core, "BackButton");
        }

        /// <summary>The rating of the chosen track: five star buttons over the stars' image, hidden until a track is chosen.</summary>
        private static UIRateThisTrack RateThisTrack(Transform parent)
        {
            GameObject go = NewUI("RateThisTrack", parent);
            go.SetActive(false);
            Image stars = Add<Image>(NewUI("Stars", go.transform));
            for (int i = 1; i <= 5; i++)
            {
                GameObject star = NewUI("Star" + i, stars.transform);
                Add<Image>(star);
                Add<Button>(star);
            }
            return Add<UIRateThisTrack>(go, r => r.rating = stars);
        }
    }
}
