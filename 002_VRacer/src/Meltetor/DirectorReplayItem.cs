/*
 * A list row for one file that shows a name, reports selection through a toggle and can offer
 * deletion. Init must be called before use. It stores the path and callbacks and joins the nearest
 * parent ToggleGroup, so the rows in one list act as a group.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System;

namespace Meltetor
{
    public class DirectorReplayItem : JMonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI _label;
        [SerializeField]
        Toggle toggle;
        [SerializeField]
        GameObject deleteButton;

        string _file;
        Action<string> _onSelected;
        Action<string, GameObject> _onDelete;

        public void Init(string file, string name, Action<string> onSelected, Action<string, GameObject> onDelete)
        {
            _file = file;
            _label.text = name;
            _onSelected = onSelected;
            _onDelete = onDelete;

            toggle.group = GetComponentInParent<ToggleGroup>();

            // Only the switch to on fires the callback. Switching off stays silent, so the owner
            // keeps the last selected path.
            toggle.onValueChanged.AddListener(x => {
                if (x)
                {
                    _onSelected.Invoke(_file);
                }
            });

            // Passing a null onDelete removes the delete button, leaving a row that can only be
            // selected.
            if (_onDelete == null)
                Destroy(deleteButton);
        }

        public void Delete()
        {
            // The owner receives both the path and this row's GameObject, so it can remove the row
            // itself.
            _onDelete?.Invoke(_file, gameObject);
        }
    }
}
