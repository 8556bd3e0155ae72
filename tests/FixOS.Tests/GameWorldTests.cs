/*
 * Drives GameWorld directly, without the console host, on the orders from DefaultOrders.Create().
 * It checks the world's rules by their outcomes: credits, rating, statuses, notices and the
 * refusal messages. Most tests stack on shared helpers. PlayTutorial walks the tutorial steps in
 * their required order, and AfterTutorial and AtDayTwo build on it. PlayDay accepts and solves
 * each order as it is revealed and ends the incident. Solve meets the goals through DoGoals, then
 * reports the order's own correct conclusion. Time moves only through Tick, called directly or
 * through Advance and WaitFor, so deadlines, scans and arrivals depend on how many seconds a test
 * ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixOS.Data;
using FixOS.Runtime;
using FixOS.Save;
using UnityEngine;
using Xunit;

namespace FixOS.Tests
{
    /// <summary>
    /// The rules of GameWorld, played through the world built from DefaultOrders.Create() as the
    /// session builds it.
    /// </summary>
    public class GameWorldTests
    {
        [Fact]
        public void Tutorial_PlaysThroughToItsLastStep()
        {
            // A fresh world starts with the tutorial order already revealed and unread, holding
            // only its initial message.
            var world = new GameWorld(DefaultOrders.Create());
            var notices = Notices(world);
            var tutorial = world.GetOrder(DefaultOrders.TutorialId);
            Assert.True(tutorial.IsRevealed && tutorial.IsUnread);
            Assert.Equal(tutorial.Data.InitialMessage, tutorial.Messages.Single().Text);

            // Runs all thirteen steps, including buying the SSD, so the credits below are net of
            // that purchase.
            PlayTutorial(world);

            // 120 is the tutorial's reward; 20 left means the SSD cost 100 (120 - 100), which
            // matches the "- 100" in the three-day test.
            Assert.Equal(120, world.TotalEarned);
            Assert.Equal(20, world.Credits);
            // The project file's analysis time is 1.5 seconds at this point, which is why the
            // helpers advance 1.5 seconds after every scan.
            Assert.Equal(1.5, tutorial.Files["project"].AnalysisDuration);
            // The tutorial order has no deadline, so its remaining time is positive infinity
            // rather than a count down.
            Assert.True(double.IsPositiveInfinity(world.RemainingSeconds(tutorial)));
            Assert.Equal(TutorialStep.Completed, world.CurrentTutorialStep);
            // The half-second tick lets the world reveal the delivery order, and the notice list
            // records its arrival notice with the order id attached.
            world.Tick(0.5);
            Assert.Contains(notices, n => n.Title == "Новый заказ" && n.OrderId == DefaultOrders.DeliveryId);
        }

        [Fact]
        public void LinkCase_IsReportedCorrectly()
        {
            var world = AfterTutorial();
            const string id = DefaultOrders.DeliveryId;
            WaitFor(world, id);
            // Once delivery is revealed it is the only unread order.
            Assert.Equal(1, world.UnreadOrderCount);
            Ok(world.TryAcceptOrder(id, out var m), m);
            Assert.Equal(id, world.SelectedOrderId);
            // Accepting selects the order and starts its 360-second deadline, compared to three
            // decimals because RemainingSeconds is a double.
            Assert.Equal(360, world.RemainingSeconds(world.SelectedOrder), 3);

            Ok(world.TryAnalyzeLink(id, "delivery_link", out m), m);
            // The "secret" evidence stays refused after analysis alone; it becomes collectable
            // only after the page has been viewed.
            No(world.TryCollectEvidence(id, "secret", out m), m, "не подтверждён");
            Ok(world.TryViewPage(id, "delivery_link", false, out m), m);
            Ok(world.TryViewPage(id, "delivery_link", true, out m), m);
            // Each piece is both collected and selected: collected evidence that is not selected
            // does not count in the report.
            foreach (var evidence in new[] { "domain", "secret", "official" })
            {
                Ok(world.TryCollectEvidence(id, evidence, out m), m);
                Ok(world.TrySelectEvidence(id, evidence, true, out m), m);
            }
            // With all goals met and the evidence selected, the order moves to ReadyToReport on
            // its own.
            Assert.Equal(OrderStatus.ReadyToReport, world.GetOrder(id).Status);
            Ok(world.TrySelectConclusion(id, ReportConclusion.FraudulentLink, out m), m);
            Ok(world.TrySubmitReport(id, out m), m);

            var order = world.GetOrder(id);
            Assert.Equal(OrderStatus.Completed, order.Status);
            // 200 = the 20 left after the tutorial + this order's 180 reward.
            Assert.Equal(200, world.Credits);
            Assert.Equal(order.Data.SuccessMessage, order.Messages.Last().Text);
            // CompareLinkDomains reports that the link's domain and the trusted one do not match.
            Assert.Contains("не совпадают", world.CompareLinkDomains(order.Links["delivery_link"].Data));
        }

        [Fact]
        public void AccountCase_IsReportedCorrectly()
        {
            var world = AfterTutorial();
            const string id = DefaultOrders.WorkshopId;
            WaitFor(world, id);
            Ok(world.TryAcceptOrder(id, out var m), m);

            Ok(world.TryReviewSessions(id, out m), m);
            // A second review is refused with an empty message, unlike the other refusals, which
            // always explain themselves.
            Assert.False(world.TryReviewSessions(id, out m));
            Assert.Equal("", m);
            // Revoking is refused until the owner has been asked about the session.
            No(world.TryRevokeSession(id, "foreign", out m), m, "уточни");
            Ok(world.TryAskAboutSession(id, "foreign", out m), m);
            var order = world.GetOrder(id);
            // Asking appends the session's OwnerReply to the order's chat.
            Assert.Equal(order.Sessions["foreign"].Data.OwnerReply, order.Messages.Last().Text);
            Ok(world.TryAskAboutSession(id, "computer", out m), m);
            // The owner confirmed the "computer" session as theirs, so it cannot be revoked.
            No(world.TryRevokeSession(id, "computer", out m), m, "подтвердил");
            Ok(world.TryRevokeSession(id, "foreign", out m), m);
            Ok(world.TryChangePassword(id, out m), m);
            Ok(world.TrySetSecondFactor(id, true, out m), m);
            Ok(world.TryCollectEvidence(id, "owner_reply", out m), m);
            Ok(world.TrySelectEvidence(id, "owner_reply", true, out m), m);
            Ok(world.TrySelectConclusion(id, ReportConclusion.UnauthorizedAccess, out m), m);
            Ok(world.TrySubmitReport(id, out m), m);

            Assert.Equal(OrderStatus.Completed, order.Status);
            // 240 = 20 + this order's 220 reward.
            Assert.Equal(240, world.Credits);
        }

        [Fact]
        public void Deadline_WarnsThenExpiresWithFineAndRatingLoss()
        {
            // AtDayTwo leaves 720 credits, enough for the Planner.
            var world = AtDayTwo();
            var notices = Notices(world);
            var settled = new List<OrderRuntime>();
            world.OrderSettled += settled.Add;
            Ok(world.TryBuyUpgrade(UpgradeType.Planner, out var m), m);
            // One second reveals "resume", the first order of day two, so it can be accepted.
            world.Tick(1);
            Accept(world, "resume");

            // 421 seconds runs past the deadline. Along the way the world raises the three
            // warnings and then settles the order as expired.
            Advance(world, 421);

            var order = world.GetOrder("resume");
            var mine = notices.Where(n => n.OrderId == order.Id).ToList();
            // Only this order's notices are kept, so notices about other day-two orders do not
            // disturb the sequence.
            Assert.Equal(new[] { "Новый заказ", "Скоро срок", "Скоро срок", "Скоро срок", "Заказ просрочен" }, mine.Select(n => n.Title));
            Assert.EndsWith("2 минуты", mine[1].Text);
            Assert.EndsWith("1 минута", mine[2].Text);
            Assert.EndsWith("20 секунд", mine[3].Text);
            Assert.Equal(OrderStatus.Expired, order.Status);
            // Expiry fires OrderSettled with the expired order.
            Assert.Same(order, settled.Last());
            // 720 - 180 spent on the Planner - 53 fine = 487.
            Assert.Equal(720 - 180 - 53, world.Credits);
            Assert.Equal(53, world.TotalFines);
            // Expiry also lowers the rating, here to 3.9 compared to three decimals.
            Assert.Equal(3.9, world.Rating, 3);
        }

        [Fact]
        public void Incident_IsPreventedOrRecovered()
        {
            // Run twice: false resists the fake support by questioning it, true gives it the code
            // and then recovers the account.
            foreach (bool share in new[] { false, true })
            {
                var world = AfterTutorial();
                var notices = Notices(world);
                world.Tick(1);
                Accept(world, DefaultOrders.DeliveryId);
                while (!world.Incident.IsActive) world.Tick(1);
                Assert.Contains(notices, n => n.Title == "Обращение о выплатах" && n.Type == NoticeType.Error);
                var delivery = world.GetOrder(DefaultOrders.DeliveryId);
                double remaining = world.RemainingSeconds(delivery);
                Advance(world, 30);
                // Thirty seconds pass but delivery's remaining time is unchanged: order deadlines
                // are frozen while the incident is active.
                Assert.Equal(remaining, world.RemainingSeconds(delivery), 3);
                // Finishing is refused until the official help centre has been checked.
                No(world.TryFinishIncident(out var m), m, "центр помощи");

                if (share)
                {
                    Ok(world.TryShareIncidentCode(out m), m);
                    Assert.Equal(IncidentStage.Compromised, world.Incident.Stage);
                    Assert.True(world.Incident.ForeignSessionActive);
                    // Sharing the code leaves the account compromised: a foreign session is active
                    // and the second factor is off.
                    Assert.False(world.Incident.SecondFactorEnabled);
                }
                else
                {
                    Ok(world.TryQuestionSupport(out m), m);
                    // Questioning support leaves the incident chat at three messages.
                    Assert.Equal(3, world.Incident.Messages.Count);
                }
                Ok(world.TryCheckOfficialHelp(out m), m);
                Ok(world.TryReportSupport(out m), m);
                Ok(world.TryBlockSupport(out m), m);
                Ok(world.TryReviewOwnSessions(out m), m);
                if (share)
                {
                    // A compromised account cannot be closed while the foreign session remains, so
                    // three recovery steps follow.
                    No(world.TryFinishIncident(out m), m, "чужой сеанс");
                    Ok(world.TryRevokeOwnForeignSession(out m), m);
                    Ok(world.TryChangeOwnPassword(out m), m);
                    Ok(world.TryReviewOwnProtection(out m), m);
                }
                Ok(world.TryFinishIncident(out m), m);

                // The outcome records which path was taken; both paths end the incident with the
                // second factor on.
                Assert.Equal(share ? IncidentOutcome.Recovered : IncidentOutcome.Prevented, world.Incident.Outcome);
                Assert.False(world.Incident.IsActive);
                Assert.True(world.Incident.SecondFactorEnabled);
            }
        }

        [Fact]
        public void ThreeDays_RunToTheEndOfTheShiftWithTheLetters()
        {
            var world = new GameWorld(DefaultOrders.Create());
            // A new world opens with the story letter showing.
            Assert.True(world.StoryLetterOpen);
            world.Tick(5);
            // Ticks do nothing while the opening letter is open: the clock stays at zero.
            Assert.Equal(0, world.ElapsedSeconds);
            PlayTutorial(world);
            PlayDay(world);
            Assert.True(world.DayFinished);
            Assert.False(world.ShiftFinished);
            double finishedAt = world.ElapsedSeconds;
            world.Tick(5);
            // After the day is finished, further ticks do not move the clock until the next day
            // starts.
            Assert.Equal(finishedAt, world.ElapsedSeconds);
            for (int day = 2; day <= 3; day++)
            {
                Ok(world.TryStartNextDay(out var started), started);
                Assert.Equal(day, world.CurrentDay);
                // Each new day restarts the display clock at 19:00:00.
                Assert.Equal("19:00:00", world.DisplayClockAt(world.ElapsedSeconds));
                PlayDay(world);
            }

            Assert.True(world.ShiftFinished);
            Assert.True(world.StoryLetterOpen);
            // After day three the shift is over and a further day is refused; the ending letter is
            // open until read.
            No(world.TryStartNextDay(out var m), m, "последний день");
            world.ReadEndingLetter();
            Assert.False(world.StoryLetterOpen);
            var orders = DefaultOrders.Create();
            Assert.All(world.Orders, o => Assert.Equal(OrderStatus.Completed, o.Status));
            // With every order solved, the earnings equal the sum of all rewards, and credits are
            // that sum less the 100 paid for the SSD.
            Assert.Equal(orders.Sum(o => o.Reward), world.TotalEarned);
            Assert.Equal(orders.Sum(o => o.Reward) - 100, world.Credits);
            Assert.Equal(5.0, world.Rating, 3);
            // The level starts at 1 and rises by one for every 100 experience gained.
            Assert.Equal(1 + orders.Sum(o => o.Experience) / 100, world.Level);
            Assert.Equal(IncidentOutcome.Prevented, world.Incident.Outcome);
        }

        [Fact]
        public void Save_TakenMidOrder_RestoresTheSameState()
        {
            var world = AfterTutorial();
            const string id = DefaultOrders.DeliveryId;
            WaitFor(world, id);
            Accept(world, id);
            Ok(world.TryAnalyzeLink(id, "delivery_link", out var m), m);
            Ok(world.TryViewPage(id, "delivery_link", false, out m), m);
            Ok(world.TryCollectEvidence(id, "secret", out m), m);
            Ok(world.TrySelectEvidence(id, "secret", true, out m), m);
            Ok(world.TrySelectConclusion(id, ReportConclusion.FraudulentLink, out m), m);
            // Thirty seconds let the deadline run partly, so the save must carry a part-spent
            // timer.
            Advance(world, 30);

            string json = JsonUtility.ToJson(world.CreateSaveData());
            var restored = new GameWorld(DefaultOrders.Create(), JsonUtility.FromJson<GameSaveData>(json));

            // Saving the restored world yields the same JSON, so the round trip keeps everything
            // the save data holds.
            Assert.Equal(json, JsonUtility.ToJson(restored.CreateSaveData()));
            Assert.Equal(TutorialStep.Completed, restored.CurrentTutorialStep);
            Assert.Equal(id, restored.SelectedOrder.Id);
            // The remaining time survives the save to six decimals.
            Assert.Equal(world.RemainingSeconds(world.SelectedOrder), restored.RemainingSeconds(restored.SelectedOrder), 6);
            Assert.Equal(world.SelectedOrder.Messages.Select(x => x.Text), restored.SelectedOrder.Messages.Select(x => x.Text));
            // The restored order can still be finished and pays its 180 reward: 20 + 180 = 200.
            Solve(restored, id);
            Assert.Equal(200, restored.Credits);
        }

        [Fact]
        public void Store_UpgradesTakeEffect()
        {
            var world = AtDayTwo();
            var scanned = new List<string>();
            world.ScanCompleted += (order, file) => scanned.Add(file);
            Assert.Equal(720, world.Credits);
            Ok(world.TryBuyUpgrade(UpgradeType.RAM, out var m), m);
            Ok(world.TryBuyUpgrade(UpgradeType.LinkPro, out m), m);
            // RAM and LinkPro together cost 570 (720 - 150).
            Assert.Equal(150, world.Credits);
            Assert.True(world.RAMOwned && world.LinkProOwned);
            No(world.TryBuyUpgrade(UpgradeType.RAM, out m), m, "Уже установлено");
            // The artist gift is owned by day two without being bought, which unlocks the
            // wallpaper.
            Assert.True(world.ArtistGiftOwned);
            Ok(world.TrySelectArtistWallpaper(out m), m);
            Assert.True(world.ArtistWallpaperSelected);

            world.Tick(1);
            Accept(world, "resume");
            Ok(world.TryStartBatchScan("resume", out m), m);
            // The batch scan gives every file of the order a 0.5-second analysis time.
            Assert.All(world.GetOrder("resume").Files.Values, f => Assert.Equal(0.5, f.AnalysisDuration));
            Advance(world, 0.5);
            // 0.5 seconds is two quarter-second ticks. ScanCompleted fired for both files in this
            // order within them.
            Assert.Equal(new[] { "resume_pdf", "samples" }, scanned);
        }

        [Fact]
        public void DefaultOrders_AreTwelveValidCases()
        {
            var orders = DefaultOrders.Create();
            Assert.Equal(12, orders.Count());
            // Validate explains its failure through message, which becomes the assertion text.
            Assert.All(orders, o => Assert.True(o.Validate(out var message), message));
        }

        [Fact]
        public void Refusals_ReportNeedsGoalsSelectedEvidenceAndTheRightConclusion()
        {
            var world = AfterTutorial();
            const string id = DefaultOrders.DeliveryId;
            WaitFor(world, id);
            Accept(world, id);
            // Evidence must be collected before it can be selected.
            No(world.TrySelectEvidence(id, "secret", true, out var m), m, "Сначала добавь");
            No(world.TrySubmitReport(id, out m), m, "Выбери заключение");
            Ok(world.TrySelectConclusion(id, ReportConclusion.DangerousFile, out m), m);
            // With a conclusion chosen, unmet goals are checked next.
            No(world.TrySubmitReport(id, out m), m, "Не выполнена проверка");
            DoGoals(world, id);
            Ok(world.TrySelectEvidence(id, "official", false, out m), m);
            // Collected evidence left unselected blocks the report.
            No(world.TrySubmitReport(id, out m), m, "Отметь в отчёте");
            Ok(world.TrySelectEvidence(id, "official", true, out m), m);
            // Only after goals and evidence pass is the conclusion itself judged, and
            // DangerousFile is wrong for this link case.
            No(world.TrySubmitReport(id, out m), m, "не подтверждается");

            Assert.Equal(OrderStatus.ReadyToReport, world.GetOrder(id).Status);
            // No refusal changes the order or pays anything: credits stay at the tutorial's 20.
            Assert.Equal(20, world.Credits);
        }

        [Fact]
        public void Refusals_UpgradesBeforeTheTutorialEndsOrWithoutCredits()
        {
            var world = new GameWorld(DefaultOrders.Create());
            // RAM is refused before the tutorial ends. The SSD is allowed then but refused for
            // want of credits, since a new world has none.
            No(world.TryBuyUpgrade(UpgradeType.RAM, out var m), m, "после обучения");
            No(world.TryBuyUpgrade(UpgradeType.SSD, out m), m, "Недостаточно кредитов");
            // The wallpaper needs the artist's gift first.
            No(world.TrySelectArtistWallpaper(out m), m, "Открытку");
            PlayTutorial(world);
            // The 20 credits left after the tutorial do not cover the Planner.
            No(world.TryBuyUpgrade(UpgradeType.Planner, out m), m, "Недостаточно кредитов");
            Assert.Equal(20, world.Credits);
        }

        [Fact]
        public void Refusals_FourthOrderAndWorkWhilePausedOrDuringTheIncident()
        {
            const string id = DefaultOrders.DeliveryId;
            var world = AfterTutorial();
            world.Tick(1);
            Accept(world, id);
            world.SetPaused(true);
            double pausedAt = world.ElapsedSeconds;
            world.Tick(5);
            // While paused, ticks leave the clock where it was.
            Assert.Equal(pausedAt, world.ElapsedSeconds);
            No(world.TryAnalyzeLink(id, "delivery_link", out var m), m, "паузе");
            world.SetPaused(false);

            while (!world.Incident.IsActive) world.Tick(1);
            No(world.TryAnalyzeLink(id, "delivery_link", out m), m, "обращением");
            // During the incident both work on an accepted order and accepting new ones are
            // refused.
            No(world.TryAcceptOrder(DefaultOrders.WorkshopId, out m), m, "обращением");

            world = AtDayTwo();
            WaitFor(world, "cloud_notice");
            Accept(world, "resume");
            Accept(world, "invoice");
            Accept(world, "shop_account");
            // Three orders can be active at once; a fourth is refused.
            No(world.TryAcceptOrder("cloud_notice", out m), m, "до трёх");
            Assert.Equal(3, world.ActiveOrderCount);
        }

        private static void Ok(bool result, string message) => Assert.True(result, message);

        /// <summary>
        /// A refusal must return false and name its reason; the message is matched by fragment
        /// only.
        /// </summary>
        private static void No(bool result, string message, string reason)
        {
            Assert.False(result);
            Assert.Contains(reason, message);
        }

        /// <summary>
        /// Subscribes before the caller ticks, so the returned list fills live with every later
        /// notice.
        /// </summary>
        private static List<GameNotice> Notices(GameWorld world)
        {
            var notices = new List<GameNotice>();
            world.NoticeRaised += notices.Add;
            return notices;
        }

        private static void Advance(GameWorld world, double seconds)
        {
            // Quarter-second steps, exact in binary, so whole seconds divide evenly: 421 gives
            // 1684 ticks and 1.5 gives 6. A time that is not a multiple of 0.25 rounds up to the
            // next quarter.
            for (double done = 0; done < seconds; done += 0.25) world.Tick(0.25);
        }

        private static void WaitFor(GameWorld world, string id)
        {
            // Ticks one second at a time for at most 600 seconds, then fails naming the order if
            // it never appeared.
            for (int second = 0; second < 600 && !world.GetOrder(id).IsRevealed; second++) world.Tick(1);
            Assert.True(world.GetOrder(id).IsRevealed, id);
        }

        private static void Accept(GameWorld world, string id) => Ok(world.TryAcceptOrder(id, out var m), m);

        /// <summary>
        /// Plays the tutorial as its hints ask, checking that each step is the current one first.
        /// </summary>
        private static void PlayTutorial(GameWorld world)
        {
            const string id = DefaultOrders.TutorialId;
            // The opening letter must be closed first; while it is open the clock and the tutorial
            // do not move.
            world.ReadOpeningLetter();
            // Listed in the order CurrentTutorialStep must follow. Each action has to advance the
            // step, or the next check fails.
            var steps = new (TutorialStep Step, Action Act)[]
            {
                (TutorialStep.OpenBrowser, () => world.MarkApplicationOpened(ApplicationType.Browser)),
                (TutorialStep.Register, () => Ok(world.TryRegister("Тестер", true, true, out var m), m)),
                (TutorialStep.AcceptOrder, () => Accept(world, id)),
                (TutorialStep.OpenTasks, () => world.MarkApplicationOpened(ApplicationType.Tasks)),
                (TutorialStep.OpenFiles, () => world.MarkApplicationOpened(ApplicationType.Files)),
                (TutorialStep.InspectFile, () => Ok(world.TryViewProperties(id, "project", out var m), m)),
                (TutorialStep.ReadNotes, () => world.ReadArticle("files")),
                (TutorialStep.AnalyzeFile, () => { Ok(world.TryStartScan(id, "project", out var m), m); Advance(world, 1.5); }),
                (TutorialStep.CollectEvidence, () => { Collect(world, id, "disguise"); Collect(world, id, "credentials"); }),
                (TutorialStep.QuarantineFile, () => Ok(world.TryMoveFile(id, "project", FileLocation.Quarantine, out var m), m)),
                (TutorialStep.SendReport, () => Solve(world, id)),
                (TutorialStep.BuySSD, () => Ok(world.TryBuyUpgrade(UpgradeType.SSD, out var m), m)),
                (TutorialStep.ExplainDeadlines, () => Ok(world.TryFinishTutorial(out var m), m))
            };
            foreach (var (step, act) in steps)
            {
                Assert.Equal(step, world.CurrentTutorialStep);
                act();
            }
        }

        private static GameWorld AfterTutorial()
        {
            var world = new GameWorld(DefaultOrders.Create());
            PlayTutorial(world);
            return world;
        }

        private static GameWorld AtDayTwo()
        {
            var world = AfterTutorial();
            PlayDay(world);
            // Starting day two requires the first day to be fully played.
            Ok(world.TryStartNextDay(out var m), m);
            return world;
        }

        /// <summary>
        /// Takes and solves every order of the day as it arrives, and prevents the incident.
        /// </summary>
        private static void PlayDay(GameWorld world)
        {
            // At most 1000 one-second ticks. The assert after the loop fails if the day has not
            // finished by then.
            for (int second = 0; second < 1000 && !world.DayFinished; second++)
            {
                // The incident is handled first because work and accepting are refused while it is
                // active.
                if (world.Incident.IsActive) PreventIncident(world);
                // ToList takes a snapshot, since accepting changes the status that the filter
                // reads.
                foreach (var order in world.Orders.Where(o => o.IsRevealed && o.Status == OrderStatus.Available).ToList())
                {
                    Accept(world, order.Id);
                    Solve(world, order.Id);
                }
                world.Tick(1);
            }
            Assert.True(world.DayFinished);
        }

        private static void PreventIncident(GameWorld world)
        {
            // The five steps in the order the prevented path needs; the official help check must
            // come before finishing.
            Ok(world.TryCheckOfficialHelp(out var m), m);
            Ok(world.TryReportSupport(out m), m);
            Ok(world.TryBlockSupport(out m), m);
            Ok(world.TryReviewOwnSessions(out m), m);
            Ok(world.TryFinishIncident(out m), m);
        }

        private static void Collect(GameWorld world, string id, string evidence)
        {
            Ok(world.TryCollectEvidence(id, evidence, out var m), m);
            Ok(world.TrySelectEvidence(id, evidence, true, out m), m);
        }

        /// <summary>
        /// Meets every open goal of an accepted order with the tool its condition names.
        /// </summary>
        private static void DoGoals(GameWorld world, string id)
        {
            var order = world.GetOrder(id);
            foreach (var goal in order.Data.Objectives)
            {
                // Goals already met, for example by an earlier step, are skipped so no action is
                // repeated.
                if (world.IsConditionMet(order, goal.Condition)) continue;
                // m starts empty because the EvidenceCollected branch asserts inside Collect and
                // never sets it.
                string target = goal.Condition.TargetId, m = "";
                bool ok = true;
                switch (goal.Condition.Type)
                {
                    case ConditionType.FilePropertiesViewed: ok = world.TryViewProperties(id, target, out m); break;
                    // Waits the 1.5 seconds a scan takes so the goal is met before the next one.
                    case ConditionType.FileScanned: ok = world.TryStartScan(id, target, out m); Advance(world, 1.5); break;
                    case ConditionType.FileQuarantined: ok = world.TryMoveFile(id, target, FileLocation.Quarantine, out m); break;
                    case ConditionType.LinkAnalyzed: ok = world.TryAnalyzeLink(id, target, out m); break;
                    case ConditionType.LinkPageViewed: ok = world.TryViewPage(id, target, false, out m); break;
                    case ConditionType.TrustedPageViewed: ok = world.TryViewPage(id, target, true, out m); break;
                    case ConditionType.EvidenceCollected: Collect(world, id, target); break;
                    case ConditionType.SessionsReviewed: ok = world.TryReviewSessions(id, out m); break;
                    case ConditionType.ForeignSessionConfirmed: ok = world.TryAskAboutSession(id, target, out m); break;
                    case ConditionType.SessionRevoked: ok = world.TryRevokeSession(id, target, out m); break;
                    case ConditionType.PasswordChanged: ok = world.TryChangePassword(id, out m); break;
                    case ConditionType.SecondFactorEnabled: ok = world.TrySetSecondFactor(id, true, out m); break;
                }
                Ok(ok, m);
            }
        }

        private static void Solve(GameWorld world, string id)
        {
            DoGoals(world, id);
            // Always reports the order's own CorrectConclusion, so the report cannot be refused
            // for a wrong verdict.
            Ok(world.TrySelectConclusion(id, world.GetOrder(id).Data.CorrectConclusion, out var m), m);
            Ok(world.TrySubmitReport(id, out m), m);
        }
    }
}
