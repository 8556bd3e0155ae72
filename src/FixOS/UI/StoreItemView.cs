/*
 * Shows one upgrade in the store: each refresh fills in its price and a status and sets the buy
 * button from the world's ownership and purchase checks, and Buy passes the purchase to the world
 * and reports the result.
 */
using FixOS.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    public class StoreItemView : SessionView
    {
        [SerializeField] private UpgradeType _upgrade;
        [SerializeField] private TMP_Text _priceText;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private Button _buyButton;

        protected override void Refresh()
        {
            if (World == null)
            {
                return;
            }

            var owned = World.IsUpgradeOwned(_upgrade);
            var available = World.CanBuyUpgrade(_upgrade, out var reason);
            if (_priceText != null)
            {
                _priceText.text = StoreCatalog.Price(_upgrade) + " кр.";
            }
            if (_statusText != null)
            {
                // Status order: installed first, then locked until the tutorial is done (the SSD
                // is exempt), then too few credits, then whether CanBuyUpgrade allows the
                // purchase.
                _statusText.text = owned
                    ? "Установлено"
                    : (!World.TutorialCompleted && _upgrade != UpgradeType.SSD
                        ? "После обучения"
                        : (World.Credits < StoreCatalog.Price(_upgrade)
                            ? "Нет средств"
                            : (available ? "Доступно" : "Недоступно")));
            }
            if (_buyButton != null)
            {
                // An owned upgrade hides the button; otherwise the button is clickable only when
                // CanBuyUpgrade succeeds.
                _buyButton.gameObject.SetActive(!owned);
                _buyButton.interactable = available;
            }
        }

        public void Buy()
        {
            if (World == null)
            {
                return;
            }
            var success = World.TryBuyUpgrade(_upgrade, out var message);
            Feedback(success, message);
        }
    }
}
