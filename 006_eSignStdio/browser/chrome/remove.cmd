@echo off
rem Unregisters the eSign native-messaging host from Chrome for the current user.
reg delete "HKCU\Software\Google\Chrome\NativeMessagingHosts\alralia.esign.v2" /f >nul
exit /b %errorlevel%
