using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FixOS.Data;
using FixOS.Save;
using Load;
using UnityEngine;

namespace FixOS.Runtime
{
    /// <summary>
    /// Owns the world of one play session: builds it as a loading stage, runs its clock once the
    /// game has started and saves it while saving is on. Sits outside the gameplay root, which
    /// stays inactive while loading.
    /// </summary>
    public class GameSession : MonoBehaviour, IGameInitializer, IGameStartListener
    {
        /// <summary>
        /// Empty means the built-in cases from DefaultOrders.
        /// </summary>
        [SerializeField] private OrderDefinition[] _orders;
        [SerializeField] private bool _savingEnabled = true;

        private bool _started;
        private bool _saveQueued;

        public GameWorld World { get; private set; }
        public bool SavingEnabled => _savingEnabled;
        public string LoadingTitle => "Подготовка смены...";
        public float LoadingWeight => 1f;

        public event Action<GameWorld> WorldReady;
        public event Action<bool, string> ActionFeedback;

        public IEnumerator Initialize(Action<float> onProgress)
        {
            GameSaveData save = null;
            if (GameLaunchRequest.ContinueSavedGame && !GameSaveStorage.TryLoad(out save, out string message))
            {
                Debug.LogWarning(message, this);
            }
            onProgress?.Invoke(0.3f);
            yield return null;

            var orders = new List<OrderData>();
            IEnumerable<OrderData> source = _orders != null && _orders.Length > 0
                ? _orders.Where(definition => definition != null).Select(definition => definition.Data)
                : DefaultOrders.Create();
            // An order that fails its own check is left out, so one bad asset does not stop the
            // shift.
            foreach (var order in source)
            {
                if (order.Validate(out string error)) orders.Add(order);
                else Debug.LogError(error, this);
            }
            onProgress?.Invoke(0.7f);
            yield return null;

            World = new GameWorld(orders, save);
            World.StateChanged += () => _saveQueued = true;
            onProgress?.Invoke(1f);
            WorldReady?.Invoke(World);
        }

        public void OnGameStarted()
        {
            _started = true;
        }

        private void Update()
        {
            if (World == null || !_started) return;
            World.Tick(Time.deltaTime);
            if (_savingEnabled && _saveQueued)
            {
                _saveQueued = false;
                GameSaveStorage.QueueSave(World.CreateSaveData());
            }
            // A background write that failed is reported once.
            var error = GameSaveStorage.TakeWriteError();
            if (!string.IsNullOrEmpty(error)) Feedback(false, error);
        }

        /// <summary>
        /// Writes the current state at once, e.g. when the player leaves for the menu. Does nothing
        /// while saving is off. A failure also goes to the log, which outlives the game scene.
        /// </summary>
        public void SaveCheckpoint()
        {
            if (World == null || !_savingEnabled) return;
            if (GameSaveStorage.TrySave(World.CreateSaveData(), out string message)) return;
            Debug.LogWarning(message, this);
            Feedback(false, message);
        }

        public void Feedback(bool success, string message)
        {
            ActionFeedback?.Invoke(success, message);
        }
    }
}
