/*
 * Builds the director's replay picker from the .replay files in the replay manager's storage
 * folder, newest first, with one row instantiated from the template for each file. Rows call back
 * into SelectFile and Delete. The chosen full path is held in _selectedFile: Update mirrors it
 * onto the load button, and Load hands it to the replay manager. Disabling the component removes
 * the rows, so the next enable rebuilds the list from disk.
 */
using System.IO;
using System.Linq;
using Meltetor.StateMachines;
using Meltetor.UI.Interface;
using UnityEngine;
using VRacer.UI.View;

namespace Meltetor
{
    public class DirectorLoadReplayList : JMonoBehaviour
    {
        private IRaceReplayManager _replayManager;
        [SerializeField] private DirectorReplayItem _template;
        [SerializeField] private Transform _listContainer;
        [SerializeField] private GameObject _loadButton;
        private string _selectedFile;

        private void OnEnable()
        {
            _replayManager = JServices.Get<IRaceReplayManager>();
            // Sorting oldest first by CreationTime and then reversing gives newest-first order.
            var replays = new DirectoryInfo(_replayManager.ReplayStoragePath).GetFiles("*.replay")
                .OrderBy(f => f.CreationTime).ToList();
            replays.Reverse();
            JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
            _selectedFile = null;
            // With no files there is nothing to pick, so a popup appears and its OK pops the "ui"
            // state machine, which leaves this screen.
            if (replays.Count == 0)
            {
                JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext(
                    "no replay title", "no replay warning", PopupContext.Mode.Okay,
                    okCallback: () => { JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PopState(); }));
                return;
            }

            foreach (FileInfo replay in replays)
            {
                // The display name drops ".replay" and anything up to the last "/", so
                // race1.replay shows as race1; a slash at index 0 is kept.
                string filename = replay.Name.Replace(".replay", "");
                var idx = filename.LastIndexOf("/");
                if (idx > 0)
                    filename = filename.Substring(idx + 1);
                Instantiate(_template, _listContainer).Init(replay.FullName, filename, SelectFile, Delete);
            }
        }

        private void SelectFile(string path)
        {
            _selectedFile = path;
        }

        private void Delete(string file, GameObject button)
        {
            JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("delete item", "delete item warning", PopupContext.Mode.OKCancel, true,
                null,
                () =>
                {
                    File.Delete(file);
                    // Clearing a deleted selection hides the load button on the next Update.
                    if (_selectedFile == file)
                        _selectedFile = null;
                    Destroy(button);
                }));
        }

        private void Update()
        {
            _loadButton.SetActive(!string.IsNullOrEmpty(_selectedFile));
        }

        private void OnDisable()
        {
            // Each child is detached before Destroy because Destroy only takes effect at the end
            // of the frame; without SetParent(null), childCount would never drop and the loop
            // would not end.
            while (_listContainer.childCount > 0)
            {
                var obj = _listContainer.GetChild(0);
                obj.SetParent(null);
                Destroy(obj.gameObject);
            }
        }

        public void Load()
        {
            _replayManager.LoadReplay(_selectedFile);
            // The state push only happens when LoadReplay left the manager in replay mode, and it
            // is delayed half a second through Globals.Instance.Wait.
            if (!_replayManager.IsReplay) return;
            Globals.Instance.Wait(0.5f,
                () => { JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("dirloading"); });
        }
    }
}
