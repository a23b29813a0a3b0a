@echo off
rem Run by the installer (ProjectInstaller) before the service is installed: turns off Data
rem Execution Prevention for the service program beside this script.
reg add "HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers" /v "%~dp0SOLMEVIKWindowsService.exe" /t REG_SZ /d "DisableNXShowUI" /f
