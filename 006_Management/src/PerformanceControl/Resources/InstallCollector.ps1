# Creates or updates a data collector set from its XML configuration and answers its state as JSON.
function InstallCollector([string]$name, [string]$configFolder, [string]$configName)
{
    $set = New-Object -COM Pla.DataCollectorSet
    $set.SetXml((Get-Content (Join-Path $configFolder $configName) | Out-String))
    $set.Commit($name, $null, 0x0003) | Out-Null
    $set.Query($name, $null)
    $counters = @(([xml]$set.Xml).SelectNodes("DataCollectorSet/PerformanceCounterDataCollector/Counter") | ForEach-Object { $_.InnerText })
    return ConvertTo-Json @{ Status = $set.Status; SerialNumber = $set.SerialNumber; Counters = $counters }
}
