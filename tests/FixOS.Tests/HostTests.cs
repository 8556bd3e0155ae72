/*
 * Drives the console host through Program.Execute, one typed command per call, and checks the text
 * it prints for each view. The areas covered are the menu and loading, desktop windows, status
 * bar, letter and registration, saving, notifications, sounds, the work apps, the day summary,
 * settings and the tutorial guide. The constructor starts the program, so each test begins at the
 * main menu. NewGame goes through the loading scene into the game, and the Tutorial script plays
 * the tutorial as a player clicks it. Output is matched by fragments and patterns, because clock
 * values drift with the waits a test types.
 */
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
    public class HostTests : EngineTest
    {
        public HostTests()
        {
            // xUnit builds a new instance for each test, so every test starts from a freshly
            // started program.
            Program.Start();
        }

        /// <summary>
        /// Runs the typed lines and returns what the host printed.
        /// </summary>
        private static string Type(params string[] lines)
        {
            // Collects everything printed across all lines, so one call can act and then show.
            var output = new StringWriter();
            foreach (var line in lines)
                Assert.True(Program.Execute(line, output));
            return output.ToString();
        }

        private static void NewGame(bool readLetter = true)
        {
            // The one-second wait lets the loading scene finish before the game is used.
            Type("call MainMenuController StartGame Game", "wait 1");
            // Continue closes the opening letter; tests that check the letter itself skip this.
            if (readLetter) Type("call StoryLetterView Continue");
        }

        /// <summary>
        /// The tutorial as a player plays it after the opening letter, line by line.
        /// </summary>
        private static readonly string[] Tutorial =
        {
            "click DesktopController.App_Browser", "type HelpHubController._nicknameInput Neo", "call HelpHubController GeneratePassword",
            "toggle HelpHubController.RegistrationProtection on", "call HelpHubController Register", "click HelpHubController._ordersRoot 0",
            "call HelpHubController AcceptPreviewOrder", "click DesktopController.App_Tasks", "click DesktopController.App_Files",
            "call FilesApplication ViewProperties", "call TutorialController OpenCurrentTool", "call TutorialController ContinueTutorial",
            "call FilesApplication OpenScanner", "call ScanApplication StartScan", "wait 2", "click EvidencePanel.Scan._rowsRoot 0",
            "click EvidencePanel.Scan._rowsRoot 1", "call ScanApplication Quarantine", "call TasksApplication OpenChat", "call ReportController Open",
            "click ConclusionOptionView.DangerousFile._button", "click EvidencePanel.Report._rowsRoot 0", "click EvidencePanel.Report._rowsRoot 1",
            "call ReportController Submit", "click DesktopController.App_Store", "call StoreItemView.SSD Buy", "call TutorialController ContinueTutorial"
        };

        /// <summary>
        /// A new game past the tutorial with the first day-1 order ("delivery", a link case) accepted.
        /// </summary>
        private static void WithDeliveryAccepted()
        {
            NewGame();
            Type(Tutorial);
            // The order is opened by its id and then accepted from the preview.
            Type("call HelpHubController OpenOrder delivery", "call HelpHubController AcceptPreviewOrder");
        }

        [Fact]
        public void Menu_ContinueIsRefusedWithoutSave_NewGameLoadsThroughTheLoadingScene()
        {
            // With no save, the continue button is shown off, and clicking it is refused.
            Assert.Contains("[ContinueButton \"Продолжить\"] off", Type("show MainMenuController"));
            Assert.Contains("refused: MainMenuSaveButton._continueButton is off", Type("click MainMenuSaveButton._continueButton"));
            // Calling ContinueGame directly still opens no load panel.
            Assert.Contains("panels: _loadPanel off", Type("call MainMenuController ContinueGame Game", "show MainMenuController"));

            var loading = Type("click MainMenuController.NewGameButton", "wait 0.1", "show LoadingManager");
            // After 0.1 seconds the loading progress reads as a two-digit percentage, 10% to 99%.
            Assert.Matches(@"_progressText: [1-9]\d%", loading);
            Assert.Contains("_statusText: Подготовка смены...", loading);

            var game = Type("wait 1", "show MainMenuController", "show LoadingManager", "show StoryLetterView");
            // A second later the menu and loading views are gone and the game shows the opening
            // letter.
            Assert.Contains("no view MainMenuController", game);
            Assert.Contains("no view LoadingManager", game);
            Assert.Contains("_titleText: С чего всё началось", game);
            // "quit" is the command that makes Execute return false.
            Assert.False(Program.Execute("quit", TextWriter.Null));
        }

        [Fact]
        public void Desktop_OpensMinimizesMaximizesAndCloses_NothingOpensDuringTheLetterOrWhilePaused()
        {
            NewGame(readLetter: false);
            // Nothing opens while the opening letter is up.
            Assert.DoesNotContain("window Files", Type("call DesktopController Open Files", "show DesktopController"));

            var desktop = Type("call StoryLetterView Continue", "call DesktopController Open Files", "call DesktopController Open Notes", "show DesktopController");
            Assert.Contains("window Files: open, at", desktop);
            // The window opened last takes the focus.
            Assert.Contains("window Notes: open, focused", desktop);
            // Dragging a window's header, even by zero, focuses it.
            Assert.Contains("window Files: open, focused", Type("drag DesktopWindow.Files._headerImage 0,0", "show DesktopController"));
            desktop = Type("drag DesktopWindow.Notes._headerImage 100,-50", "drag DesktopWindow.Notes._resizeGrip 100,-50", "show DesktopController");
            // Notes moved by its header and resized by its grip with the same offset.
            Assert.Contains("window Notes: open, focused, at 324,-210 size 1572x762", desktop);

            desktop = Type("click DesktopWindow.Notes._headerImage double", "click DesktopWindow.Files._minimizeButton", "show DesktopController");
            Assert.Contains("window Files: minimized", desktop);
            // A double-click on the header maximizes Notes to fill the desktop; a second
            // double-click restores the position it had before.
            Assert.Contains("window Notes: open, focused, maximized, at 16,-128 size 1888x840", desktop);
            Assert.Contains("window Notes: open, focused, at 324,-210", Type("click DesktopWindow.Notes._headerImage double", "show DesktopController"));
            // A closed window drops out of the desktop listing entirely, unlike a minimized one.
            Assert.DoesNotContain("window Notes", Type("click DesktopWindow.Notes._closeButton", "show DesktopController"));

            // Escape pauses the game; apps cannot be opened while the pause panel is up.
            var paused = Type("key escape", "call DesktopController Open Tasks", "show DesktopController", "show PauseController");
            Assert.DoesNotContain("window Tasks", paused);
            Assert.Contains("_pausePanel on", paused);
        }

        [Fact]
        public void StatusBar_ShowsClockBalanceRatingAndLevel()
        {
            NewGame();
            var status = Type("wait 10", "show DesktopStatusView");
            // Ten seconds after the letter, the clock shows 19:00:1x.
            Assert.Matches(@"_clockText: 19:00:1\d", status);
            Assert.Contains("_balanceText: 0 кр.", status);
            // The rating prints with a comma as the decimal separator.
            Assert.Contains("_ratingText: Рейтинг: 4,0", status);
            Assert.Contains("_experienceText: Опыт: 0 / Уровень 1", status);
            // The tutorial pauses the shift and names itself as the pause reason.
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
            // The letter body's layout height must be at least two digits, so its text is laid out
            // and not empty.
            Assert.Matches(@"_bodyText layout height [1-9]\d+", letter);
            Assert.Contains("_letterPanel off", Type("call StoryLetterView Continue", "show StoryLetterView"));

            // Registering with an empty nickname is refused with a notice.
            Assert.Contains("notice: Действие недоступно | Укажи ник для профиля", Type("click DesktopController.App_Browser", "call HelpHubController Register"));
            Assert.Contains("[_registerButton] off", Type("show HelpHubController"));
            var ready = Type("type HelpHubController._nicknameInput Neo", "call HelpHubController GeneratePassword",
                "toggle HelpHubController.RegistrationProtection on", "show HelpHubController");
            Assert.Contains("[_passwordButton \"Пароль создан\"] off", ready);
            // The register button turns on only once nickname, password and protection are all
            // set.
            Assert.Contains("[_registerButton] on", ready);

            var inbox = Type("call HelpHubController Register", "show HelpHubController", "show TutorialController");
            Assert.Contains("0. Перед защитой проекта | Миша / 120 кр. / Без срока | Новое", inbox);
            // After registration the tutorial is at step 3 of 13, accepting the first client's
            // order.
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
            // With saving off, the pause menu warns before leaving.
            Assert.Contains("_exitText: Сохранение смены выключено", pause);
            Assert.Contains("[ContinueButton \"Продолжить\"] off", Type("call PauseController ReturnToMainMenu", "wait 0.5", "show MainMenuController"));
            // Pending writes are flushed first, so HasSave reflects everything the host might have
            // written.
            GameSaveStorage.FlushPending();
            Assert.False(GameSaveStorage.HasSave);
        }

        [Fact]
        public void Notifications_OneCardAtATime_DuplicatesMerged()
        {
            NewGame();
            var shown = Type("click DesktopController.App_Browser", "call HelpHubController Register", "call HelpHubController Register",
                "call ShiftSummaryView StartNextDay", "call HelpHubController Register");
            // Three identical refusals plus a different one show a single card: duplicates merge
            // and the next card waits its turn.
            Assert.Single(Regex.Matches(shown, "notice:"));
            Assert.Contains("Укажи ник для профиля", shown);
            // While hovered, the card stays up even after ten seconds.
            Assert.Contains("Укажи ник для профиля", Type("hover NotificationToast._messageText on", "wait 10", "show NotificationView"));

            var next = Type("hover NotificationToast._messageText off", "wait 8.5");
            Assert.Single(Regex.Matches(next, "notice:"));
            // After the hover ends, the queued "day not yet finished" card replaces it.
            Assert.Contains("День ещё не завершён", next);
            // With nothing queued, no card is left.
            Assert.DoesNotContain("notice:", Type("wait 8.5", "show NotificationView"));

            // A card opens its order even while the browser shows a page.
            Type(Tutorial);
            var opened = Type("call HelpHubController OpenOrder delivery", "call HelpHubController AcceptPreviewOrder", "call HelpHubController OpenPage",
                "wait 90", "click NotificationToast._openButton", "show HelpHubController");
            Assert.Contains("_previewPanel on", opened);
            Assert.Contains("_orderTitle: Дмитрий / Странные сообщения клиентам", opened);
        }

        [Fact]
        public void UiEvents_PlayTheirSounds_ListRowsAreReused()
        {
            NewGame();
            // Opening a window plays WindowOpen at 0.8; UI clicks and hovers play at their own
            // smaller volumes.
            Assert.Contains("last sound WindowOpen x0.8", Type("call DesktopController Open Notes", "show GameAudio"));
            Assert.Contains("_effectsSource: volume 0.45, last sound Click x0.45", Type("click DesktopWindow.Notes._maximizeButton", "show GameAudio"));
            var hovered = Type("hover DesktopController.App_Store on", "show GameAudio");
            Assert.Contains("tooltip shown: Store", hovered);
            Assert.Contains("last sound Hover x0.16", hovered);
            Assert.Contains("tooltip hidden", Type("hover DesktopController.App_Store off"));

            var notes = Type("click NotesApplication._categoriesRoot 2", "show NotesApplication");
            Assert.Contains("2. Аккаунты и сеансы | Открыто", notes);
            // Showing the notes again still lists exactly four rows, so switching categories
            // reuses rows rather than adding more.
            Assert.Equal(4, Type("show NotesApplication").Split('\n').Count(line => Regex.IsMatch(line, @"^  \d\. ")));
        }

        [Fact]
        public void Tasks_ShowTheCountdownAndGoalProgress_AGoalOpensItsTool()
        {
            WithDeliveryAccepted();
            var tasks = Type("wait 10", "click DesktopController.App_Tasks", "show TasksApplication");
            // Delivery shows 05:4x–05:5x left of its six minutes after the tutorial's time and ten
            // seconds of waiting.
            Assert.Matches(@"0\. Подарок оказался платным \| Алексей / 180 кр\. \| 05:[45]\d \(selected\)", tasks);
            // The deadline shows as a clock time about six minutes after acceptance, with the
            // 45-credit fine for missing it.
            Assert.Matches(@"_deadlineText: До 19:06:\d\d / 05:[45]\d / штраф 45 кр\.", tasks);
            Assert.Contains("0. Проверить адрес и перенаправление | Открыть", tasks);
            Assert.Contains("_progressBar: 0\n", tasks);
            // A minute later the countdown reads 04:4x–04:5x.
            Assert.Matches(@"\| 04:[45]\d \(selected\)", Type("wait 60", "show TasksApplication"));

            // Clicking a goal opens and focuses the tool that goal needs.
            Assert.Contains("window Link: open, focused", Type("click TasksApplication._goalsRoot 0", "show DesktopController"));
            tasks = Type("call LinkApplication Analyze", "show TasksApplication");
            Assert.Contains("0. Проверить адрес и перенаправление | Выполнено", tasks);
            // One goal done moves the progress bar from 0 to 0.17.
            Assert.Contains("_progressBar: 0.17", tasks);
        }

        [Fact]
        public void Files_ShowPropertiesAndPreview_DeleteRestoreAndQuarantine()
        {
            NewGame();
            // The first nine lines stop after opening Files, before the properties step.
            Type(Tutorial[..9]);
            Assert.Contains("0. проект.pdf.exe | Документ | Папка клиента (selected)", Type("show FilesApplication"));
            var files = Type("call FilesApplication ViewProperties", "show FilesApplication");
            // Properties reveal the file's real type, an application with a PDF-like icon.
            Assert.Contains("_propertiesText: Настоящий тип: Приложение\n    Значок похож на PDF", files);
            Assert.Contains("[_quarantineButton] on", files);

            var text = Type("click FilesApplication._filesRoot 1", "show FilesApplication");
            Assert.Contains("_previewImage: school_document", text);
            // The plain document gets a preview and no quarantine button.
            Assert.DoesNotContain("_quarantineButton", text);
            var trash = Type("call FilesApplication DeleteFile", "show FilesApplication");
            Assert.Contains("1. текст.pdf | Документ | Корзина (selected)", trash);
            Assert.Contains("[_restoreButton] on", trash);
            // A file in the trash shows no preview until restored.
            Assert.DoesNotContain("_previewImage", trash);
            Assert.Contains("_previewImage: school_document", Type("call FilesApplication RestoreFile", "show FilesApplication"));

            var quarantined = Type("click FilesApplication._filesRoot 0", "call FilesApplication QuarantineFile", "show FilesApplication");
            // After quarantine the listing shows the file's real type, not the document type it
            // posed as.
            Assert.Contains("0. проект.pdf.exe | Приложение | Карантин (selected)", quarantined);
            Assert.Contains("Расположение: Карантин", quarantined);
        }

        [Fact]
        public void LinkCheck_RefusesAnotherAddress_ThenShowsThePageAndTheTrustedPage()
        {
            WithDeliveryAccepted();
            var refused = Type("call HelpHubController OpenLinkCheck", "type LinkApplication._addressInput https://parcel.test",
                "call LinkApplication Analyze", "wait 20", "show LinkApplication");
            // An address with no case data is refused with a notice, and the results stay empty.
            Assert.Contains("notice: Действие недоступно | Для этого адреса нет сценарных сведений", refused);
            Assert.Contains("_resultsText: Нажмите «Проверить»", refused);

            // Uppercase scheme, mixed-case host and a trailing slash are accepted for the case
            // link.
            var analysed = Type("type LinkApplication._addressInput HTTPS://Parcel-help.test/delivery/", "call LinkApplication Analyze", "show LinkApplication");
            Assert.Contains("_resultsText: Домен: parcel-help.test\n    Перенаправление: pay.parcel-help.test", analysed);
            // After analysis the analyze button is no longer shown.
            Assert.DoesNotContain("_analyzeButton", analysed);

            var page = Type("call LinkApplication OpenPage", "show BrowserApplication");
            // The page opens at the address without its trailing slash.
            Assert.Contains("_addressText: https://parcel-help.test/delivery", page);
            Assert.Contains("_pageText: Доставка приостановлена.", page);
            Assert.Contains("[_trustedButton] on", page);
            var trusted = Type("call LinkApplication OpenTrustedBookmark", "show BrowserApplication");
            Assert.Contains("_addressText: https://parcel.test\n", trusted);
            Assert.Contains("_pageText: Отправление находится в пути. Доплата не требуется.", trusted);
        }

        [Fact]
        public void DaySummary_ShowsTheDayOnceItsOrdersExpiredAndTheIncidentEnded_ThenTheNextDayStarts()
        {
            WithDeliveryAccepted();
            // Three orders are accepted and left unsolved, while the incident is ended by the
            // prevented path.
            Type("wait 90", "call HelpHubController OpenOrder workshop", "call HelpHubController AcceptPreviewOrder", "wait 30",
                "call SecurityIncidentController CheckOfficialHelp", "call SecurityIncidentController ReportSupport",
                "call SecurityIncidentController OpenOwnAccount", "call SecurityIncidentController FinishIncident", "wait 60",
                "call BrowserApplication OpenHelpHub", "call HelpHubController OpenOrder portfolio", "call HelpHubController AcceptPreviewOrder");
            Assert.Contains("_summaryPanel off", Type("show ShiftSummaryView"));

            // Seven hundred more seconds let all three deadlines expire, and the day is then
            // summarized.
            var summary = Type("wait 700", "show ShiftSummaryView");
            Assert.Contains("_summaryText: День 1 завершён\n    \n    За этот день\n    Выполнено: 0 / Просрочено: 3", summary);
            // The 120 earned is the tutorial's reward; the balance -155 = the 20 left after the
            // tutorial - 175 in fines.
            Assert.Contains("Заработано: 120 кр.\n    Штрафы: 175 кр.\n    Баланс: -155 кр.", summary);
            Assert.Contains("Защита аккаунта: перехват предотвращён", summary);
            Assert.Contains("[_nextDayButton] on", summary);

            var next = Type("call ShiftSummaryView StartNextDay", "show ShiftSummaryView", "show DesktopStatusView");
            Assert.Contains("_summaryPanel off", next);
            // The next day restarts the clock at 19:00:00 and names the day in the pause reason.
            Assert.Contains("_clockText: 19:00:00", next);
            Assert.Contains("_pauseReasonText: День 2 / 3", next);
        }

        [Fact]
        public void Settings_VolumeSliderSetsTheSource_AndANewStartReadsItBack()
        {
            NewGame();
            var settings = Type("click DesktopController.App_Settings", "slide SettingsApplication._musicSlider 0.8", "show SettingsApplication", "show GameAudio");
            Assert.Contains("_musicValueText: 80%", settings);
            Assert.Contains("_musicSource: volume 0.8,", settings);

            Type("call PauseController ReturnToMainMenu", "wait 1");
            // Resetting the engine and starting again shows that the chosen volume is read back on
            // a new start.
            EngineHost.Reset();
            Program.Start();
            NewGame();
            Assert.Contains("_musicSource: volume 0.8,", Type("show GameAudio"));
            // The pause menu's settings show the same stored value on the slider.
            Assert.Contains("_musicSlider: 0.8", Type("key escape", "call PauseController OpenSettings", "show SettingsApplication.Pause"));
        }

        [Fact]
        public void TutorialGuide_OpensTheNeededTool_ReadAndStartShiftButtons()
        {
            NewGame();
            // The first ten lines end after viewing properties, leaving the read-notes step.
            Type(Tutorial[..10]);
            var notes = Type("call TutorialController OpenCurrentTool", "show DesktopController", "show NotesApplication", "show TutorialController");
            Assert.Contains("window Notes: open, focused", notes);
            // At the read-notes step the guide opens Notes at the files article, and its button
            // marks it as read.
            Assert.Contains("_titleText: Файлы и вложения", notes);
            Assert.Contains("[_continueButton \"Прочитал\"] on", notes);

            var scan = Type("call TutorialController ContinueTutorial", "show TutorialController");
            // Reading moves the guide to step 8, analysis without running, whose tool button
            // replaces the continue button.
            Assert.Contains("8 / 13 · Анализ без запуска", scan);
            Assert.Contains("[_openButton] on", scan);
            Assert.DoesNotContain("_continueButton", scan);
            Assert.Contains("window Scan: open, focused", Type("call TutorialController OpenCurrentTool", "show DesktopController"));

            // Plays from opening the scanner through buying the SSD, leaving out only the final
            // continue.
            Type(Tutorial[12..^1]);
            Assert.Contains("[_continueButton \"Начать смену\"] on", Type("show TutorialController"));
            // The last continue, labelled as starting the shift, closes the hint panel.
            Assert.Contains("_hintPanel off", Type("call TutorialController ContinueTutorial", "show TutorialController"));
        }
    }
}
