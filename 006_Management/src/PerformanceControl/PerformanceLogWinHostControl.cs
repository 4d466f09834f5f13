/*
 * Manages Windows performance data collector sets on a remote host through PowerShell remoting:
 * each operation builds a script, runs it through a fresh PowerShellClient and parses the text
 * output, often JSON, into DTOs. Helper scripts and a scheduled-task XML are embedded resources
 * that get uploaded into a temp folder on the host. ReinstallPerformanceLog uploads them,
 * registers the task and writes a restart script; it runs from Connect on request or after an
 * unreadable download result. Failures inside ExecuteRemotePsCommand are logged and come back as
 * an empty string rather than an exception.
 */
using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.PerformanceControl.DTO;
using LanroLia.Utils;
using LanroLia.Utils.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using WinRM.PowershellClient;

namespace LanroLia.PerformanceManagement.PerformanceControl
{
    /// <summary>
    /// The facade of the performance host log management features.
    /// The windows performance collector logic realization
    /// </summary>
    class PerformanceLogWinHostControl : IPerformanceLogHostContol
    {
        /// <summary>
        /// Helper class to handle the result received from ps command 
        /// </summary>
        class PerformanceDataChunkInfo
        {
            /// <summary>
            /// List of the locations of the uploaded performance files 
            /// </summary>
            public string UploadedFiles { get; set; }
        }

        /// <summary>
        /// Embedded resources are found by a suffix match on these names, and their uploaded copies
        /// keep the same names.
        /// </summary>
        private const string PsScriptFileInstallCollector = "InstallCollector.ps1";
        private const string PsScriptGetPerformanceChunk = "PreparePerformanceDataChunk.ps1";
        private const string XmlRestartPerformanceCollectorEventTask = "RestartPerformanceCollectorEventTask.xml";
        private const string PsRestartPerformanceCollector = "RestartPerformanceCollector.ps1";
        /// <summary>
        /// Collector set name written into the generated restart script.
        /// </summary>
        private const string LanroLiaCfgName = "lanrolia.perf";
        /// <summary>
        /// 5986 is the standard WinRM HTTPS port; the HostId built in the constructor always uses
        /// it.
        /// </summary>
        public const int DefaultControlPort = 5986;

        /// <summary>
        /// Files copied by UpdateRemoteScripts; the restart script is absent because
        /// UploadRestartPerformanceCollectorScript generates it.
        /// </summary>
        private readonly List<string> _performanceScriptFiles = new List<string> 
                                {PsScriptFileInstallCollector, PsScriptGetPerformanceChunk, XmlRestartPerformanceCollectorEventTask};
        HostId _hostId;
        AuthenticationSettings _hostAuthData;
        /// <summary>
        /// Passed unexpanded to Get-PerformanceDataChunk; with the Windows separator it reads
        /// %systemdrive%\PerfLogs\Admin\.
        /// </summary>
        string _clientPerformanceLogsRoot = string.Format(@"%systemdrive%{0}PerfLogs{0}Admin{0}",Path.DirectorySeparatorChar);
        /// <summary>
        /// Template for paths inside double-quoted script strings, where $env:Temp expands on the
        /// remote host; {0} set to scripts\InstallCollector.ps1 gives
        /// $env:Temp\LanroLia\perf\scripts\InstallCollector.ps1.
        /// </summary>
        string _performanceTempFolderRemote = @"$env:Temp" + Path.DirectorySeparatorChar + @"LanroLia" + Path.DirectorySeparatorChar + "perf" + Path.DirectorySeparatorChar + @"{0}";
        /// <summary>
        /// The same location written as a PowerShell expression, $env:Temp+'\LanroLia\perf\{0}',
        /// which is handed to Upload as the destination folder.
        /// </summary>
        string _performanceTempFolderRemoteAsExp = @"$env:Temp+'" + Path.DirectorySeparatorChar + @"LanroLia" + Path.DirectorySeparatorChar + "perf" + Path.DirectorySeparatorChar + @"{0}'";
        string _performanceScriptsFolderRemote = string.Format(@"scripts{0}",Path.DirectorySeparatorChar);
        string _performanceConfigFolderRemote = string.Format(@"config{0}", Path.DirectorySeparatorChar);

