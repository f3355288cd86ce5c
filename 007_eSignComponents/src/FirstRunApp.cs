using System;
using System.Windows;

namespace eSign.Components
{
    /// <summary>
    /// The first-run welcome as an app of its own. The updater creates it in a fresh AppDomain
    /// (one WPF Application is allowed per domain) and runs Run there; the answer is left in that
    /// domain's data under "replace" as a bool: true when the user chose to replace the older
    /// edition, always false when askV1Usage is false.
    /// </summary>
    public class FirstRunApp : MarshalByRefObject
    {
        private readonly bool _askV1Usage;

        public FirstRunApp(bool askV1Usage)
        {
            _askV1Usage = askV1Usage;
        }

        /// <summary>
        /// Shows the welcome window and returns when it is closed. Must run on an STA thread.
        /// </summary>
        public void Run()
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var window = new FirstRunWindow(_askV1Usage);
            app.Run(window);
            AppDomain.CurrentDomain.SetData("replace", window.Replace);
        }
    }
}
