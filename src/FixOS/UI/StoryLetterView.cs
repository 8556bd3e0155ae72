/*
 * Shows the story letter panel while the world reports a letter open, picking the opening letter
 * during play and the closing letter once the shift has finished. The sender, title, body and
 * button caption are filled in only when the panel first appears or the letter kind changes, and
 * the scroll view goes back to the top at that moment. Continue marks whichever letter is on
 * screen as read in the world.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    public class StoryLetterView : SessionView
    {
        /// <summary>
        /// Opening letter body; the ending letter below is used instead once World.ShiftFinished is
        /// true.
        /// </summary>
        private const string OpeningText =
            "Раньше мой фриланс состоял из мелких правок: поправить сайт, починить скрипт, найти ошибку. Работа была, но хотелось чувствовать, что от неё кому-то становится легче.\n\n" +
            "Вчера Миша прислал файл для школьного проекта. С виду обычный PDF, а на деле программа, которая пытается украсть пароли. Хорошо, что он спросил до того, как открыл её. Я проверил вложения и сохранил то, что ему было нужно.\n\n" +
            "Тогда и подумал: людям часто не нужен сложный разговор про безопасность. Им нужно понять, можно ли открыть файл, перейти по ссылке и почему от их имени кто-то пишет друзьям. Я умею в этом разбираться. Почему бы не заняться этим всерьёз?\n\n" +
            "Сегодня начинаю. Старый компьютер, моя FixOS и профиль на HelpHub. Миша согласился оформить ту проверку как первый заказ. За три дня попробую наладить свою маленькую цифровую мастерскую — внимательно проверять материалы и помогать людям.";

        private const string EndingText =
            "Спасибо, что прошёл CyberFix!\n\n" +
            "Три рабочих дня позади. Всё начиналось с одного подозрительного файла, а потом появились новые люди, ссылки, чужие входы и решения, за которые приходилось отвечать. У каждого заказа была своя маленькая история.\n\n" +
            "Нам хотелось сделать игру о внимательности: сверить адрес, спросить владельца, сохранить нужное и объяснить, что произошло. Надеемся, тебе было интересно попробовать себя в этой цифровой мастерской.\n\n" +
            "Какими бы ни получились итоги, спасибо за твоё время и за то, что дошёл до конца.\n\n" +
            "Команда «Полярные совы»\nИван Петров и Мария Соколова";

        [SerializeField] private GameObject _letterPanel;
        [SerializeField] private TMP_Text _senderText;
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _bodyText;
        [SerializeField] private TMP_Text _buttonText;
        [SerializeField] private ScrollRect _scroll;

        /// <summary>
        /// Records which letter is currently filled in; Continue uses this rather than the world
        /// state, so the button acts on the letter the player actually read.
        /// </summary>
        private bool _showingEnding;
        /// <summary>
        /// Reset whenever the panel hides, so the next time it shows, the text is filled in again
        /// and scrolled to the top.
        /// </summary>
        private bool _wasVisible;

        protected override void Refresh()
        {
            if (World == null)
            {
                return;
            }
            var visible = World.StoryLetterOpen;
            var ending = World.ShiftFinished;
            if (_letterPanel != null)
            {
                _letterPanel.SetActive(visible);
            }

            if (!visible)
            {
                _wasVisible = false;
                return;
            }
            // Skips the rewrite while the same letter stays open, so later refreshes do not throw
            // the player's scroll position back to the top.
            if (_wasVisible && ending == _showingEnding)
            {
                return;
            }

            _showingEnding = ending;
            _wasVisible = true;
            if (_senderText != null)
            {
                _senderText.text = ending ? "От команды «Полярные совы»" : "Письмо себе · День 1";
            }
            if (_titleText != null)
            {
                _titleText.text = ending ? "Спасибо за эти три дня" : "С чего всё началось";
            }
            if (_bodyText != null)
            {
                _bodyText.text = ending ? EndingText : OpeningText;
            }
            if (_buttonText != null)
            {
                _buttonText.text = ending ? "Посмотреть итоги" : "Начать первый день";
            }
            if (_scroll != null)
            {
                // 1 is the top of a ScrollRect's vertical range, so a newly shown letter starts at
                // its first line.
                _scroll.verticalNormalizedPosition = 1f;
            }
        }

        public void Continue()
        {
            if (World == null)
            {
                return;
            }
            if (_showingEnding)
            {
                World.ReadEndingLetter();
            }
            else
            {
                World.ReadOpeningLetter();
            }
        }
    }
}
