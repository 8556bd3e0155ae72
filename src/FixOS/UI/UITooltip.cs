/*
 * Shows the assigned panel while the pointer is over this element and hides it when the pointer
 * leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FixOS.UI
{
    public class UITooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private GameObject _panel;

        public void OnPointerEnter(PointerEventData eventData)
        {
            Show(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Show(false);
        }

        /// <summary>
        /// Also hides the panel when this element is disabled, so it does not stay open if that
        /// happens while hovered.
        /// </summary>
        private void OnDisable()
        {
            Show(false);
        }

        private void Show(bool visible)
        {
            if (_panel != null)
            {
                _panel.SetActive(visible);
            }
        }
    }
}
