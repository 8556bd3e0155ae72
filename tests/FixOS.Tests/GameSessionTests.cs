using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FixOS.Data;
using FixOS.Runtime;
using FixOS.Save;
using Load;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in engine and the save folder are static, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FixOS.Tests
{
    /// <summary>
    /// GameSession as the loading stage of GameController: building the world, its clock and its
    /// saves, on the engine stand-in.
    /// </summary>
    public class GameSessionTests : EngineTest
    {
        [Fact]
        public void NewGame_LoadsThroughTheControllerAndItsClockRunsOnlyAfterStart()
        {
            var progress = new List<float>();
            var session = Load(progress, out var controller);

            Assert.Equal(12, session.World.Orders.Count);
            Assert.Equal(1f, progress.Last());
            Assert.Equal(progress.OrderBy(p => p), progress);
            session.World.ReadOpeningLetter();
            EngineHost.RunFrame(1f);
            Assert.Equal(0, session.World.ElapsedSeconds);

            controller.StartGame();
            EngineHost.RunFrame(1f);
            Assert.Equal(1, session.World.ElapsedSeconds, 3);
        }

        [Fact]
        public void OrderAssets_AreUsedWhenGiven_AndAFailingOneIsLeftOut()
        {
            var tutorial = ScriptableObject.CreateInstance<OrderDefinition>();
            var broken = ScriptableObject.CreateInstance<OrderDefinition>();
            typeof(OrderDefinition).GetField("_useDefaultOrder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(broken, false);

            var session = Load(null, out _, tutorial, broken);

            Assert.Equal(DefaultOrders.TutorialId, Assert.Single(session.World.Orders).Id);
        }

        [Fact]
        public void Continue_RestoresTheSavedStateAndFallsBackToTheBackup()
        {
            var session = Load(null, out var controller);
            controller.StartGame();
            session.World.ReadOpeningLetter();
            Assert.True(session.World.TryRegister("Ника", true, true, out _));
            // A state change queues a background save on the next frame.
            EngineHost.RunFrame(0.5f);
            GameSaveStorage.FlushPending();
            Assert.True(GameSaveStorage.HasSave);
            Assert.True(session.World.TryAcceptOrder("tutorial", out _));
            session.SaveCheckpoint();
            var saved = JsonUtility.ToJson(session.World.CreateSaveData());

            EngineHost.Reset();
            GameLaunchRequest.ContinueSavedGame = true;
            Assert.Equal(saved, JsonUtility.ToJson(Load(null, out _).World.CreateSaveData()));

            // A damaged main file gives way to the backup, which holds the save before it.
            EngineHost.Reset();
            File.WriteAllText(Path.Combine(_folder, "fixos-save-v1.json"), "{ damaged");
            var restored = Load(null, out _).World;
            Assert.Equal("Ника", restored.Nickname);
            Assert.Equal(OrderStatus.Available, restored.GetOrder("tutorial").Status);
        }

        [Fact]
        public void FailedWrites_AreReported_TheCheckpointAlsoInTheLog()
        {
            // A file where the save folder should be makes every write fail.
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "blocked"), "");
            Application.persistentDataPath = Path.Combine(_folder, "blocked");
            var session = Load(null, out var controller);
            var feedback = new List<(bool, string)>();
            session.ActionFeedback += (success, message) => feedback.Add((success, message));
            controller.StartGame();

            session.World.ReadOpeningLetter();
            EngineHost.RunFrame(0.1f);
            GameSaveStorage.FlushPending();
            EngineHost.RunFrame(0.1f);

            var (ok, text) = Assert.Single(feedback);
            Assert.False(ok);
            Assert.StartsWith("Не удалось сохранить смену", text);

            // Leaving for the menu unloads the scene that would show the card.
            var log = new StringWriter();
            var standardError = Console.Error;
            Console.SetError(log);
            try { session.SaveCheckpoint(); }
            finally { Console.SetError(standardError); }
            Assert.Contains("[warning] Не удалось сохранить смену", log.ToString());
            Assert.Contains(Path.Combine(_folder, "blocked"), log.ToString());
        }

        /// <summary>
        /// A game scene holding the session and the controller that lists it, loaded and
        /// initialized as LoadingManager does.
        /// </summary>
        private static GameSession Load(List<float> progress, out GameController controller, params OrderDefinition[] orders)
        {
            GameSession session = null;
            GameController built = null;
            EngineHost.RegisterScene("Game", () =>
            {
                session = new GameObject("Session").AddComponent<GameSession>();
                typeof(GameSession).GetField("_orders", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, orders);
                built = new GameObject("Controller").AddComponent<GameController>();
                typeof(GameController).GetField("initializerComponents", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(built, new MonoBehaviour[] { session });
            });
            SceneManager.LoadScene("Game");
            EngineHost.RunFrame(0f);
            built.StartCoroutine(built.Initialize((value, title) => progress?.Add(value)));
            for (int i = 0; i < 5; i++) EngineHost.RunFrame(0f);
            controller = built;
            return session;
        }
    }
}
