/*
 * Runs the base popup setup, then takes ctx.data as a Tooltip and fills the title and text from
 * the keys "tooltip.title_" and "tooltip.text_" plus its id, and the image from its texture.
 */
using Meltetor.UI;
using Meltetor.UI.Interface;
using static Meltetor.UITooltips;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class UITooltipPopupController : UIPopupController
    {
        public RawImage img;

        public TextMeshProUGUI tooltipTitle;
        public TextMeshProUGUI tooltipText;

        public override void Init(PopupContext ctx)
        {
            base.Init(ctx);

            // ctx.data must hold a Tooltip, because the lines below read its members.
            Tooltip tooltip = ctx.data as Tooltip;
            tooltipTitle.text = JMonoSingleton<LocalizationManager>.Instance.Get("tooltip.title_" + tooltip.id);
            tooltipText.text = JMonoSingleton<LocalizationManager>.Instance.Get("tooltip.text_" + tooltip.id);
            img.texture = tooltip.image;

        }
    }
}
