using System.Collections.Generic;
using UnityEngine;

namespace PromotSystem
{
    /// <summary>
    /// The more-games window: a set of tabs, of which one is shown at a time. It opens on its
    /// first tab; closing it is setting its object inactive.
    /// </summary>
    public class PromotMoregames : MonoBehaviour
    {
        public List<PromotMoregamesTap> taps = new List<PromotMoregamesTap>();

        void OnEnable()
        {
            if (taps.Count > 0)
            {
                SelectTap(taps[0].tapButton);
            }
        }

        public void SelectTap(PromotMoregameTapButton tapButton)
        {
            PromotMoregamesTap target = PromotMoregamesTap.GetTapByButton(taps, tapButton);
            if (target == null)
            {
                return;
            }
            for (int i = 0; i < taps.Count; i++)
            {
                bool selected = taps[i] == target;
                taps[i].SetButtonStateView(selected);
                if (selected || taps[i].disactiveInHide)
                {
                    PromotDetailFillItem.SetActive(taps[i].tapWindow, selected);
                }
            }
            target.CaculateScrollContentSize();
        }
    }
}
