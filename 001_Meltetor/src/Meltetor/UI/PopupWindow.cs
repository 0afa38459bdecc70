using Meltetor.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor.UI
{
    /// <summary>
    /// A popup made by PopupController from a template: it shows the context's title and text and
    /// closes when a button is pressed, calling the context's callback for that button.
    /// </summary>
    public class PopupWindow : MonoBehaviour
    {
        public LocalizedText title;
        public LocalizedText content;
        public Button okButton;
        public Button cancelButton;

        public virtual void Init(PopupContext context)
        {
            if (context.skipLocalization)
            {
                title.ForceText(context.title);
                content.ForceText(context.text);
            }
            else
            {
                LocalizedText.SetTextKey(title.gameObject, context.title);
                LocalizedText.SetTextKey(content.gameObject, context.text);
            }

            okButton.onClick.AddListener(() =>
            {
                Destroy(gameObject);
                if (context.okCallback != null) context.okCallback();
            });
            cancelButton.onClick.AddListener(() =>
            {
                Destroy(gameObject);
                if (context.cancelCallback != null) context.cancelCallback();
            });
        }
    }
}
