# The bundled installer script in its plainest form: it reports the mode it runs in and its folder.
param([switch]$Preview, [switch]$UiPreview)
$mode = if ($Preview) { 'Preview' } elseif ($UiPreview) { 'UiPreview' } else { 'Install' }
Write-Output "Install.ps1: $mode in $PSScriptRoot"
