// Stand-in for a remote Windows host: its uploaded files, data collector sets, scheduled tasks and performance logs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace WinRM.PowershellClient
{
    /// <summary>
    /// A remote Windows host as far as the performance log commands reach it. Its %systemdrive%\PerfLogs\Admin
    /// is the folder named after the host under <see cref="Root"/>; everything else it keeps in memory.
    /// </summary>
    public class RemoteHost
    {
        private class CollectorSet
        {
            public int Status;
            public int SerialNumber;
            public List<string> Counters;
        }

        private const string PsString = @"""((?:`.|[^""`])*)""";
        private static readonly ConcurrentDictionary<string, RemoteHost> _hosts = new ConcurrentDictionary<string, RemoteHost>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, CollectorSet> _sets = new Dictionary<string, CollectorSet>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Folder on this machine that holds one folder per host, standing for the host's %systemdrive%\PerfLogs\Admin
        /// </summary>
        public static string Root { get; set; }

        public static RemoteHost Get(string name)
        {
            var host = _hosts.GetOrAdd(name, n => new RemoteHost { Name = n });
            Directory.CreateDirectory(host.LogsFolder);
            return host;
        }

        public string Name { get; private set; }

        public string LogsFolder => Path.Combine(Root ?? throw new InvalidOperationException("The folder of the remote hosts is not set"), Name);

        /// <summary>
        /// The data collector sets installed on the host and their counters
        /// </summary>
        public IDictionary<string, List<string>> CollectorSets
        {
            get { lock (this) return _sets.ToDictionary(s => s.Key, s => s.Value.Counters.ToList()); }
        }

        internal void Upload(string content, string folderExpression, string fileName)
        {
            lock (this) _files[Key(folderExpression.Replace("+'", "").Replace("'", ""), fileName)] = content;
        }

        /// <summary>
        /// Only the command shapes matched below are run; any other text throws the PowerShell "not
        /// recognized" error, even a valid cmdlet that PowerShell itself would run.
        /// </summary>
        internal string Run(string cmd)
        {
            lock (this)
            {
                var script = Arg(cmd, @"\$scriptPath = ") is string path ? ReadFile(path) : "";
                string[] a;
                if ((a = Call(cmd, "InstallCollector", script)) != null)
                    return Install(a[0], ReadFile(Key(a[1], a[2])));
                if ((a = Call(cmd, "Get-PerformanceDataChunk", script)) != null)
                    return Chunk(DateTime.FromBinary(long.Parse(a[0])), a[1], a[2], LocalShares.Resolve(a[3], a[4], a[5]));
                // Register-ScheduledTask here only checks that the uploaded task XML exists and
                // creates no task, unlike the cmdlet on Windows, which registers one with the Task
                // Scheduler.
                if (Arg(cmd, @"Register-ScheduledTask -Xml \(get-content ") is string xml)
                    ReadFile(xml);
                else if (Arg(cmd, "Unregister-ScheduledTask -TaskName ") != null)
                    return "";
                else if (Arg(cmd, @"\$paramCollectorSet=") is string name)
                    return _sets.TryGetValue(name, out var set) ? JsonConvert.SerializeObject(set) : "";
                else if (Arg(cmd, @"\$paramPerfFileLogs =\s*") is string logs)
                    Directory.GetFiles(LogsFolder, Path.GetFileName(LocalPath(logs))).ToList().ForEach(File.Delete);
                else if (Regex.IsMatch(cmd, "logman (start|stop|delete) "))
                    foreach (Match m in Regex.Matches(cmd, "logman (start|stop|delete) " + PsString))
                        Logman(m.Groups[1].Value, Unescape(m.Groups[2].Value));
                else
                    throw new InvalidOperationException($"The term '{cmd.Trim()}' is not recognized as the name of a cmdlet, function, script file, or operable program.");
                return "";
            }
        }

        private string Install(string name, string xml)
        {
            var counters = XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == "Counter" && e.Parent?.Name.LocalName == "PerformanceCounterDataCollector")
                .Select(e => e.Value).ToList();
            var set = _sets.TryGetValue(name, out var old) ? old : new CollectorSet();
            set.SerialNumber++;
            set.Counters = counters;
            _sets[name] = set;
            return JsonConvert.SerializeObject(set);
        }

        private string Chunk(DateTime fromUtc, string logsRoot, string fileTemplate, string destination)
        {
            var uploaded = new List<string>();
            foreach (var log in new DirectoryInfo(LocalPath(logsRoot)).GetFiles(fileTemplate + "*.csv").OrderBy(f => f.LastWriteTimeUtc))
            {
                var lines = File.ReadAllLines(log.FullName);
                var rows = lines.Skip(1).Where(row => row.Length > 0 && RowTime(row) > fromUtc).ToList();
                if (rows.Count == 0)
                    continue;
                var name = $"{Name}@{Path.GetFileNameWithoutExtension(log.Name)}#{RowTime(rows[0]):yyyyMMddHHmmss}-{RowTime(rows[^1]):yyyyMMddHHmmss}.csv";
                File.WriteAllLines(Path.Combine(destination, name), lines.Take(1).Concat(rows));
                uploaded.Add(name);
            }
            return JsonConvert.SerializeObject(new { UploadedFiles = string.Join(",", uploaded) });
        }

        private static DateTime RowTime(string row)
        {
            return DateTime.Parse(row.Split(',')[0].Trim('"'), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Starting or stopping only sets Status to 1 or 0 here, unlike logman on Windows, which
        /// starts or stops sampling the counters; no log file is written, so performance logs must
        /// be put into LogsFolder by other code.
        /// </summary>
        private void Logman(string verb, string name)
        {
            if (!_sets.TryGetValue(name, out var set))
                return;
            if (verb == "delete")
                _sets.Remove(name);
            else
                set.Status = verb == "start" ? 1 : 0;
        }

        private string[] Call(string cmd, string function, string script)
        {
            var m = Regex.Match(cmd, @"\$commandResult = " + function + @"((\s+" + PsString + ")+)");
            if (!m.Success)
                return null;
            if (!script.Contains("function " + function, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"The term '{function}' is not recognized as the name of a cmdlet, function, script file, or operable program.");
            return Regex.Matches(m.Groups[1].Value, PsString).Select(x => Unescape(x.Groups[1].Value)).ToArray();
        }

        private string ReadFile(string remotePath)
        {
            return _files.TryGetValue(Key(remotePath), out var content) ? content : throw new FileNotFoundException($"Cannot find path '{remotePath}' because it does not exist.");
        }

        private string LocalPath(string remotePath)
        {
            return Regex.Replace(Key(remotePath), "^%systemdrive%/PerfLogs/Admin", LogsFolder, RegexOptions.IgnoreCase);
        }

        private static string Arg(string cmd, string prefix)
        {
            var m = Regex.Match(cmd, prefix + PsString);
            return m.Success ? Unescape(m.Groups[1].Value) : null;
        }

        private static string Key(string path, string fileName = null)
        {
            path = path.Replace('\\', '/');
            return fileName == null ? path : path.TrimEnd('/') + "/" + fileName;
        }

        private static string Unescape(string value)
        {
            return Regex.Replace(value, "`(.)", "$1");
        }
    }
}
