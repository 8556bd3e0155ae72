using FixOS.Save;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    // The continue button is disabled until a save exists.
    public class MainMenuSaveButton : MonoBehaviour
    {
        [SerializeField] private Button _continueButton;
        /// <summary>
        /// Checked each time the menu is enabled, so returning to the menu after saving updates the
        /// button.
        /// </summary>
        private void OnEnable()
        {
            if (_continueButton != null) _continueButton.interactable = GameSaveStorage.HasSave;
        }
    }
}
