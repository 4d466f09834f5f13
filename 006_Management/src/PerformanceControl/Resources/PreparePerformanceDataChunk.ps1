# Writes the rows of the CSV performance logs timed after a time, under their header line, into the share as {host}@{log}#{first}-{last}.csv and answers their names as JSON.
function Get-PerformanceDataChunk([string]$fromDateUtcBinary, [string]$logsRoot, [string]$fileTemplate, [string]$destination, [string]$login, [string]$password)
{
    $fromUtc = [DateTime]::FromBinary([long]$fromDateUtcBinary)
    $root = $logsRoot -replace '%systemdrive%', $env:SystemDrive
    $credential = New-Object System.Management.Automation.PSCredential($login, (ConvertTo-SecureString $password -AsPlainText -Force))
    New-PSDrive -Name LanroLiaPerf -PSProvider FileSystem -Root $destination -Credential $credential | Out-Null
    $rowTime = { [DateTime]::Parse($args[0].Split(',')[0].Trim('"'), [Globalization.CultureInfo]::InvariantCulture, [Globalization.DateTimeStyles]::AdjustToUniversal) }
    $files = @()
    foreach ($log in (Get-ChildItem -Path $root -Filter "$fileTemplate*.csv" | Sort-Object LastWriteTimeUtc))
    {
        $lines = @(Get-Content $log.FullName)
        $rows = @($lines | Select-Object -Skip 1 | Where-Object { $_ -and (& $rowTime $_) -gt $fromUtc })
        if ($rows.Count -eq 0) { continue }
        $name = "{0}@{1}#{2:yyyyMMddHHmmss}-{3:yyyyMMddHHmmss}.csv" -f $env:COMPUTERNAME, $log.BaseName, (& $rowTime $rows[0]), (& $rowTime $rows[-1])
        Set-Content -Path "LanroLiaPerf:\$name" -Value (@($lines[0]) + $rows)
        $files += $name
    }
    Remove-PSDrive LanroLiaPerf
    return ConvertTo-Json @{ UploadedFiles = ($files -join ',') }
}
