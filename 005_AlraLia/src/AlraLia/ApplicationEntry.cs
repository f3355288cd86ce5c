using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using CommandLine;
using LibWS;
using LibUpdate;
using AlraLia.CLI;
using LibESign;
using LibESign.Certificates;
using AlraLia.Signatures;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace AlraLia
{
	static class ApplicationEntry
	{
		//Thu muc chua chu ky
		internal const string SignatureStoreLocation = @"\Daldaza JSC\VelviDor\sgns";
		
		/// <summary>
		/// param to get update xml file
		/// </summary>
		private const string _upgragePath = "https://updates.example/download/esign/v1.1/update/nextver.xml";
		
        /// <summary>
		/// local ip address
		/// </summary>
		public const string LOCAL_IP = "127.0.0.1";
		/// <summary>
		/// server, client port number
		/// </summary>
		public const int PORT_NUMBER = 7802;
		
        //show UI protocol string
        private const string PR_SHOW_UI = "ui";
			
		/// <summary>
		/// Exit codes returned from Main; every verb branch except the signer returns STS_SUCCESS,
		/// and the catch block returns STS_ERROR.
		/// </summary>
		private const int STS_SUCCESS = 0;
		private const int STS_ERROR = 1;
		
		/// <summary>
		/// The Win32 value -1 makes AttachConsole use the parent's console, so Console.WriteLine
		/// output reaches the terminal that launched the program.
		/// </summary>
		private const int ATTACH_PARENT_PROCESS = -1;

		#region Fields

		/// <summary>
		/// WPF application whose Run loop keeps the background mode alive; mnExit_Click shuts it
		/// down.
		/// </summary>
		private static App						_app;
		private static NotifyIcon				ni;
		/// <summary>
		/// Child process showing the UI, kept so RunUIProcess can bring an existing window forward
		/// instead of starting a second one.
		/// </summary>
		private static Process					_uiProcess;
		private static LibWS.WSServer			_server;
		/// <summary>
		/// Single settings window reused across menu clicks and reset to null by sw_Closed.
		/// </summary>
		private static SettingsWindow			sw;
		
		#endregion
		
		#region DLL IMPORT
		
		[DllImport("kernel32.dll", EntryPoint = "AttachConsole")]
        private static extern bool AttachConsole(int dwProcessId);
		
		#endregion
		
		[STAThread]
		public static int Main(string[] args)
		{
            // The return value is ignored, so when there is no parent console the console output
            // simply goes nowhere.
            AttachConsole(ATTACH_PARENT_PROCESS);

            try
            {
                return Parser.Default.ParseArguments<ShowUIOptions, RunBGThreadOptions, SignOptions, SettingsOptions>(args)
                .MapResult(
                    (ShowUIOptions opts) => { StartUiThread(); return STS_SUCCESS; },
                    (RunBGThreadOptions opts) =>
                    {
                        // Probing the port first keeps a second background instance from starting
                        // a second server; it just exits with success.
                        if (IsServerRunning()) return STS_SUCCESS;

                        StartBgThread();

                        return STS_SUCCESS;
                    },
                    (SignOptions opts) => { return CMD_QuickSign(opts); },
                    (SettingsOptions opts) => { return CMD_Settings(opts); },
                    (errs) => {
                        // If a server answers the ui request, it shows the UI and this process
                        // ends. If not, the UI starts as a child process and this process stays on
                        // as the server, because StartBgThread blocks in _app.Run.
                        if (!SendRequestShowUI()) {
                            RunUIProcess();
                            StartBgThread();    
                        }

                        return STS_SUCCESS; }
                );
            }
            catch (Exception ex)
            {
                // Any unhandled exception is logged and reported in a message box, and the process
                // exits with STS_ERROR.
                Log.Write(ex.ToString());
                System.Windows.Forms.MessageBox.Show("Có lỗi nghiêm trọng xảy ra với eSign.");

                return STS_ERROR;
            }
		}
		
		/// <summary>
		/// Success means a connection opened and a reply arrived. Any exception, such as a refused
		/// connection when nothing listens, counts as no server.
		/// </summary>
		private static bool IsServerRunning()
		{
			try
			{
				WSClient client = new WSClient(LOCAL_IP, PORT_NUMBER);
				
				client.Connect();
				
				client.ReceiveData();
				
				client.Close();
				
				return true;
			}
			catch
			{
				return false;
			}
		}
		
		/// <summary>
		/// Same probe as IsServerRunning, but it names the ui protocol, so a running server raises
		/// ShowUI and starts or focuses its UI process.
		/// </summary>
		private static bool SendRequestShowUI()
		{
			try
			{
				WSClient client = new WSClient(LOCAL_IP, PORT_NUMBER, PR_SHOW_UI);
				
				client.Connect();
				
				client.ReceiveData();
				
				client.Close();
				
				return true;
			}
			catch
			{
				return false;
			}
		}

		private static void StartUI()
		{
			App app = new App();
			app.InitializeComponent();
            app.Run(new MainWindow());
		}
		
		/// <summary>
		/// WPF needs an STA thread. Main returns right after Start, but the thread is a foreground
		/// thread, so the process keeps running until the window closes.
		/// </summary>
		private static void StartUiThread()
		{
			Thread uiThread;
			
			uiThread = new Thread(StartUI);
			uiThread.SetApartmentState(ApartmentState.STA);
			uiThread.Start();
		}
		
		private static string getUpdateUrl(string version)
		{
			return string.Format(_upgragePath, version);
		}
		
		private static void CheckForUpdate()
		{
			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			string url = getUpdateUrl(version);
			
			AutoUpdater.CurrentCulture = new System.Globalization.CultureInfo("vi");
			
			AutoUpdater.Start(url);
		}

		/// <summary>
		/// The order matters: the tray icon and protocols are set up first, then the server starts,
		/// then _app.Run blocks and pumps messages for the tray menu until Shutdown raises Exit,
		/// which triggers the cleanup.
		/// </summary>
		private static void StartBgThread()
		{
			if(Properties.Settings.Default.AutoUpdate)
				CheckForUpdate();
			
			Console.WriteLine("Starting background task.");
			
			ni = new NotifyIcon();
			ni.Icon = Properties.Resources.Icon;
			ni.DoubleClick += mnShowUi_Click;

			ContextMenu mainMenu = new ContextMenu();
			MenuItem mnShowUi = new MenuItem();
			MenuItem mnExit = new MenuItem();
			
			mnShowUi.Text = "&Bảng điều khiển";
			mnShowUi.Click += mnShowUi_Click;
			mainMenu.MenuItems.Add(mnShowUi);
			
			mainMenu.MenuItems.Add("-");
			
			mnExit.Text = "&Thoát";
			mnExit.Click += mnExit_Click;
			mainMenu.MenuItems.Add(mnExit);

			ni.ContextMenu = mainMenu;
			ni.Visible = true;

			_server = new WSServer(LOCAL_IP, PORT_NUMBER);
			// The name "sign" matches the protocol registered below.
			_server.DefaultProtocol = "sign";
			
			_server.PreProcess += _server_PreProcess;
			
			// RegisterProtocol returns the server, so the calls chain. Each factory call builds a
			// new protocol object and attaches the static handlers to it.
			_server.RegisterProtocol(PR_SHOW_UI, () =>
			                         {
			                         	ShowUIProtocol protocol = new ShowUIProtocol();
			                         	protocol.ShowUI += showUiPro_ShowUI;
			                         	
			                         	return protocol;
			                         })
				.RegisterProtocol("sign", () =>
				                  {
				                  	DigitalSignProtocol protocol = new DigitalSignProtocol();
								
									protocol.RequestSignature += signPro_RequestSignature;
									protocol.RequestSignaturePlacement += signPro_RequestSignaturePlacement;
									protocol.ConvertError += signPro_ConvertError;
								
									return protocol;
				                  })
				.RegisterProtocol("getcert", () =>
				                  {
				                  	return new AlraLia.Protocols.GetCertificateProtocol();
				                  });
			
			Console.WriteLine("Started background task.");
			
			_server.Start();

			_app = new App();
			_app.Exit += Application_ApplicationExit;
			_app.Run();
		}

		private static int CMD_QuickSign(SignOptions options)
		{
			CLISigner signer = new CLISigner();
			
			return signer.Sign(options);
		}
		
		private static int CMD_Settings(SettingsOptions opts)
		{
			// The signature store lives in My Documents plus SignatureStoreLocation. A Tab value
			// other than "signatures" or "sn_placement" leaves the window's default section.
			SettingsWindow sw = new SettingsWindow(Win32Helper.GetMydocumentsFolder() + ApplicationEntry.SignatureStoreLocation);
			
			//Nếu cần mở tab cụ thể
			if(opts.Tab != null)
			{
				switch(opts.Tab)
				{
					case "signatures":
						sw.SettingSection = SettingsSection.SignatureManagement;
						break;
					case "sn_placement":
						sw.SettingSection = SettingsSection.SignaturePlacement;
						break;
				}
			}
			
			App app = new App();
			app.InitializeComponent();
			
			return app.Run(sw);
		}

		private static void signPro_ConvertError(object sender, FileConvertEventArg e)
		{
			// Choosing Yes sets e.Continue; choosing No leaves e untouched.
			if(MessageBox.Show("Không thể chuyển đổi định dạng. Tiếp tục ký?", "Lỗi chuyển đổi định dạng",
			                   MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				e.Continue = true;
			}
		}

		private static void mnSettings_Click(object sender, EventArgs e)
		{
			if(sw == null)
			{
				sw = new SettingsWindow(Win32Helper.GetMydocumentsFolder() + ApplicationEntry.SignatureStoreLocation);
				
				sw.Closed += sw_Closed;
				// Lets the modeless WPF window receive keyboard input while the Windows Forms tray
				// components share the thread.
				ElementHost.EnableModelessKeyboardInterop(sw);
				
				sw.Show();
			}
			
			sw.Activate();
			sw.Focus();
		}

		private static void sw_Closed(object sender, EventArgs e)
		{
			sw = null;
		}

		private static void mnSignMan_Click(object sender, EventArgs e)
		{
            SignatureManagerWindow sig = new SignatureManagerWindow(Win32Helper.GetMydocumentsFolder() + ApplicationEntry.SignatureStoreLocation);
            ElementHost.EnableModelessKeyboardInterop(sig);

            sig.Show();
		}

		/// <summary>
		/// A default appearance in the store is used without any prompt. Otherwise the selector
		/// dialog decides. A false or null dialog result, or any exception, sets e.Cancel.
		/// </summary>
		private static void signPro_RequestSignature(object sender, RequestSignatureEventArgs e)
		{
			string store = Win32Helper.GetMydocumentsFolder() + ApplicationEntry.SignatureStoreLocation;
			SignatureAppearanceStore sas = SignatureAppearanceStore.OpenStore(store);
			SignatureAppearance sa = sas.GetDefault();

			if (sa != null)
			{
                e.Signature = sa.GetSignature();
                return;
			}
			
			using (SignatureSelectorDialog ss = new SignatureSelectorDialog(store))
			{
				try
				{
				    if (ss.ShowDialog() == true)
				        e.Signature = ss.Signature.GetSignature();
				    else
				        e.Cancel = true;
				}
				catch
				{
					e.Cancel = true;
					ss.Close();
				}
			}
		}
		
		private static void signPro_RequestSignaturePlacement(object sender, RequestSignaturePlacementEventArgs e)
		{
			string store = Win32Helper.GetMydocumentsFolder() + ApplicationEntry.SignatureStoreLocation;
			AlraLia.Signatures.SignatureAppearanceStore storeObj = AlraLia.Signatures.SignatureAppearanceStore.OpenStore(store);

			// The placement dialog opens when the store asks for placement at signing time or the
			// request forces the UI. Otherwise the stored placement is used as is.
			if(storeObj.SignaturePlacement.PlaceInTime || e.ForceShowUI)
			{
				SignaturePlacementWindow form = new SignaturePlacementWindow(storeObj, e.InputFile)
				{
					Signature = e.Signature,
					SignatureData = e.SignatureData,
					SignatureOptions = e.SignatureOptions
				};

				if(form.ShowDialog() == true)
				{
					e.placement = form.SignaturePlacement;
				}
				else
				{
					e.Cancel = true;
				}
			}
			else
			{
				e.placement = storeObj.SignaturePlacement;
			}
		}
		
		private static void _server_PreProcess(WSServer server, PreProcessEventArgs e)
		{
			LoadOrUpdateConfig();
		}

		private static void LoadOrUpdateConfig()
		{

		}

		private static void showUiPro_ShowUI(IProtocol senser, ProtocolEventArgs e)
		{
			RunUIProcess();
		}

		/// <summary>
		/// If the child UI process is still alive, its main window is flashed and sent a message.
		/// If not, this same executable is started again with "--ui", and the new process replaces
		/// _uiProcess.
		/// </summary>
		private static void RunUIProcess()
		{
			if(_uiProcess != null && !_uiProcess.HasExited)
			{
				Win32Helper.FlashWindow(_uiProcess.MainWindowHandle, true);
				Win32Helper.SendMessage(_uiProcess.MainWindowHandle, 7, 1, null);
			}
			else
			{
				_uiProcess = new Process();
				_uiProcess.StartInfo = new ProcessStartInfo(Win32Helper.GetAssemblyLocation(), "--ui");
				
				_uiProcess.Start();
			}
		}
		
		private static void StartBackgroundThread()
		{
		}

		private static void mnShowUi_Click(object sender, EventArgs e)
		{
			RunUIProcess();
		}

		/// <summary>
		/// Hiding the tray icon before exit removes it from the notification area. The server is
		/// stopped only if StartBgThread created one.
		/// </summary>
		private static void Application_ApplicationExit(object sender, EventArgs e)
		{
			ni.Visible = false;
			
			if(_server != null)
				_server.Stop();
		}

		private static void mnExit_Click(object sender, EventArgs e)
		{
			// Shutdown raises Exit, which runs Application_ApplicationExit and lets _app.Run in
			// StartBgThread return.
			_app.Shutdown();
		}
	}
}
