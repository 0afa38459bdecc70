using System;

namespace Meltetor.UI.Interface
{
    /// <summary>
    /// What a popup shows: a title and a text (localization keys unless skipLocalization), the
    /// button layout, optional data (a texture to show, or the MonoBehaviour whose canvas hosts
    /// the popup) and what the buttons call.
    /// </summary>
    public class PopupContext
    {
        public enum Mode
        {
            Normal,
            OK,
            OKCancel,
            OkOrNot,
            YesNo,
            Accept,
            Confirm,
            ConfirmOnly,
            DenyConfirm,
            Cancel,
            CloseOnly,
            TwoButtons,
            WarningAutoClose,
            BUSY,
            ProgressOnButton,
            PopupMode_Options_NoTimeOut,
            // Other names of the modes UIPopupController shows: one OK button, or OK and Cancel.
            Ok = OK,
            Okay = OK,
            okOnly = OK,
            AutoClose = OK,
            OkCancel = OKCancel,
            Warning = OKCancel
        }

        public string title;
        public string text;
        public Mode mode;
        public bool isModal;
        public object data;
        public Action okCallback;
        public Action cancelCallback;
        public bool skipLocalization;

        public PopupContext(string title, string text, Mode mode = Mode.Normal, bool isModal = false, object data = null, Action okCallback = null, Action cancelCallback = null)
        {
            this.title = title;
            this.text = text;
            this.mode = mode;
            this.isModal = isModal;
            this.data = data;
            this.okCallback = okCallback;
            this.cancelCallback = cancelCallback;
        }
    }
}
