/*
 * Groups one tab's button, window and scroll list, and finds a tab in a list by its button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    [System.Serializable]
    public class PromotMoregamesTap
    {
        public int tapIndex = -1;
        public PromotMoregameTapButton tapButton;
        public RectTransform tapWindow;
        public bool disactiveInHide = true;
        public PromotScrollList scrollList;

        public void SetButtonStateView(bool flag)
        {
            tapButton.SetButtonStateView(flag);
        }

        public void CaculateScrollContentSize()
        {
            if (scrollList != null)
            {
                scrollList.CaculateScrollContentSize();
            }
        }

        /// <summary>
        /// Compares by reference and returns the first match, or null when no tab uses that button.
        /// </summary>
        public static PromotMoregamesTap GetTapByButton(List<PromotMoregamesTap> taps, PromotMoregameTapButton tapButton)
        {
            for (int i = 0; i < taps.Count; i++)
            {
                if (taps[i].tapButton == tapButton)
                {
                    return taps[i];
                }
            }
            return null;
        }
    }
}
