@echo off
rem Registers the eSign native-messaging host with Chrome for the current user: the registry
rem value names host.json beside this script. Exit code 0 on success.
reg add "HKCU\Software\Google\Chrome\NativeMessagingHosts\alralia.esign.v2" /ve /t REG_SZ /d "%~dp0host.json" /f >nul
exit /b %errorlevel%
