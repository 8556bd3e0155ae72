/*
 * Defines the save model for a shift and stores it as JSON with Unity's JsonUtility. GameSaveData
 * is the root record: it holds progress, purchases and opened apps, one IncidentSaveData, and a
 * list of OrderSaveData, which in turn hold per-file, per-link, per-session and message records.
 * GameSaveStorage writes saves in two ways. QueueSave hands the JSON to one background task that
 * merges bursts of saves, and TrySave writes at once after that task has finished. Both go through
 * WriteAtomic, and TryLoad reads the first of four candidate files that parses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FixOS.Data;
using UnityEngine;

namespace FixOS.Save
{
    /// <summary>
    /// JsonUtility serializes only the public fields of [Serializable] classes like this one and
    /// writes enums as integers; the List fields start non-null so code adding to a new save never
    /// meets null.
    /// </summary>
    [Serializable]
    public class GameSaveData
    {
        public int Version = 3;
        public int CurrentDay = 1;
        public double DayStartedAt;
        public bool OpeningLetterRead;
        public bool EndingLetterRead;
        public double InboxStartedAt = -1;
        public string Nickname;
        public double ElapsedSeconds;
        public int Credits;
        public int Experience;
        public int RatingTenths;
        public int TotalEarned;
        public int TotalFines;
        public bool Registered;
        public bool TutorialCompleted;
        public bool SSDOwned;
        public bool RAMOwned;
        public bool LinkProOwned;
        public bool PlannerOwned;
        public bool ArtistGiftOwned;
        public bool ArtistWallpaperSelected;
        public string SelectedOrderId;
        public List<ApplicationType> OpenedApplications = new List<ApplicationType>();
        public List<string> ReadArticles = new List<string>();
        public List<OrderSaveData> Orders = new List<OrderSaveData>();
        public IncidentSaveData Incident = new IncidentSaveData();
    }

    [Serializable]
    public class OrderSaveData
    {
        public string Id;
        public OrderStatus Status;
        public bool IsRevealed;
        public bool IsUnread;
        public double AcceptedAt;
        public double DeadlineAt;
        public bool SettlementApplied;
        public bool WarnedTwoMinutes;
        public bool WarnedMinute;
        public bool WarnedTwentySeconds;
        public List<string> CollectedEvidence = new List<string>();
        public List<string> SelectedEvidence = new List<string>();
        public List<FileSaveData> Files = new List<FileSaveData>();
        public List<LinkSaveData> Links = new List<LinkSaveData>();
        public List<SessionSaveData> Sessions = new List<SessionSaveData>();
        public List<MessageSaveData> Messages = new List<MessageSaveData>();
        public bool SessionsReviewed;
        public bool PasswordChanged;
        public bool SecondFactorEnabled;
        public ReportConclusion SelectedConclusion;
        public string SelectedFileId;
        public string SelectedLinkId;
        public string SelectedSessionId;
    }

    [Serializable]
    public class FileSaveData
    {
        public string Id;
        public FileLocation Location;
        public bool PropertiesViewed;
        public bool AnalysisStarted;
        public bool AnalysisCompleted;
        public double AnalysisElapsed;
        public double AnalysisDuration;
    }

    [Serializable]
    public class LinkSaveData
    {
        public string Id;
        public bool Analyzed;
        public bool PageViewed;
        public bool TrustedPageViewed;
    }

    [Serializable]
    public class SessionSaveData
    {
        public string Id;
        public bool Active;
        public bool OwnerAsked;
    }

    [Serializable]
    public class MessageSaveData
    {
        public string Sender;
        public string Text;
    }

    [Serializable]
    public class IncidentSaveData
    {
        public IncidentStage Stage;
        public IncidentOutcome Outcome;
        public bool OfficialHelpChecked;
        public bool Reported;
        public bool Blocked;
        public bool OwnSessionsReviewed;
        public bool ForeignSessionActive;
        public bool PasswordReplaced;
        public bool SecondFactorEnabled;
        public bool SecondFactorReviewed;
        public List<MessageSaveData> Messages = new List<MessageSaveData>();
    }

    /// <summary>
    /// All the static fields below are read and written only inside lock (Gate), because QueueJson,
    /// FlushPending and TakeWriteError run on the caller's thread while WritePending runs on a
    /// thread-pool task.
    /// </summary>
    public static class GameSaveStorage
    {
        private static readonly object Gate = new object();
        private static Task _writer;
        private static bool _writing;
        /// <summary>
        /// Only one pending snapshot is kept: a newer QueueJson overwrites an older one that has
        /// not been written yet.
        /// </summary>
        private static string _pendingJson;
        private static string _pendingPath;
        private static string _writeError;

        /// <summary>
        /// Serializes on the calling thread, so the snapshot shows the save as it is now even if
        /// the object changes before the background write runs.
        /// </summary>
        public static void QueueSave(GameSaveData save)
        {
            var json = JsonUtility.ToJson(save);
            QueueJson(SavePath, json);
        }

        /// <summary>
        /// Merges writes: if three saves are queued while a write is in progress, the running loop
        /// later writes only the third. A new task starts only when no loop is active, and because
        /// _writing is set inside the same lock as the check, two callers cannot both start one.
        /// </summary>
        private static void QueueJson(string path, string json)
        {
            lock (Gate)
            {
                _pendingJson = json;
                _pendingPath = path;
                if (_writing)
                {
                    return;
                }
                _writing = true;
                _writer = Task.Run(WritePending);
            }
        }

        /// <summary>
        /// Drain loop on the thread pool: it takes the pending JSON under the lock, writes it
        /// outside the lock so callers never wait on disk I/O, and repeats until nothing is
        /// pending.
        /// </summary>
        private static void WritePending()
        {
            while (true)
            {
                string json;
                string path;
                lock (Gate)
                {
                    // _writing is cleared in the same lock that found nothing pending, so a save
                    // queued after this point sees _writing false and starts a fresh task instead
                    // of being stranded.
                    if (_pendingJson == null)
                    {
                        _writing = false;
                        break;
                    }
                    json = _pendingJson;
                    path = _pendingPath;
                    _pendingJson = null;
                }

                try
                {
                    WriteAtomic(path, json);
                }
                catch (Exception e)
                {
                    // The caller cannot observe completion after queueing. Keep
                    // this failure observable rather than silently losing the
                    // latest save.
                    lock (Gate)
                    {
                        _writeError = "Не удалось сохранить смену: " + e.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the last background error and clears it, so each failure is reported at most
        /// once; returns null when there is none.
        /// </summary>
        public static string TakeWriteError()
        {
            lock (Gate)
            {
                var message = _writeError;
                _writeError = null;
                return message;
            }
        }

        /// <summary>
        /// Blocks until the most recently started drain task ends, and does nothing before the
        /// first queued save. WritePending catches its own exceptions, so waiting never rethrows
        /// write failures; those are reported through TakeWriteError.
        /// </summary>
        public static void FlushPending()
        {
            Task writer;
            lock (Gate)
            {
                writer = _writer;
            }
            writer?.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Writes path + ".tmp" first and then swaps it in, so a failed write leaves the previous
        /// file in place. If a file already exists, File.Replace installs the new one and moves the
        /// old one to path + ".backup", which TryLoad falls back to.
        /// </summary>
        private static void WriteAtomic(string path, string json)
        {
            var directory = System.IO.Path.GetDirectoryName(path);
            System.IO.Directory.CreateDirectory(directory);
            var temporary = path + ".tmp";
            System.IO.File.WriteAllText(temporary, json);
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Replace(temporary, path, path + ".backup");
            }
            else
            {
                System.IO.File.Move(temporary, path);
            }
        }

        /// <summary>
        /// Tries Unity's persistent data path first, then a game-specific subfolder of the user's
        /// roaming application-data folder, then a Saves folder beside the running assembly.
        /// </summary>
        private static string SaveDirectory
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Application.persistentDataPath))
                {
                    return Application.persistentDataPath;
                }
                var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!string.IsNullOrWhiteSpace(roaming))
                {
                    return System.IO.Path.Combine(roaming, "CyberFix");
                }
                // Keep a portable fallback for tests and non-Unity hosts.
                return System.IO.Path.Combine(AppContext.BaseDirectory, "Saves");
            }
        }

        private static string SavePath =>
            System.IO.Path.Combine(SaveDirectory, "fixos-save-v1.json");

        /// <summary>
        /// Uses a sibling of SaveDirectory: for a save directory Root/A/B the legacy file is
        /// Root/A/&lt;legacy folder&gt;/fixos-save-v1.json. If SaveDirectory has no parent, the
        /// legacy folder goes inside SaveDirectory itself.
        /// </summary>
        private static string LegacyPath =>
            System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(SaveDirectory) ?? SaveDirectory,
                "NeoCyberFix",
                "fixos-save-v1.json");

        /// <summary>
        /// True if any of the four files TryLoad would try exists; it does not check that the file
        /// parses, so TryLoad can still fail afterwards.
        /// </summary>
        public static bool HasSave =>
            System.IO.File.Exists(SavePath)
            || System.IO.File.Exists(SavePath + ".backup")
            || System.IO.File.Exists(LegacyPath)
            || System.IO.File.Exists(LegacyPath + ".backup");

        /// <summary>
        /// Writes at once and reports errors to the caller. It first waits for the background
        /// writer so that both never use the same .tmp file together and a snapshot queued earlier
        /// cannot land after this one.
        /// </summary>
        public static bool TrySave(GameSaveData save, out string message)
        {
            try
            {
                FlushPending();
                WriteAtomic(SavePath, JsonUtility.ToJson(save));
                message = "";
                return true;
            }
            catch (Exception e)
            {
                message = "Не удалось сохранить смену: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Tries the main save, its backup, the legacy save and the legacy backup, in that order.
        /// It returns the first one that reads and deserializes to a non-null object, skipping any
        /// missing, unreadable or unparseable file, so a damaged main save falls back to the copy
        /// WriteAtomic kept.
        /// </summary>
        public static bool TryLoad(out GameSaveData save, out string message)
        {
            foreach (var path in new[] { SavePath, SavePath + ".backup", LegacyPath, LegacyPath + ".backup" })
            {
                if (!System.IO.File.Exists(path))
                {
                    continue;
                }
                try
                {
                    save = JsonUtility.FromJson<GameSaveData>(System.IO.File.ReadAllText(path));
                    if (save == null)
                    {
                        continue;
                    }
                    message = "";
                    return true;
                }
                catch (Exception)
                {
                    continue;
                }
            }
            save = null;
            message = "Сохранённая смена не найдена или повреждена";
            return false;
        }
    }
}
