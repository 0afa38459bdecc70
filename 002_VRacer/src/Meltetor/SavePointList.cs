/*
 * Shows saved profile files as selectable rows and loads the chosen one into a UserProfile for a
 * caller-supplied callback. OnEnable builds one DirectorReplayItem per file listed by
 * ISavePointManager, with delete disabled, and OnDisable tears the rows down. Selecting a row only
 * records its full path, and the load button appears once a path is set. Init sets the callback.
 * Load passes the loaded profile to it; Cancel passes null after confirmation. Both then destroy
 * this object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Meltetor.UI;
using Meltetor.UI.Interface;
using System;
using VRacer.DataModel;
using VRacer.UI.View;

namespace Meltetor
{
    public class SavePointList : JMonoBehaviour
    {
        Action<UserProfile> _callback;

        ISavePointManager _savePointManager;

        public int width = 200;

        [SerializeField]
        DirectorReplayItem _template;
        [SerializeField]
        Transform _listContainer;
        [SerializeField]
        GameObject _loadButton;
        [SerializeField]
        string _selectedFile;

        private void OnEnable()
        {
            _savePointManager = JServices.Get<ISavePointManager>();

            var files = _savePointManager.List;

            // The main panel is cleared only when the UI core exists.
            if (UICoreController.Exists)
                UICoreController.Instance.mainPanel.Clear();

            _selectedFile = null;
            foreach (var profileFile in files)
            {
                // The extension is removed and only the text after the last '/' is kept, so "a/b"
                // followed by the extension shows as "b". A '/' at index 0 is kept.
                var name = profileFile.Name.Replace(SavePointManager.extension, "");
                var i = name.LastIndexOf("/");
                if (i > 0)
                    name = name.Substring(i + 1);

                var template = Instantiate<DirectorReplayItem>(_template, _listContainer);
                template.Init(profileFile.FullName, name, SelectFile, null);
                template.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            }
        }

        void SelectFile(string path)
        {
            _selectedFile = path;
        }

        private void Update()
        {
            // The load button is visible only once a row has been selected.
            _loadButton.SetActive(!string.IsNullOrEmpty(_selectedFile));
        }

        void OnDisable()
        {
            // Children are detached before Destroy so that childCount drops at once. Destroy is
            // deferred, so without the detach this loop would not end.
            while (_listContainer.childCount > 0)
            {
                var child = _listContainer.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        public void Init(Action<UserProfile> callback)
        {
            _callback = callback;
        }

        public void Load()
        {
            Debug.Log("_selectedFile=" + _selectedFile);
            // The profile from LocalLoad goes to the callback as it is, then the list removes
            // itself.
            UserProfile.LocalLoad(_selectedFile, out var profile);
            _callback?.Invoke(profile);
            Destroy(gameObject);
        }

        public void Cancel()
        {
            // Nothing happens until the warning is confirmed. Only then does the callback get null
            // and the list get destroyed.
            LobbyManager.Instance.DisplayPopup(new PopupContext("profile cleared title",
                "profile cancel warning", PopupContext.Mode.WarningAutoClose, true, null,
                () => {
                    _callback?.Invoke(null);
                    Destroy(gameObject);
            })); ;
        }
    }
}