        /// <summary>
        /// hostAuthData must be non-null; its login and password are combined with the separately
        /// passed domain.
        /// </summary>
        public PerformanceLogWinHostControl(string hostName, string hostDomain, AuthenticationData hostAuthData)
        {
            _hostId = new HostId(hostName, DefaultControlPort);
            _hostAuthData = new AuthenticationSettings { Login = hostAuthData.Login, Password = hostAuthData.Password, Domain = hostDomain };
        }

        /// <summary>
        /// Connects to the remote host, checks whether it's corresponded to the current version
        /// </summary>
        /// <param name="needCheckState">
        /// Indicates that current state of the remote host should to be checked.
        /// If set, all scripts will be reinstalled.
        /// </param>
        /// <returns>True if connection is established.</returns>
        public virtual bool Connect(bool needCheckState)
        {
            // Nothing is opened here, because each call creates its own client; this only
            // refreshes the remote scripts on request and returns true.
            if (needCheckState)
            {
                ReinstallPerformanceLog();
            }

            return true;
        }

        /// <summary>
        /// Retrieves updates to performance logs that match provided template.
        /// </summary>
        /// <param name="performanceCounterFileTemplate">The performanceCounterFileTemplate</param>
        /// <param name="fromDateUtcBinary">Timestamp in UTC in binary form</param>
        /// <param name="pathToDownload">The destination path where all performance data will be stored</param>
        /// <param name="authToDownloadPath">The authentication data used to upload all perfomance data
        /// to the destination path</param>
        /// <returns>List of paths to logs that were updated since provided time.</returns>
        public virtual List<DtoPerformanceLogUpdateInfo> DownloadPerformanceUpdates(
            string performanceCounterFileTemplate, string fromDateUtcBinary, string pathToDownload, 
            AuthenticationData authToDownloadPath)
        {
            // Dot-sources the uploaded chunk script and calls Get-PerformanceDataChunk with six
            // positional arguments. The logs root is inserted raw and caller values are escaped;
            // fromDateUtcBinary is the DateTime.ToBinary string produced by the endpoint.
            var psCommand = $@"
$scriptPath = ""{GetScriptFilePathRemote(PsScriptGetPerformanceChunk)}""
. $scriptPath
$commandResult = Get-PerformanceDataChunk ""{EscapePsString(fromDateUtcBinary)}"" ""{_clientPerformanceLogsRoot}"" ""{EscapePsString(performanceCounterFileTemplate)}"" ""{EscapePsString(pathToDownload)}"" ""{EscapePsString(authToDownloadPath.Login)}"" ""{EscapePsString(authToDownloadPath.Password)}"" ";

            // Requests CredSSP and lists the download password among the replaceable values given
            // to Execute.
            string commandResult = ExecuteRemotePsCommand(psCommand, true, new List<string> { authToDownloadPath.Password });
            string uploadedFiles;
             PerformanceDataChunkInfo dataChunk;
            // Output is expected to be JSON with an UploadedFiles string. If deserialization
            // throws or yields null, the catch uses the raw output as the file list and reinstalls
            // the remote scripts.
            try
            {
                dataChunk = Newtonsoft.Json.JsonConvert.DeserializeObject<PerformanceDataChunkInfo>(commandResult);
                uploadedFiles = dataChunk.UploadedFiles;
            }
            catch
            {
                // Something went wrong. Need to update scripts
                uploadedFiles = commandResult;
                ReinstallPerformanceLog();
            }

            // The list is comma-separated, so "a.csv,b.csv" yields two entries, each passed
            // through TextHelper.RemoveAllRN. Empty or null output returns null rather than an
            // empty list; the endpoint passes that on, and the pipeline logs it as no data.
            return string.IsNullOrEmpty(uploadedFiles) ?
                null : new List<DtoPerformanceLogUpdateInfo>(uploadedFiles.Split(',').Select(file =>
                    new DtoPerformanceLogUpdateInfo
                    {
                        LogResource = TextHelper.RemoveAllRN(file)
                    }));
        }

