/*
 * Keeps a text label's colour in step with whether its button can currently be clicked. LateUpdate
 * polls the button every frame, but the colour is only written when that state changes. Configure
 * and OnEnable clear the initialized flag so that the next Refresh always paints.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    public class ButtonLabelView:MonoBehaviour
    {
        [SerializeField]
        Button _button;

        [SerializeField]
        TMP_Text _label;

        [SerializeField]
        Color _normalColor=Color.white;
        [SerializeField]
        Color _disabledColor=new Color(0.25f,0.31f,0.4f);

        bool _wasInteractable;
        bool _initialized;

        public void Configure(
            Button button,
            TMP_Text label,
            Color normalColor,
            Color disabledColor)
        {
            _button=button;
            _label=label;
            _normalColor=normalColor;
            _disabledColor=disabledColor;

            // Clearing the flag forces a repaint even when interactability is unchanged, so newly
            // passed colours take effect at once.
            _initialized=false;
            Refresh();
        }

        void OnEnable()
        {
            _initialized=false;
            Refresh();
        }

        void LateUpdate()
        {
            Refresh();
        }

        void Refresh()
        {
            if(_button==null || _label==null)return;

            bool interactable=_button.IsInteractable();
            // Leaves the colour alone while the state matches the last painted one; this avoids a
            // colour write every frame.
            if(_initialized && _wasInteractable==interactable)return;

            _wasInteractable=interactable;
            _initialized=true;
            _label.color=interactable?_normalColor:_disabledColor;
        }
    }
}
