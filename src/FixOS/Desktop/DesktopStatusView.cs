/*
 * Copies World's status values (unread orders, credits, rating, experience, the status line and
 * the clock) into taskbar text, and skips any field that is not assigned. Refresh writes
 * everything and then calls RefreshTime, which updates only the clock and can also run on its own.
 * Nothing is written while World is null.
 */
using FixOS.UI;
using TMPro;
using UnityEngine;

namespace FixOS.Desktop
{
    public class DesktopStatusView : SessionView
    {
        [SerializeField] private TMP_Text _clockText = default!;
        [SerializeField] private TMP_Text _balanceText = default!;
        [SerializeField] private TMP_Text _ratingText = default!;
        [SerializeField] private TMP_Text _experienceText = default!;
        [SerializeField] private TMP_Text _pauseReasonText = default!;
        [SerializeField] private GameObject _inboxBadge = default!;
        [SerializeField] private TMP_Text _inboxCountText = default!;

        protected override void Refresh()
        {
            if (World == null)
                return;

            // The badge is shown only when the unread count is above zero, but the count text is
            // still written when it is zero.
            if (_inboxBadge != null)
                _inboxBadge.SetActive(World.UnreadOrderCount > 0);

            if (_inboxCountText != null)
                _inboxCountText.text = World.UnreadOrderCount.ToString();

            // A negative balance gets a debt suffix; for example, Credits of -50 gives "-50 кр."
            // followed by " / Долг".
            if (_balanceText != null)
                _balanceText.text = $"{World.Credits} кр." + (World.Credits < 0 ? " / Долг" : string.Empty);

            // The rating is formatted to one decimal and then every period is replaced by a comma,
            // so a 4.5 formatted as "4.5" is shown as "4,5".
            if (_ratingText != null)
                _ratingText.text = $"Рейтинг: {World.Rating:0.0}".Replace('.', ',');

            if (_experienceText != null)
                _experienceText.text = $"Опыт: {World.Experience} / Уровень {World.Level}";

            // The first matching state wins: an active incident, then pause, then an unfinished
            // tutorial. Only when none of these hold does the line show the day counter.
            if (_pauseReasonText != null)
                _pauseReasonText.text = World.Incident.IsActive
                    ? "Сроки на паузе"
                    : (World.IsPaused ? "Пауза" : (!World.TutorialCompleted ? "Обучение" : $"День {World.CurrentDay} / {World.TotalDays}"));

            RefreshTime();
        }

        protected override void RefreshTime()
        {
            // The clock text comes from World.DisplayClockAt, given the elapsed seconds.
            if (World != null && _clockText != null)
                _clockText.text = World.DisplayClockAt(World.ElapsedSeconds);
        }
    }
}
