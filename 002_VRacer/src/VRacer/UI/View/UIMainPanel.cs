/*
 * A plain component holding references to a main panel's localized title and its tabs, list,
 * scroll list and navigation transforms.
 */
using UnityEngine;
using Meltetor.UI;
using Meltetor.StateMachines;
using DG.Tweening;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class UIMainPanel : MonoBehaviour
    {
        public LocalizedText title;
        public Transform tabs;
        public Transform list;
        public Transform listScroll;
        public Transform nav;
        public Transform listScrollContent;
    }
}
