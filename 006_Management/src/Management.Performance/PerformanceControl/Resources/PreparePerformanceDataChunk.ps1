# Copies the CSV performance logs written since a time into the share as {host}@{log}#{first}-{last}.csv and answers their names as JSON.
function Get-PerformanceDataChunk([string]$fromDateUtcBinary, [string]$logsRoot, [string]$fileTemplate, [string]$destination, [string]$login, [string]$password)
{
    $fromUtc = [DateTime]::FromBinary([long]$fromDateUtcBinary)
    $root = $logsRoot -replace '%systemdrive%', $env:SystemDrive
    $credential = New-Object System.Management.Automation.PSCredential($login, (ConvertTo-SecureString $password -AsPlainText -Force))
    New-PSDrive -Name LanroLiaPerf -PSProvider FileSystem -Root $destination -Credential $credential | Out-Null
    $files = @()
    foreach ($log in (Get-ChildItem -Path $root -Filter "$fileTemplate*.csv" | Where-Object { $_.LastWriteTimeUtc -gt $fromUtc } | Sort-Object LastWriteTimeUtc))
    {
        $name = "{0}@{1}#{2:yyyyMMddHHmmss}-{3:yyyyMMddHHmmss}.csv" -f $env:COMPUTERNAME, $log.BaseName, $log.CreationTimeUtc, $log.LastWriteTimeUtc
        Copy-Item $log.FullName "LanroLiaPerf:\$name" -Force
        $files += $name
    }
    Remove-PSDrive LanroLiaPerf
    return ConvertTo-Json @{ UploadedFiles = ($files -join ',') }
}
