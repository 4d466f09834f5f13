using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement;
using LanroLia.PerformanceManagement.ResourceMonitor;
using Microsoft.Extensions.Configuration;
using WinRM.PowershellClient;

// Watches one Windows host (the WinRM stand-in): registers it, lets the updater fetch a CSV log the host wrote,
// prints what SelectData returns, then unregisters it. Argument: a work folder (default: a new temp folder).
var work = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "host-monitor-" + Guid.NewGuid().ToString("N")));
var storage = Path.Combine(work, "updates");
var counters = new[] { @"\Processor(_Total)\% Processor Time", @"\Memory\Available MBytes" };
var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
{
    ["PerformanceManagement:StorageRootPath"] = storage,
    ["PerformanceManagement:StorageShareName"] = "PerfUpdates",
    ["PerformanceManagement:StorageHostName"] = "127.0.0.1",
    ["PerformanceManagement:StorageUser"] = "perfupload",
    ["PerformanceManagement:StoragePassword"] = "Upload#2026",
    ["PerformanceManagement:UpdateIntervalInSeconds"] = "1",
    [HostResourceMonitor.CountersKey + ":0"] = counters[0],
    [HostResourceMonitor.CountersKey + ":1"] = counters[1]
}).Build();

// The hosts' part: the stand-in hosts live under the work folder; this machine shares the log storage for the upload user.
RemoteHost.Root = Path.Combine(work, "hosts");
LocalShares.AddUser("perfupload", "Upload#2026");
LocalShares.Share(storage, "PerfUpdates", "perfupload");

var monitor = new HostResourceMonitor();
monitor.Initialize(settings);
var hostAdmin = new AuthenticationData("administrator", "Host#2026");
monitor.RegisterHost("host1", "example.local", hostAdmin);
Console.WriteLine($"host1 holds the collector sets: {string.Join("; ", RemoteHost.Get("host1").CollectorSets.Select(s => $"{s.Key} ({string.Join(", ", s.Value)})"))}");

// host1's collector set writes its CSV log after the registration: two rows of the two counters, a second apart.
var start = DateTime.UtcNow.AddSeconds(1);
start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
var rows = new[] { (start, 12.5, 2048.0), (start.AddSeconds(1), 37.25, 1536.0) };
var log = Path.Combine(RemoteHost.Get("host1").LogsFolder, "lanrolia.perf_000001.csv");
File.WriteAllLines(log,
    new[] { "\"(PDH-CSV 4.0) (Coordinated Universal Time)(0)\"," + string.Join(",", counters.Select(c => $"\"\\\\HOST1{c}\"")) }
    .Concat(rows.Select(r => string.Format(CultureInfo.InvariantCulture, "\"{0:MM/dd/yyyy HH:mm:ss.fff}\",\"{1}\",\"{2}\"", r.Item1, r.Item2, r.Item3))));

List<ResourceEndpointData> data = null;
for (var i = 0; i < 60 && data?.Sum(d => d.PerformanceSamples.Count()) != 4; i++)
{
    Thread.Sleep(500);
    data = monitor.SelectData(counters, start.AddMinutes(-1), DateTime.UtcNow);
}

var registry = Logman.Instance.GetPerformanceCountersRegistry();
foreach (var sample in data.SelectMany(d => d.PerformanceSamples.Select(s => (d.ProviderName, s))).OrderBy(x => x.s.TimeStampUtc))
{
    Console.WriteLine($"{sample.ProviderName} {sample.s.TimeStampUtc:yyyy-MM-dd HH:mm:ss} {registry.GetPerformanceCounterName(sample.s.CounterId)} = {sample.s.Value.ToString(CultureInfo.InvariantCulture)}");
}

monitor.UnregisterHost("host1", "example.local", hostAdmin);
monitor.Stop();
Console.WriteLine($"host1 unregistered; collector sets left on it: {RemoteHost.Get("host1").CollectorSets.Count}");
if (args.Length == 0)
{
    Directory.Delete(work, true);
}
