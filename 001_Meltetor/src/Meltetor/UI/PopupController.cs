/*
 * Instantiates popup windows from templates chosen by skin. Awake registers this controller with
 * UIMainController. DisplayPopup picks the template, creates a copy under a canvas, passes it the
 * context through Init and returns its GameObject.
 */
using System;
using System.Collections.Generic;
using Meltetor.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class PopupController : MonoBehaviour, IPopupController
    {
        [Serializable]
        public class Mapping
        {
            public PopupSkin skin;
            public PopupWindow template;
        }

        public List<Mapping> popupTemplates;
        private void Awake()
        {
            UIMainController.Instance.RegisterPopupController(this);
        }

        public GameObject DisplayPopup(PopupContext context, PopupSkin skin = PopupSkin.Default)
        {
            PopupWindow popupTemplate = null;
            for(int i = 0; i < popupTemplates.Count; i++)
            {
                // The loop does not stop at a match, so when several mappings share a skin the
                // last one wins. With no match, the first mapping is used, which requires
                // popupTemplates to hold at least one entry.
                if(popupTemplates[i].skin == skin)
                    popupTemplate = popupTemplates[i].template;
            }

            if (popupTemplate == null)
            {
                Debug.LogError("No popup template declared for skin=" + skin + ", using default instead");
                popupTemplate = popupTemplates[0].template;
            }

            Canvas canvas = UIMainController.Instance.MainCanvas;
            if(context.data != null)
            {
                Debug.Log(context.data);
                // When the context data is a component under a canvas, the popup is placed on that
                // canvas instead of the main one.
                var mono = context.data as MonoBehaviour;
                if (mono != null)
                {
                    var cmpCanvas = mono.GetComponentInParent<Canvas>();
                    if(cmpCanvas != null)
                    {
                        canvas = cmpCanvas;
                    }
                }
            }

            PopupWindow popup = Instantiate(popupTemplate, canvas.transform);
            popup.transform.localScale = Vector3.one;
            popup.Init(context);
            return popup.gameObject;
        }

    }

}