        public virtual DtoPerformanceDataCollectorSetInfo InstallCollectorSet(
            string xmlConfigurationData,
            string dataCollectorSetName)
        {
            // Prefixes the config file name with the host IP when HostId has one, else with its
            // name: host srv1 with no IP and set Perf give srv1-Perf.config.xml.
            string configName = (_hostId.Ip?.ToString() ?? _hostId.Name) + "-" + dataCollectorSetName + ".config.xml";
            string tmpConfigPath = Path.Combine(GetConfigFolderLocal(), configName);

            // Closing the writer at the end of the using block makes the file complete before
            // Upload reads it; the local copy is deleted only after Upload returns.
            using (var file = new StreamWriter(tmpConfigPath))
            {
                file.WriteLine(xmlConfigurationData);
            }

            GetPsInstance().Upload(tmpConfigPath, GetConfigFolderRemoteAsExpression(), configName);

            File.Delete(tmpConfigPath);

            var psCommand = $@"
$scriptPath = ""{GetScriptFilePathRemote(PsScriptFileInstallCollector)}""
. $scriptPath
$commandResult = InstallCollector ""{EscapePsString(dataCollectorSetName)}"" ""{GetConfigFolderRemote().TrimEnd('\\')}"" ""{EscapePsString(configName)}"" ";

            // An empty result, including a failure swallowed by ExecuteRemotePsCommand, returns
            // null without a restart; otherwise the JSON is parsed before the set is restarted.
            string commandResult = ExecuteRemotePsCommand(psCommand);
            if (string.IsNullOrEmpty(commandResult))
            {
                return null;
            }

            DtoPerformanceDataCollectorSetInfo result = JsonSerializationHelper.FromJson<DtoPerformanceDataCollectorSetInfo>(TextHelper.RemoveAllRN(commandResult));
            RestartDataCollecting(dataCollectorSetName);
            return result;
        }

        public virtual void DeleteCollectorSet(string dataCollectorSetName)
        {
            ExecuteRemotePsCommand("logman delete \"" + EscapePsString(dataCollectorSetName) + "\" |Out-Null");
        }

        public virtual DtoPerformanceDataCollectorSetInfo GetCollectorSet(string dataCollectorSetName)
        {
            // Queries the set by name through the Pla.DataCollectorSet COM object; when Status
            // stays null, $commandResult is set empty, which becomes null below. Otherwise a
            // hashtable whose keys match the DTO properties is converted to JSON, with Counters
            // taken from the Counter nodes of the set's XML.
            string psCommand = 

@"
$paramCollectorSet=""" + EscapePsString(dataCollectorSetName) + @"""
$datacollectorset=new-object -COM Pla.DataCollectorSet
$datacollectorset.Query($paramCollectorSet, """");
if ($datacollectorset.Status -eq $null)
{
$commandResult=""""
return
}
$oCollectorInfo= @{}
$oCollectorInfo.Status=$datacollectorset.Status
$oCollectorInfo.SerialNumber=$datacollectorset.SerialNumber
$counterfromxml = ([xml]($datacollectorset.Xml)).SelectNodes(""DataCollectorSet/PerformanceCounterDataCollector/Counter"")
$counters = New-Object System.Collections.ArrayList($null)
foreach($counter in $counterfromxml)
{
$counters.Add($counter.InnerText) | out-null
}
$oCollectorInfo.Counters = $counters
$retVal =ConvertTo-Json $oCollectorInfo
$commandResult=$retVal";

            string commandResult = ExecuteRemotePsCommand(psCommand);
            if (string.IsNullOrEmpty(commandResult))
            {
                return null;
            }
            return JsonSerializationHelper.FromJson<DtoPerformanceDataCollectorSetInfo>(TextHelper.RemoveAllRN(commandResult));
        }

        public virtual void StartDataCollecting(string dataCollectorSetName)
        {
            ExecuteRemotePsCommand("logman start \"" + EscapePsString(dataCollectorSetName) + "\" |Out-Null");
        }

        public virtual void StopDataCollecting(string dataCollectorSetName)
        {
            // The stop runs inside a PowerShell try/catch, so errors it raises do not reach the
            // caller.
            ExecuteRemotePsCommand("try{logman stop \"" + EscapePsString(dataCollectorSetName) + "\" |Out-Null}catch{}");
        }

