/*
 * Hosts a local WebSocket endpoint on the loopback address, shows a tray icon and runs a Windows
 * Forms message loop until asked to exit, then may relaunch itself. Run holds a single global
 * instance, routes Fleck logging into the core logger, builds the service and controller
 * containers, and starts the server with SocketStart as the per-connection setup. Each connection
 * gets its own controller container and MessageHandler. Text messages go to the handler, and
 * binary frames fill an upload stream that belongs to the latest message and is announced by a
 * four-byte length frame. A timer and the tray menu call ExitApp, which sets flags shared with the
 * close handler, so the loop ends only when no connections remain; Run then reads those flags to
 * build the restart command line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.IO;

using Fleck;

using eSign.Core;
using eSign.Core.Helpers;
using eSign.Server;
using eSign.Server.Abstraction;
using eSign.Server.Extensions;
using eSign.Server.Infrastructures;
using eSign.Components.Properties;
using System.Threading.Tasks;
using LogLevel = Fleck.LogLevel;
using ClientInfo = eSign.Server.Abstraction.ClientInfo;

namespace eSign.WS
{
    public static class Program
    {
        #region :: ATTRIBUTES ::
        /// <summary>
        /// Guards the connectionCount increments and decrements made from socket callbacks.
        /// </summary>
        private static readonly object cnnCountLock = new object();
        /// <summary>
        /// Serializes ExitApp's writes of the exit and restart flags.
        /// </summary>
        private static readonly object exitLock = new object();

        /// <summary>
        /// Close code sent when SecurityFilter rejects an origin; it lies in the 4000–4999 range
        /// that the WebSocket protocol leaves to applications.
        /// </summary>
        private const int CODE_FORBIDDEN = 4003;
        /// <summary>
        /// Added on relaunch after a major or minor update; Run treats it as implying --no-alert
        /// and shows the update balloon instead.
        /// </summary>
        private const string CMD_ALERT_UPDATED = "--notif-updated";

        /// <summary>
        /// The version timer first fires 300000 ms, that is 5 minutes, after startup.
        /// </summary>
        private const int UPDATE_DELAY = 5 * 60 * 1000;
        /// <summary>
        /// Used both as the timer period of 60 s and as the balloon tip timeout.
        /// </summary>
        private const int UPDATE_DURATION = 60 * 1000;

        private static NotifyIcon notifyIcon = null;

        private static ControllerContainerBuilder controllerBuilder = null;

        /// <summary>
        /// Counts sockets that passed OnOpen; a pending exit waits for this to reach zero.
        /// </summary>
        private static int connectionCount = 0;
        /// <summary>
        /// Set by ExitApp; OnClose reads it to finish a deferred exit, and Run reads the restart
        /// flags after the loop ends.
        /// </summary>
        private static bool exitPending = false;
        private static bool restartPending = false;
        private static bool restartAlert = false;
        private static bool restartNotifUpdated = false;

        /// <summary>
        /// Optional host description, registered as a service only when it is set before Run.
        /// </summary>
        public static HostInfo HostInfo { get; set; }
        #endregion

        #region :: APPLICATION ENTRY FUNCTION ::
        /// <summary>
        /// Returns at once when integration is disabled in settings or another instance holds the
        /// global handle; otherwise it blocks in Application.Run until Application.Exit, and verb
        /// is kept for the restart command.
        /// </summary>
        public static void Run(string verb, string[] args)
        {
            if (!Settings.WsIntegrationEnabled)
                return;

            using (SingleGlobalInstance sgi = new SingleGlobalInstance(1, "ws"))
            {
                // A second instance returns here without starting a server, so only one process
                // listens on the port.
                if (!sgi.HasHandle) return;

                using (WebSocketServer server = new WebSocketServer("ws://127.0.0.1:21521", true))
                {
                    // Lets Fleck restart the listener after a listen error instead of stopping.
                    server.RestartAfterListenError = true;
                    FleckLog.Level = LogLevel.Info;
                    // Maps Fleck levels onto the core logger; Info and any other level are logged
                    // without the exception.
                    FleckLog.LogAction = (level, message, ex) =>
                    {
                        switch (level)
                        {
                            case LogLevel.Debug:
                                Core.Log.Logger.Debug(ex, message);
                                break;
                            case LogLevel.Error:
                                Core.Log.Logger.Error(ex, message);
                                break;
                            case LogLevel.Warn:
                                Core.Log.Logger.Warning(ex, message);
                                break;
                            default:
                                Core.Log.Logger.Information(message);
                                break;
                        }
                    };

                    ServiceContainerBuilder serviceBuilder = new ServiceContainerBuilder();
                    // Kept static because SocketStart builds a fresh container from it for every
                    // connection.
                    controllerBuilder = new ControllerContainerBuilder(serviceBuilder);

                    RegisterServices(serviceBuilder);
                    RegisterControllers(controllerBuilder);

                    server.Start(SocketStart);

                    bool alertUpdated = args.Contains(CMD_ALERT_UPDATED);
                    // The update flag also suppresses the normal startup alert, since the balloon
                    // below takes its place.
                    bool noAlert = args.Contains("--no-alert") || alertUpdated;

                    // Must come before the balloon call, which needs notifyIcon to exist.
                    ShowNotifyIcon(noAlert);

                    if (alertUpdated)
                    {
                        string installedVersion = Helper.GetInstalledVersion();
                        notifyIcon.ShowBalloonTip(UPDATE_DURATION, null, $"eSign đã cập nhật thành công lên phiên bản {installedVersion}", ToolTipIcon.Info);
                    }

                    // Started after the icon exists, because its callback may call ExitApp.
                    StartObsoleteCheck();

                    // pump message to dispatch world interrop
                    Application.Run();
                    // Runs once the loop has ended, so the tray icon goes away before the server
                    // is disposed.
                    HideNotifyIcon();
                }
            }

            // Checked after both using blocks have disposed, so the global handle and the port are
            // free before the new process starts. With verb "ws": an update notice gives "ws
            // --notif-updated", a menu restart gives "ws" and a silent update restart gives "ws
            // --no-alert".
            if (restartPending)
            {
                List<string> restartStartCommands = new List<string>();

                if (!string.IsNullOrEmpty(verb))
                    restartStartCommands.Add(verb);

                if (restartNotifUpdated)
                    restartStartCommands.Add(CMD_ALERT_UPDATED);
                else if (!restartAlert)
                    restartStartCommands.Add("--no-alert");

                Helper.StartAppProcess(String.Join(" ", restartStartCommands));
            }
        }

        /// <summary>
        /// The closures share per-connection state: the handler, the controllers, the current
        /// upload stream and its counters. objLockHnd serializes open, close and message dispatch,
        /// and objLockBinstream guards the upload fields shared by OnMessage, its continuation and
        /// OnBinary.
        /// </summary>
        private static void SocketStart(IWebSocketConnection socket)
        {
            object objLockHnd = new object();
            IControllerContainer controllers = controllerBuilder.Build();
            MessageHandler handler = new MessageHandler(controllers, new ClientInfo
            {
                IPAddress = socket.ConnectionInfo.ClientIpAddress,
                Port = socket.ConnectionInfo.ClientPort,
                Origin = socket.ConnectionInfo.Origin == "null" ? null : socket.ConnectionInfo.Origin
            });

            object objLockBinstream = new object();
            ProducerConsumerStream binStream = null;
            uint binLen = 0;
            uint readLen = 0;

            // Reloaded for each connection, so settings changes apply to new connections.
            Settings.Reload();

            socket.OnOpen = () =>
            {
                lock (objLockHnd)
                {
                    // A rejected socket is closed with 4003 and returns before connectionCount is
                    // incremented.
                    if (!SecurityFilter(socket.ConnectionInfo.Origin))
                    {
                        socket.Close(CODE_FORBIDDEN);
                        return;
                    }

                    Core.Log.Logger.Debug("WebSocket Open!");
                }

                lock (cnnCountLock)
                {
                    connectionCount++;
                }
            };

            socket.OnClose = () =>
            {
                lock (objLockHnd)
                {
                    // The null checks and nulling make a second close a no-op for disposal.
                    if (handler != null)
                    {
                        handler.Dispose();
                        handler = null;
                    }

                    if (controllers != null)
                    {
                        controllers.Dispose();
                        controllers = null;
                    }
                }

                lock (cnnCountLock)
                {
                    connectionCount--;
                }

                // Finishes an exit that ExitApp deferred once the last connection closes.
                if (exitPending && connectionCount <= 0)
                    Application.Exit();

                // Forces a full collection one second later, off the close path.
                Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(t =>
                {
                    ReleaseMemory();
                });

                Core.Log.Logger.Debug("WebSocket Close!");
            };

            socket.OnError = (ex) =>
            {
                Core.Log.Logger.Error(ex, ex.Message);
            };

            // Each text message replaces the upload stream with a new one and resets the counters,
            // so binary frames that follow belong to this message; msgStream records which stream
            // this message owns.
            socket.OnMessage = async (message) =>
            {
                ProducerConsumerStream msgStream = null;
                Task processing;
                try
                {
                    lock (objLockHnd)
                    {
                        Core.Log.Logger.Debug("WebSocket message received.");

                        lock (objLockBinstream)
                        {
                            binStream = new ProducerConsumerStream(Int32.MaxValue);
                            binLen = 0;
                            readLen = 0;
                        }
                        msgStream = binStream;

                        // Dispatch starts inside objLockHnd, so it cannot overlap the handler
                        // disposal in OnClose; the continuation runs later, outside the lock.
                        processing = handler.ProcessMessage(message, binStream).ContinueWith(t =>
                        {
                            // Drops the upload stream only if no newer message has replaced it;
                            // the check is repeated inside the lock because another message may
                            // swap it in between.
                            if (binStream == msgStream) {
                                lock (objLockBinstream) {
                                    if (binStream == msgStream) {
                                        binStream.Dispose();
                                        binStream = null;
                                    }
                                }
                            }

                            // t.Result rethrows a fault from processing, which then reaches the
                            // catch through await processing.
                            var response = t.Result;
                            BinaryResult binResult = response.Data as BinaryResult;
                            // A binary reply is sent as the JSON result with the message in place
                            // of the data, then a 4-byte length frame, then the stream's bytes in
                            // frames of at most 4096. A 10000-byte stream goes out as 4096, 4096
                            // and 1808.
                            if (binResult != null)
                            {
                                var binResponse = Result<object>.OverrideData<object, object>(response, binResult.Message);
                                string resText = DataSerializer.Serialize(binResponse);
                                socket.Send(resText);

                                // The using disposes the result's stream once all of it has been
                                // sent.
                                using (Stream stream = binResult.BinaryStream)
                                {
                                    byte[] buffer = new byte[4096];
                                    // The length goes out as a uint in the same BitConverter form
                                    // that OnBinary reads back.
                                    socket.Send(BitConverter.GetBytes((uint)stream.Length));

                                    int count;
                                    while ((count = stream.Read(buffer, 0, 4096)) > 0)
                                    {
                                        byte[] data;
                                        // A full chunk sends the buffer itself; a shorter last
                                        // chunk is copied so that the frame carries exactly count
                                        // bytes.
                                        if (count == 4096)
                                            data = buffer;
                                        else
                                        {
                                            data = new byte[count];
                                            Array.Copy(buffer, data, count);
                                        }
                                        socket.Send(data);
                                    }
                                }
                            }
                            else
                            {
                                string resText = DataSerializer.Serialize(response);
                                socket.Send(resText);
                            }
                        });
                    }
                    // A fault of the reply's continuation reaches the catch below as well.
                    await processing;
                }
                catch (Exception ex)
                {
                    // Same ownership check as in the continuation: only the stream created for
                    // this message is disposed.
                    if (binStream != null && binStream == msgStream)
                    {
                        lock (objLockBinstream)
                        {
                            if (binStream != null && binStream == msgStream)
                            {
                                binStream.Dispose();
                                binStream = null;
                            }
                        }
                    }

                    // The exception is sent to the client as a serialized result, then logged.
                    string errText = DataSerializer.Serialize(Result<object>.FromException(ex));

                    await socket.Send(errText);
                    Core.Log.Logger.Error(ex, "Request handling error");
                }
            };

            // The first frame after a message is the 4-byte total length; later frames are
            // appended until readLen reaches it, and then the writer is closed so the reader sees
            // the end. For a length of 5000, frames of 4096 and 904 complete it on the second
            // frame.
            socket.OnBinary = (data) =>
            {
                // Quick check without the lock; it is repeated inside because a continuation or a
                // new message may clear or replace the stream.
                if (binStream == null) return;

                lock (objLockBinstream)
                {
                    if (binStream == null)
                        return;

                    if (binLen == 0)
                    {
                        // A zero length leaves binLen at 0, so the next frame is read as the
                        // length again.
                        binLen = BitConverter.ToUInt32(data, 0);
                        return;
                    }

                    binStream.Writer.Write(data, 0, data.Length);
                    readLen += (uint)data.Length;

                    if (readLen >= binLen)
                    {
                        binStream.Writer.Flush();
                        binStream.Writer.Close();

                        // Clearing the field marks the upload complete: later frames are ignored,
                        // and the continuation's identity check no longer disposes this stream.
                        binStream = null;
                    }
                }
            };
        }
        #endregion

        #region :: SECURITY FUNCTIONS ::
        /// <summary>
        /// Called from OnOpen with the raw origin; false makes OnOpen close the socket with
        /// CODE_FORBIDDEN.
        /// </summary>
        private static bool SecurityFilter(string origin)
        {
            return true;
        }
        #endregion

        #region :: APPLICATION HELPER FUNCTIONS ::
        private static void RegisterServices(ServiceContainerBuilder builder)
        {
            // Defaults are registered first, then HostInfo if it was set.
            builder.RegisterDefault();

            if (HostInfo != null)
                builder.Register(HostInfo);
        }

        private static void RegisterControllers(ControllerContainerBuilder builder)
        {
            builder.RegisterDefault();
        }

        private static void ShowNotifyIcon(bool noAlert)
        {
            // A double click and the first menu item both open the UI; the restart item asks for a
            // restart with the alert, and the exit item asks for no restart.
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = Resources.icoAppIcon;
            notifyIcon.Text = "eSign Integration Host";
            notifyIcon.DoubleClick += MnMainWindow_Click;

            ContextMenu menu = new ContextMenu();
            menu.MenuItems.Add(new MenuItem("Bảng điều khiển", MnMainWindow_Click));
            menu.MenuItems.Add("-");
            menu.MenuItems.Add(new MenuItem("Khởi động lại", (sender, e) => { ExitApp(restart: true, alert: true, notifUpdated: false); }));
            menu.MenuItems.Add(new MenuItem("Thoát", (sender, e) => { ExitApp(restart: false, alert: false, notifUpdated: false); }));
            notifyIcon.ContextMenu = menu;

            notifyIcon.Visible = true;
        }

        private static void HideNotifyIcon()
        {
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon = null;
            }
        }

        /// <summary>
        /// Brings an existing UI window, found by its title, to the front; otherwise launches the
        /// app with the ui verb.
        /// </summary>
        private static void MnMainWindow_Click(object sender, EventArgs e)
        {
            // ensure only 1 instance of eSign UI
            IntPtr hWnd = Win32Helper.FindWindow(null, "Daldaza eSign - Ký số");
            if (hWnd != IntPtr.Zero)
            {
                Win32Helper.FlashWindow(hWnd, true);
                Win32Helper.FocusToWindow(hWnd);
            }
            else // start new one
                Helper.StartAppProcess("ui");
        }

        private static void ReleaseMemory()
        {
            // Collect, wait for finalizers, then collect again, so objects released by finalizers
            // are reclaimed as well.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private static bool IsDisabled()
        {
            // Reloads settings first, so the timer sees changes made while the process runs.
            eSign.Core.Settings.Reload();
            return !eSign.Core.Settings.WsIntegrationEnabled;
        }

        /// <summary>
        /// Every 60 s after the 5-minute delay: if disabled, stop the timer, cancel any pending
        /// restart and exit; if a newer version is installed, stop the timer and restart. For 1.2.3
        /// to 1.3.0, a minor difference, the relaunch gets --notif-updated; for a patch difference
        /// it gets --no-alert.
        /// </summary>
        private static void StartObsoleteCheck()
        {
            string appVer = Helper.GetInstalledVersion();
            string updatedVer = null;

            AutoResetEvent resetEvent = new AutoResetEvent(false);
            // Declared before assignment so the callback can stop its own timer through Change.
            System.Threading.Timer updateTimer = null;

            updateTimer = new System.Threading.Timer(state =>
            {
                if (IsDisabled())
                {
                    updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    // Clearing restartPending makes Run skip the relaunch; ExitApp with restart
                    // false does not set it again.
                    if (restartPending)
                        restartPending = false;

                    ExitApp(restart: false, alert: false, notifUpdated: false);
                    return;
                }

                updatedVer = Helper.GetLatestInstalledVersion();
                if (Helper.VersionCompare(updatedVer, appVer) > 0)
                {
                    VersionDifference diff = Helper.VersionDiff(appVer, updatedVer);
                    updateTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    bool notifUpdate = diff == VersionDifference.Major || diff == VersionDifference.Minor;
                    ExitApp(restart: true, alert: false, notifUpdated: notifUpdate);
                }

            }, resetEvent, UPDATE_DELAY, UPDATE_DURATION);
        }

        /// <summary>
        /// Records the intent under exitLock and exits the loop at once when no connections are
        /// open; otherwise the last OnClose calls Application.Exit. The restart flags change only
        /// when restart is true, so a later plain exit keeps an earlier restart request.
        /// </summary>
        private static void ExitApp(bool restart, bool alert, bool notifUpdated)
        {
            lock (exitLock)
            {
                exitPending = true;
                if (restart)
                {
                    restartPending = true;
                    restartAlert = alert;
                    restartNotifUpdated = notifUpdated;
                }
            }

            if (connectionCount <= 0)
                Application.Exit();
        }
        #endregion
    }
}
