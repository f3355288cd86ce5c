/*
 * Shows the client-settings dialog for one origin inside a fresh SignApp and reports the outcome
 * to the GUIProgram base. Run starts the app with AppStartup hooked to Startup; AppStartup runs
 * ClientSetting, records a null result or a cancellation, and shuts the app down. Run's finally
 * shuts it down as well, and its catch records any exception that escapes Run.
 */
using eSign.Core;
using System;
using eSign.Core.ClientSettings;
using eSign.Core.Signatures;

using eSign.UI;
using System.Windows;

namespace eSign.Server.ClientSettings
{
	internal class ClientSettingsProgram : GUIs.GUIProgram
	{
		readonly string _origin;
		public ClientSettingsProgram(string origin)
		{
			_origin = origin;
		}

		public override void Run()
		{
			SignApp eApp = null;
			try
			{
				eApp = new SignApp();
				eApp.Startup += AppStartup;
				eApp.Run();
			}
			catch (Exception ex)
			{
				SetException(ex);
			}
			finally
			{
				if (eApp is not null)
				{
					eApp.Shutdown();
					eApp = null;
				}
			}
		}

		private void AppStartup(object sender, StartupEventArgs e)
		{
			try
			{
				ClientSetting();
				SetResult(null);
			}
			catch (OperationCanceledException)
			{
				SetCanceled();
			}

			// Without this shutdown app.Run would keep the message loop alive when no window opened
			// (no schema for the origin) and Run would never return.
			if (sender is SignApp app)
			{
				app.Shutdown();
			}
		}

		private void ClientSetting()
		{
			var stMgr = ClientSettingsManager.Default;
			var schema = stMgr.GetSchema(_origin);
			// With no schema for this origin, nothing is shown, and AppStartup still records a
			// null result.
			if (schema is null) return;

			var settings = stMgr.GetSettings(_origin);

			var appearances = SignatureAppearanceStore.OpenStore(Helper.GetSignatureDir(), false);
			var dialog = new ClientSettingsWindow(schema, settings, appearances.Items, true);
			if (dialog.ShowDialog() == true)
			{
				var result = dialog.Result;
				stMgr.SaveSettings(schema.Origin, result);
			}
		}
	}
}
