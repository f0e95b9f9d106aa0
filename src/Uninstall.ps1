# Run by the Lanlador Cloud uninstall entry: undoes what the installer did for the current user.
# An item that is already gone is skipped.
foreach ($item in @(
    [IO.Path]::Combine([Environment]::GetFolderPath('DesktopDirectory'), 'Lanlador Cloud.lnk'),
    [IO.Path]::Combine([Environment]::GetFolderPath('Programs'), 'Lanlador Cloud.lnk'),
    'HKCU:\Software\Microsoft\Windows\CurrentVersion\Uninstall\LanladorCloud',
    $PSScriptRoot))
{
    if (Test-Path -LiteralPath $item) { Remove-Item -LiteralPath $item -Recurse -Force }
}
