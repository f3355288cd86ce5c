@echo off
rem Exit code 0 when the eSign native-messaging host is registered with Chrome, 1 when not.
reg query "HKCU\Software\Google\Chrome\NativeMessagingHosts\alralia.esign.v2" /ve >nul 2>&1
exit /b %errorlevel%