        public virtual void RestartDataCollecting(string dataCollectorSetName)
        {
            // Stops and then starts the set in one script; the stop is wrapped in try/catch, so
            // the start still runs if stopping throws.
            string psCommand = $@"
try{{logman stop ""{EscapePsString(dataCollectorSetName)}"" |Out-Null}}catch{{}} 
logman start ""{EscapePsString(dataCollectorSetName)}"" |Out-Null 
";
            ExecuteRemotePsCommand(psCommand);
        }

        public void RemoveRemoteEventTask()
        {
            // Unregisters the task that AddRemoteEventTask registers under the same name and path,
            // then deletes a root-level task folder through the Schedule.Service COM object.
            var psCommand =
                @"Unregister-ScheduledTask -TaskName ""Restart-Performance-Collector-Set-If-Need"" -TaskPath '\StarStack\' -Confirm:$false
$scheduleObject = New-Object -ComObject schedule.service
$scheduleObject.connect()
$rootFolder = $scheduleObject.GetFolder(""\"")
$commandResult = $rootFolder.DeleteFolder(""LanroLia"",$null)
";

            ExecuteRemotePsCommand(psCommand);
        }

        public void RemovePerformanceLogs(string dataCollectorSetName)
        {
            // PowerShell does not expand %systemdrive%, so -replace substitutes $env:SystemDrive:
            // set Perf with system drive C: gives the wildcard C:\PerfLogs\Admin\Perf*.csv for
            // Remove-Item.
            var psCommand =
                "$paramPerfFileLogs =  \"%systemdrive%\\PerfLogs\\Admin\\" + EscapePsString(dataCollectorSetName) + @"*.csv"" -replace '%systemdrive%', $env:SystemDrive
$commandResult = Remove-Item $paramPerfFileLogs";

            ExecuteRemotePsCommand(psCommand);
        }

        /// <summary>
        /// Callers treat an empty string as no data or failure: any exception from creating the
        /// client or from Execute is logged and becomes "". Non-empty output is stripped of leading
        /// and trailing CR and LF only.
        /// </summary>
        private string ExecuteRemotePsCommand(
            string psCommand,
            bool useCredSSP = false,
            List<string> replaceableValues = null)
        {
            string result;
            try
            {
                result = GetPsInstance().Execute(psCommand, useCredSSP, replaceableValues);
                if (!string.IsNullOrEmpty(result))
                {
                    result = result.Trim(new char[] { '\n', '\r' });
                }
            }
            catch (Exception e)
            {
                 _logger.Error($"Failed to execute the remote command on node [Name:'{_hostId.Ip?.ToString() ?? _hostId.Name}']. Error ('{e.Message}') ");
                 result = "";
            }

            return result;
        }

        private PowerShellClient GetPsInstance()
        {
            // A new client is built per call, so no session is held in fields between operations.
            return new PowerShellClient(_hostId, _hostAuthData, 300);
        }

        private bool UpdateRemoteScripts()
        {
            // Each listed name must match at most one manifest resource: SingleOrDefault throws on
            // several matches, outside the try below, while a missing match is logged and skipped.
            foreach (var file in _performanceScriptFiles)
            {
                var resourceFilePath = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames().SingleOrDefault(x => x.EndsWith(file));
                if (string.IsNullOrEmpty(resourceFilePath))
                {
                    _logger.Error("Performance script file [Name:'" + file + "'] not found in scripts folder.");
                }
                else
                {
                    try
                    {
                        // Open embedded resource to temp local file 
                        var tempFilePath = Path.Combine(GetConfigFolderLocal(), Path.GetTempFileName());
                        // Path.GetTempFileName already returns an absolute path, so Path.Combine
                        // returns it unchanged; the empty file it creates is overwritten by
                        // FileMode.Create.
                        using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceFilePath))
                        using (var outputFile = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
                        {
                            resourceStream.CopyTo(outputFile);
                        }

                        // Uploaded under the resource's short name, not the temp name, so the
                        // paths built by GetScriptFilePathRemote resolve.
                        GetPsInstance().Upload(tempFilePath, GetScriptsPathRemoteAsExpression(), file);
                        File.Delete(tempFilePath);
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Failed to update performance scripts on node [Name:'{_hostId.Ip?.ToString() ?? _hostId.Name}']. Error ('{e.Message}') ");
                    }
                }
            }

