using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FixOS.Host;
using FixOS.Runtime;
using FixOS.Save;
using UnityEngine;
using Xunit;

namespace FixOS.Tests
{
    /// <summary>
    /// The console host driven line by line as a player types, from the menu into the game.
    /// </summary>
    public class HostTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fixos-host-" + Guid.NewGuid().ToString("N"));

        public HostTests()
        {
            EngineHost.Reset();
            Application.persistentDataPath = _folder;
            GameLaunchRequest.ContinueSavedGame = false;
            Program.Start();
        }

        public void Dispose()
        {
            GameSaveStorage.FlushPending();
            EngineHost.Reset();
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Runs the typed lines and returns what the host printed.
        /// </summary>
        private static string Type(params string[] lines)
        {
            var output = new StringWriter();
            foreach (var line in lines)
                Assert.True(Program.Execute(line, output));
            return output.ToString();
        }

        private static void NewGame(bool readLetter = true)
        {
            Type("call MainMenuController StartGame Game", "wait 1");
            if (readLetter) Type("call StoryLetterView Continue");
        }

        [Fact]
        public void Menu_ContinueIsRefusedWithoutSave_NewGameLoadsThroughTheLoadingScene()
        {
            Assert.Contains("[ContinueButton \"Продолжить\"] off", Type("show MainMenuController"));
            Assert.Contains("refused: MainMenuSaveButton._continueButton is off", Type("click MainMenuSaveButton._continueButton"));
            Assert.Contains("panels: _loadPanel off", Type("call MainMenuController ContinueGame Game", "show MainMenuController"));

            var loading = Type("click MainMenuController.NewGameButton", "wait 0.1", "show LoadingManager");
            Assert.Matches(@"_progressText: [1-9]\d%", loading);
            Assert.Contains("_statusText: Подготовка смены...", loading);

            var game = Type("wait 1", "show MainMenuController", "show LoadingManager", "show StoryLetterView");
            Assert.Contains("no view MainMenuController", game);
            Assert.Contains("no view LoadingManager", game);
            Assert.Contains("_titleText: С чего всё началось", game);
            Assert.False(Program.Execute("quit", TextWriter.Null));
        }

        [Fact]
        public void Desktop_OpensMinimizesMaximizesAndCloses_NothingOpensDuringTheLetterOrWhilePaused()
        {
            NewGame(readLetter: false);
            Assert.DoesNotContain("window Files", Type("call DesktopController Open Files", "show DesktopController"));

            var desktop = Type("call StoryLetterView Continue", "call DesktopController Open Files", "call DesktopController Open Notes", "show DesktopController");
            Assert.Contains("window Files: open, at", desktop);
            Assert.Contains("window Notes: open, focused", desktop);

            desktop = Type("click DesktopWindow.Notes._maximizeButton", "click DesktopWindow.Files._minimizeButton", "show DesktopController");
            Assert.Contains("window Files: minimized", desktop);
            Assert.Contains("window Notes: open, focused, maximized, at 16,-128 size 1888x840", desktop);
            Assert.DoesNotContain("window Notes", Type("click DesktopWindow.Notes._closeButton", "show DesktopController"));

            var paused = Type("key escape", "call DesktopController Open Tasks", "show DesktopController", "show PauseController");
            Assert.DoesNotContain("window Tasks", paused);
            Assert.Contains("_pausePanel on", paused);
        }

        [Fact]
        public void StatusBar_ShowsClockBalanceRatingAndLevel()
        {
            NewGame();
            var status = Type("wait 10", "show DesktopStatusView");
            Assert.Matches(@"_clockText: 19:00:1\d", status);
            Assert.Contains("_balanceText: 0 кр.", status);
            Assert.Contains("_ratingText: Рейтинг: 4,0", status);
            Assert.Contains("_experienceText: Опыт: 0 / Уровень 1", status);
            Assert.Contains("_pauseReasonText: Обучение", status);
            Assert.Contains("_inboxCountText: 1", status);
        }

        [Fact]
        public void OpeningLetter_ThenRegistration_RefusesAnEmptyNickname()
        {
            NewGame(readLetter: false);
            var letter = Type("show StoryLetterView");
            Assert.Contains("_senderText: Письмо себе · День 1", letter);
            Assert.Contains("_buttonText: Начать первый день", letter);
            Assert.Contains("_letterPanel off", Type("call StoryLetterView Continue", "show StoryLetterView"));

            Assert.Contains("notice: Действие недоступно | Укажи ник для профиля", Type("click DesktopController.App_Browser", "call HelpHubController Register"));
            Assert.Contains("[_registerButton] off", Type("show HelpHubController"));
            var ready = Type("type HelpHubController._nicknameInput Neo", "call HelpHubController GeneratePassword",
                "toggle HelpHubController.RegistrationProtection on", "show HelpHubController");
            Assert.Contains("[_passwordButton \"Пароль создан\"] off", ready);
            Assert.Contains("[_registerButton] on", ready);

            var inbox = Type("call HelpHubController Register", "show HelpHubController", "show TutorialController");
            Assert.Contains("0. Перед защитой проекта | Миша / 120 кр. / Без срока | Новое", inbox);
            Assert.Contains("3 / 13 · Первый клиент", inbox);
        }

        [Fact]
        public void LeavingForTheMenu_WithSavingOff_AsksFirstAndSavesNothing()
        {
            NewGame(readLetter: false);
            // Saving is an inspector setting of the session.
            var session = UnityEngine.SceneManagement.SceneManager.GetSceneByName("Game").GetRootGameObjects()
                .SelectMany(root => root.GetComponentsInChildren<GameSession>(true)).Single();
            typeof(GameSession).GetField("_savingEnabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(session, false);

            var pause = Type("call StoryLetterView Continue", "call PauseController RequestMainMenu", "show PauseController");
            Assert.Contains("_exitText: Сохранение смены выключено", pause);
            Assert.Contains("[ContinueButton \"Продолжить\"] off", Type("call PauseController ReturnToMainMenu", "wait 0.5", "show MainMenuController"));
            GameSaveStorage.FlushPending();
            Assert.False(GameSaveStorage.HasSave);
        }

        [Fact]
        public void Notifications_OneCardAtATime_DuplicatesMerged()
        {
            NewGame();
            var shown = Type("click DesktopController.App_Browser", "call HelpHubController Register", "call HelpHubController Register",
                "call ShiftSummaryView StartNextDay", "call HelpHubController Register");
            Assert.Single(Regex.Matches(shown, "notice:"));
            Assert.Contains("Укажи ник для профиля", shown);

            var next = Type("wait 8.5");
            Assert.Single(Regex.Matches(next, "notice:"));
            Assert.Contains("День ещё не завершён", next);
            Assert.DoesNotContain("notice:", Type("wait 8.5", "show NotificationView"));
        }

        [Fact]
        public void UiEvents_PlayTheirSounds_ListRowsAreReused()
        {
            NewGame();
            Assert.Contains("last sound WindowOpen x0.8", Type("call DesktopController Open Notes", "show GameAudio"));
            Assert.Contains("_effectsSource: volume 0.45, last sound Click x0.45", Type("click DesktopWindow.Notes._maximizeButton", "show GameAudio"));

            var notes = Type("click NotesApplication._categoriesRoot 2", "show NotesApplication");
            Assert.Contains("2. Аккаунты и сеансы | Открыто", notes);
            Assert.Equal(4, Type("show NotesApplication").Split('\n').Count(line => Regex.IsMatch(line, @"^  \d\. ")));
        }
    }
}
