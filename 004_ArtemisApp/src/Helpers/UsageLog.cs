using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.Storage;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace Artemis.App.Helpers
{
    /// <summary>
    /// Usage advisory produktove eventy: append-only JSONL subory, rotacia.
    /// Format jedneho riadku: {"Timestamp","Level","MessageTemplate","Properties":{...}}.
    /// Zapis je no-op, kym je advisor vypnuty — nevytvori zlozku ani subory.
    /// </summary>
    internal static class UsageLog
    {
        /// <summary>
        /// Directory under the app data folder; created lazily by UsageDir, so no folder exists
        /// until a logger is built or DeleteAll runs.
        /// </summary>
        private const string DirName = "usage";
        private const string FileName = "usage_.jsonl";
        /// <summary>
        /// 512 KiB per file; on reaching it Serilog rolls to a new numbered file within the same
        /// day.
        /// </summary>
        private const long FileSizeLimitBytes = 512L * 1024L;
        /// <summary>
        /// Both the count limit and the age limit apply; whichever is reached first removes the
        /// oldest files.
        /// </summary>
        private const int RetainedFileCountLimit = 60;
        private const int RetentionDays = 60;
        private const string EventPropertyName = "ev";

        private static readonly object sync = new();
        private static Logger logger;
        /// <summary>
        /// Null means the setting has not been read yet; once cached, only OnEnabledChanged changes
        /// it.
        /// </summary>
        private static bool? enabled;
        private static string tenantTag;

        /// <summary>Plna cesta zlozky s usage logmi (vytvori ju, ak neexistuje).</summary>
        public static string UsageDir
        {
            get
            {
                var dir = Path.Combine(FileSystem.AppDataDirectory, DirName);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Ci je zapisovanie eventov zapnute (prepinac v Nastaveniach).</summary>
        public static bool IsEnabled
        {
            get
            {
                // A failed settings read is not cached, so the next call tries again instead of
                // pinning the value to false.
                if (enabled.HasValue)
                    return enabled.Value;

                try
                {
                    enabled = Settings.UsageAdvisorEnabled;
                    return enabled.Value;
                }
                catch (Exception)
                {
                    // Settings mozu byt este nepripravene — bezpecny default.
                    return false;
                }
            }
        }

        /// <summary>Zmena prepinaca v Nastaveniach. Pri vypnuti zavrie inicializovany logger.</summary>
        public static void OnEnabledChanged(bool value)
        {
            lock (sync)
            {
                // Caching the new value under the lock keeps GetLogger from recreating a logger
                // between this change and CloseLogger.
                enabled = value;

                if (!value)
                    CloseLogger();
            }
        }

        /// <summary>
        /// Zapise jeden event. No-op pri vypnutom advisore. <paramref name="eventId"/> ide
        /// do property "ev".
        /// </summary>
        public static void Write(string eventId, IReadOnlyDictionary<string, string> props = null)
        {
            if (string.IsNullOrWhiteSpace(eventId))
                return;

            // Checked before GetLogger so a disabled advisor never creates the directory or any
            // file.
            if (!IsEnabled)
                return;

            try
            {
                var logger = GetLogger();
                if (logger == null)
                    return;

                // ForContext returns a new logger each time; the shared logger is never mutated,
                // so concurrent writers don't see each other's properties.
                ILogger contextual = logger;

                var tag = TenantTag;
                if (!string.IsNullOrEmpty(tag))
                    contextual = contextual.ForContext("tenant", tag);

                if (props != null)
                {
                    foreach (var kv in props)
                    {
                        if (string.IsNullOrWhiteSpace(kv.Key))
                            continue;

                        // "ev" je vyhradene pre event id.
                        if (string.Equals(kv.Key, EventPropertyName, StringComparison.Ordinal))
                            continue;

                        // Later duplicates are not possible in a dictionary, but a key equal to
                        // "tenant" overrides the tenant tag.
                        contextual = contextual.ForContext(kv.Key, kv.Value);
                    }
                }

                // The event id is the only template property, so MessageTemplate is always "{ev}"
                // and the id lands in Properties.ev.
                contextual.Information("{ev}", eventId);
            }
            catch (Exception)
            {
                // Telemetria nesmie padnut na pouzivatelske akcie.
            }
        }

        /// <summary>Uzavrie a flushne sink.</summary>
        public static void Flush()
        {
            lock (sync)
            {
                CloseLogger();
            }
        }

        /// <summary>Zmaze vsetky usage subory (rotaciu). Zavrie logger, dalsi zapis ho vytvori nanovo.</summary>
        public static void DeleteAll()
        {
            lock (sync)
            {
                // The file sink holds the current file open; closing it first lets the current
                // file be deleted too.
                CloseLogger();

                try
                {
                    foreach (var file in Directory.GetFiles(UsageDir))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception)
                        {
                            // Best effort — zamknuty subor preskocime.
                        }
                    }
                }
                catch (Exception)
                {
                    // Zlozka nie je dostupna — netreba chybu.
                }
            }
        }

        private static string TenantTag
        {
            get
            {
                // An empty or null result is never cached, so the setting is re-read on every call
                // until it yields a value.
                if (!string.IsNullOrEmpty(tenantTag))
                    return tenantTag;

                try
                {
                    tenantTag = Settings.AppIdent;
                }
                catch (Exception)
                {
                    tenantTag = null;
                }

                return tenantTag;
            }
        }

        private static Logger GetLogger()
        {
            // Fast path without the lock; the re-check inside the lock stops two threads from each
            // creating a file sink.
            var current = logger;
            if (current != null)
                return current;

            lock (sync)
            {
                if (logger != null)
                    return logger;

                // Re-checked under the lock because OnEnabledChanged(false) may have run after
                // Write's check.
                if (!IsEnabled)
                    return null;

                try
                {
                    logger = CreateLogger();
                }
                catch (Exception)
                {
                    // A failed creation leaves null, so the next write retries creation rather
                    // than disabling logging for the session.
                    logger = null;
                }

                return logger;
            }
        }

        private static Logger CreateLogger()
        {
            // Serilog inserts the date before the extension for daily rolling, giving names like
            // usage_20240101.jsonl.
            var file = Path.Combine(UsageDir, FileName);

            // JsonFormatter bez renderovania spravy, flush po 30 s, denna rotacia aj podla velkosti.
            return new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.Async(a => a.File(
                    new JsonFormatter(renderMessage: false),
                    file,
                    fileSizeLimitBytes: FileSizeLimitBytes,
                    rollOnFileSizeLimit: true,
                    flushToDiskInterval: TimeSpan.FromSeconds(30),
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: RetainedFileCountLimit,
                    shared: false,
                    retainedFileTimeLimit: TimeSpan.FromDays(RetentionDays)))
                .CreateLogger();
        }

        private static void CloseLogger()
        {
            try
            {
                // Disposing the async wrapper drains its queue and flushes the file, so no events
                // written before this call are lost.
                logger?.Dispose();
            }
            catch (Exception)
            {
                // Best effort — poskodeny sink nesmie zablokovat aplikaciu.
            }

            // Cleared even if Dispose threw, so a broken sink is replaced on the next write.
            logger = null;
        }
    }
}
