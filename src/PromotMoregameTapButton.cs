using System.Collections.Generic;
using UnityEngine;

namespace PromotSystem
{
    /// <summary>
    /// The button of one tab of the more-games window, with views for its selected and
    /// unselected states.
    /// </summary>
    public class PromotMoregameTapButton : MonoBehaviour
    {
        public List<GameObject> selectedViews = new List<GameObject>();
        public List<GameObject> unselectedViews = new List<GameObject>();

        public void SetButtonStateView(bool flag)
        {
            PromotDetailFillItem.SetActive(selectedViews, flag);
            PromotDetailFillItem.SetActive(unselectedViews, !flag);
        }

        /// <summary>
        /// What the UI button calls: selects this tab in the window above it.
        /// </summary>
        public void OnClick()
        {
            PromotMoregames moregames = GetComponentInParent<PromotMoregames>();
            if (moregames != null)
            {
                moregames.SelectTap(this);
            }
        }
    }
}