            // Returns true whatever happened to each file; failures are only logged.
            return true;
        }

        string GetScriptsPathRemoteAsExpression()
        {
            return string.Format(_performanceTempFolderRemoteAsExp, _performanceScriptsFolderRemote);
        }

        string GetScriptFilePathRemote(string scriptFileName)
        {
            return string.Format(_performanceTempFolderRemote, _performanceScriptsFolderRemote + scriptFileName);
        }

        string GetConfigFolderRemote()
        {
            return string.Format(_performanceTempFolderRemote, _performanceConfigFolderRemote);
        }

        string GetConfigFolderRemoteAsExpression()
        {
            return string.Format(_performanceTempFolderRemoteAsExp, _performanceConfigFolderRemote);
        }

        string GetConfigFolderLocal()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Escapes a value so that it is taken literally inside a double-quoted PowerShell string
        /// </summary>
        static string EscapePsString(string value)
        {
            // Backticks are doubled first so that escapes added by the later replacements are not
            // doubled again: a$b"c becomes a`$b`"c. Typographic quotes are escaped too, because
            // PowerShell also treats them as string delimiters; null input returns null.
            return value?
                .Replace("`", "``")
                .Replace("$", "`$")
                .Replace("\"", "`\"")
                .Replace("\u201C", "`\u201C")
                .Replace("\u201D", "`\u201D")
                .Replace("\u201E", "`\u201E");
        }

        void AddRemoteEventTask()
        {
            // Reads the task XML from the remote scripts folder, so UpdateRemoteScripts must have
            // uploaded it first. The host's own login and password become the task user, and the
            // password is listed as a replaceable value.
            var psCommand = $@"$commandResult = Register-ScheduledTask -Xml (get-content ""{GetScriptFilePathRemote(XmlRestartPerformanceCollectorEventTask)}"" | out-string) -TaskName ""Restart-Performance-Collector-Set-If-Need"" -TaskPath \StarStack -User ""{EscapePsString(_hostAuthData.Login)}"" -Password ""{EscapePsString(_hostAuthData.Password)}"" -Force";

            ExecuteRemotePsCommand(psCommand, false, new List<string> { _hostAuthData.Password });
        }

        void UploadRestartPerformanceCollectorScript(string dataCollectorSetName)
        {
            try
            {
                // For lanrolia.perf this writes try{logman stop lanrolia.perf |Out-Null} catch{}
                // followed by logman start lanrolia.perf |Out-Null.
                var psCommand = $"try{{logman stop {dataCollectorSetName} |Out-Null}} catch{{}}\r\nlogman start {dataCollectorSetName} |Out-Null\r\n";
                var tmpConfigPath = Path.Combine(GetConfigFolderLocal(), Path.GetTempFileName());

                using (var file = new StreamWriter(tmpConfigPath))
                {
                    file.WriteLine(psCommand);
                }

                // Stored as RestartPerformanceCollector.ps1 beside the other scripts; a failure is
                // logged and not rethrown.
                GetPsInstance().Upload(tmpConfigPath, GetScriptsPathRemoteAsExpression(), PsRestartPerformanceCollector);
                File.Delete(tmpConfigPath);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to upload performance scripts on node [Name:'{_hostId.Ip?.ToString() ?? _hostId.Name}']. Error ('{e.Message}') ");
            }
        }

        void ReinstallPerformanceLog()
        {
            _logger.Debug($"Update performance log on node [Name:'{_hostId.Ip?.ToString() ?? _hostId.Name}']");
            // The uploaded task XML must exist before AddRemoteEventTask reads it, so the scripts
            // are uploaded first.
            UpdateRemoteScripts();
            AddRemoteEventTask();
            UploadRestartPerformanceCollectorScript(LanroLiaCfgName);
        }

        static NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
