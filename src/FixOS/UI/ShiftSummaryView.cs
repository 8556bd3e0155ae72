/*
 * Shows the end-of-day overlay when the day is finished and no story letter is open. It fills a
 * text with per-day and all-days counts of completed and expired orders, followed by money,
 * experience, rating and the incident outcome. Tutorial orders are left out of the counts.
 * StartNextDay asks the world to begin the next day and reports any refusal through Feedback.
 */
using FixOS.Data;
using FixOS.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    // End-of-day screen is an overlay; new work stays paused until the next day starts.
    public class ShiftSummaryView : SessionView
    {
        [SerializeField] private GameObject _summaryPanel;
        [SerializeField] private TMP_Text _summaryText;
        [SerializeField] private GameObject _artistGift;
        [SerializeField] private GameObject _artistGiftButton;
        // Hidden after the final day: there is no "Next day" to start there.
        [SerializeField] private GameObject _nextDayButton;

        protected override void Refresh()
        {
            if (World == null) return;
            bool visible = World.DayFinished && !World.StoryLetterOpen;
            if (_summaryPanel != null) _summaryPanel.SetActive(visible);
            if (!visible) return;
            if (_nextDayButton != null) _nextDayButton.SetActive(!World.ShiftFinished);
            int completed = 0, expired = 0, dayDone = 0, dayExpired = 0;
            foreach (OrderRuntime order in World.Orders)
            {
                if (order.Data.Kind == OrderKind.Tutorial) continue;
                if (order.Status == OrderStatus.Completed) completed++;
                if (order.Status == OrderStatus.Expired) expired++;
                // The day counts use orders assigned to the current day. The all-days counts cover
                // every non-tutorial order.
                if (order.Data.Day == World.CurrentDay && order.Status == OrderStatus.Completed) dayDone++;
                if (order.Data.Day == World.CurrentDay && order.Status == OrderStatus.Expired) dayExpired++;
            }
            // The rating is shown with one decimal and a comma separator, for example 4.5 as
            // "4,5". Any incident outcome other than Prevented gets the access-restored wording.
            if (_summaryText != null) _summaryText.text =
                (World.ShiftFinished ? "CyberFix · Итоги игры" : "День " + World.CurrentDay + " завершён") +
                "\n\nЗа этот день\nВыполнено: " + dayDone + " / Просрочено: " + dayExpired +
                "\n\nЗа все дни\nВыполнено заказов: " + completed + "\nПросрочено: " + expired +
                "\nЗаработано: " + World.TotalEarned + " кр.\nШтрафы: " + World.TotalFines +
                " кр.\nБаланс: " + World.Credits + " кр.\nОпыт: " + World.Experience +
                "\nРейтинг: " + World.Rating.ToString("0.0").Replace('.', ',') +
                "\nЗащита аккаунта: " +
                (World.Incident.Outcome == IncidentOutcome.Prevented ? "перехват предотвращён" : "доступ восстановлен");
            // The gift and its button follow the ownership flag on every refresh.
            if (_artistGift != null) _artistGift.SetActive(World.ArtistGiftOwned);
            if (_artistGiftButton != null) _artistGiftButton.SetActive(World.ArtistGiftOwned);
        }

        public void StartNextDay()
        {
            if (World == null) return;
            // Only a failure is reported; success produces no message here.
            if (!World.TryStartNextDay(out string message)) Feedback(false, message);
        }
    }
}
