/*
 * Lists the user's custom tracks from disk as a scroll list in the shared main panel. It previews
 * the selected track under the spinning trackRoot and offers new, edit and delete buttons.
 * RefreshList rebuilds the list and reselects the remembered index, and each item's toggle calls
 * OnSelected to swap the preview. AddNewTrack and the confirmed delete write to disk and then call
 * RefreshList again, while EditTrack hands the selected track to the sequence editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VRacer.TrackEditor;

namespace VRacer.UI.View
{
    
    public class UITrackEditorListController : LiveryListBase
    {
        public UICustomTrackItem trackButton;
        public Transform trackRoot;
        /// <summary>
        /// Degrees per second around the local Y axis; at 15, one full turn takes 24 seconds.
        /// </summary>
        public float rotationSpeed = 15;

        /// <summary>
        /// Position in _trackList, kept across refreshes and clamped to the list bounds on each
        /// refresh.
        /// </summary>
        [SerializeField]
        int _selectedIndex = 0;

        List<CustomTrackFormat> _trackList = null;

        public Button newTrack;
        public Button editTrack;
        public Button deleteTrack;

        void Start()
        {
            newTrack.onClick.AddListener(AddNewTrack);
            deleteTrack.onClick.AddListener(DeleteTrack);
            editTrack.onClick.AddListener(EditTrack);
        }

        void OnEnable()
        {
            JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
            RefreshList();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            newTrack.gameObject.SetActive(false);
            editTrack.gameObject.SetActive(false);
            deleteTrack.gameObject.SetActive(false);

            JMonoSingleton<UICoreController>.Instance.mainPanel.ClearScrollList();

            // Destroys the first child under trackRoot, the transform that OnSelected hands to
            // PreviewTrack.
            if(trackRoot.childCount > 0)
                Destroy(trackRoot.GetChild(0).gameObject);
        }

        protected override void Update()
        {
            trackRoot.Rotate(0, rotationSpeed * Time.deltaTime, 0);

            base.Update();
        }

        void RefreshList()
        {
            JMonoSingleton<UICoreController>.Instance.mainPanel.ClearScrollList();

            _trackList = JMonoSingleton<CustomTrackManager>.Instance.GetUserTracksFromDisk();
            int index = 0;

            // Clamps the remembered index to the new list. With 3 tracks an index of 5 becomes 2;
            // with no tracks Min gives -1 and Max lifts it to 0.
            _selectedIndex = Mathf.Max(0, Mathf.Min(_selectedIndex, _trackList.Count - 1));

            // _queue receives the items in track order, so an item's position in it equals its
            // track index.
            _queue.Clear();
            foreach(CustomTrackFormat t in _trackList)
            {
                var newItemObj = JMonoSingleton<UICoreController>.Instance.mainPanel.AddScrollListItem(trackButton.transform);
                var item = newItemObj.GetComponent<UICustomTrackItem>();
                item.SetUp(t, index++, true);

                // The listener is attached before isOn is set below, so a change notification for
                // the preselected item already reaches OnSelected.
                item.VRButton.onValueChanged.AddListener((x) =>
                {
                    if (x)
                    {
                        OnSelected(item.index);
                    }
                });

                item.VRButton.isOn = _selectedIndex == _queue.Count;
                _queue.Add(item);
            }

            // New tracks can be added only while fewer than 50 exist; edit and delete need at
            // least one.
            newTrack.gameObject.SetActive(_queue.Count < 50);
            deleteTrack.gameObject.SetActive(_queue.Count > 0);
            editTrack.gameObject.SetActive(_queue.Count > 0);


            JMonoSingleton<UICoreController>.Instance.mainPanel.FocusScrollListOnSelected();
        }

        void OnSelected(int index)
        {
            _selectedIndex = index;
            JMonoSingleton<CustomTrackManager>.Instance.PreviewTrack("0", trackRoot);
            if (_selectedIndex < 0)
                return;

            JMonoSingleton<CustomTrackManager>.Instance.PreviewTrack(_trackList[_selectedIndex].id, trackRoot);
        }

        void AddNewTrack()
        {
            // The returned index becomes the selection; RefreshList clamps it and checks the
            // matching item after reloading from disk.
            _selectedIndex = JMonoSingleton<CustomTrackManager>.Instance.CreateNewUserTrackOnDisk();
            RefreshList();
        }

        public void DeleteTrack()
        {
            // Deletion waits for the popup: DoDeleteTrack is passed as its callback and is not
            // called anywhere else here.
            JMonoSingleton<LobbyManager>.Instance.DisplayPopup(
                new Meltetor.UI.Interface.PopupContext("DELETE ITEM",
                    JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.PreventFurtherLocalization("messages.delete item warning"),
                    Meltetor.UI.Interface.PopupContext.Mode.DenyConfirm,
                    true, null, DoDeleteTrack, null));
        }

        void DoDeleteTrack()
        {
            JMonoSingleton<CustomTrackManager>.Instance.DeleteUserTrackFromDisk(_trackList[_selectedIndex]);
            RefreshList();
        }

        public void DuplicateTrack()
        {
        }

        public void EditTrack()
        {
            // The UI moves to the first child state before Load hands the selected track to the
            // sequence editor.
            JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui").PushFirstChildState();

            JMonoSingleton<VRacer.TrackEditor.SequenceEditor>.Instance.Load(_trackList[_selectedIndex]);
        }

    }
}
