using System;
using System.IO;
using FixOS.Runtime;
using FixOS.Save;
using UnityEngine;

namespace FixOS.Tests
{
    /// <summary>
    /// A test on a fresh engine stand-in with its own save folder, which is flushed and removed
    /// afterwards.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string _folder = Path.Combine(Path.GetTempPath(), "fixos-test-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            EngineHost.Reset();
            Application.persistentDataPath = _folder;
            GameLaunchRequest.ContinueSavedGame = false;
        }

        public void Dispose()
        {
            GameSaveStorage.FlushPending();
            EngineHost.Reset();
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }
    }
}
