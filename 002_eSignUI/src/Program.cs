using System;
using System.Windows;

namespace eSign.UI
{
    /// <summary>
    /// Launch program dispatcher
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Main method of the program
        /// </summary>
        /// <param name="args">Parameters</param>
        public static void Run(string verb, string[] args)
        {
            var current = AppDomain.CurrentDomain;

            // The new domain shares this domain's base directory, so the same assemblies resolve
            // there.
            var setup = new AppDomainSetup()
            {
                ApplicationBase = current.BaseDirectory,
            };

            // Null security info gives the new domain the current domain's evidence.
            var appDomain = AppDomain.CreateDomain("eSign UI",
                    null // Security info
                    , setup
                );

            eSign.Core.Helper.ForwardEntryAssembly(appDomain);

            // creates a new instance of MainUIProgram inside the new AppDomain  
            var type = typeof(MainUIProgram);
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.CreateInstance;  
            // MainUIProgram is Serializable rather than MarshalByRefObject. Unwrapping therefore
            // copies it into this domain, and DoCallBack serializes it back, so Run executes
            // inside the new domain.
            var program = (MainUIProgram)appDomain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName,
                                false, flags, null, new object[] { args }, System.Globalization.CultureInfo.CurrentCulture, null);

            // now run MainUIPorgram.Run in the new domain  
            appDomain.DoCallBack(program.Run);
        }
    }

    /// <summary>
    /// UI Program executor
    /// </summary>
    [Serializable]
    class MainUIProgram
    {
        private readonly string[] _args;
        
        /// <summary>
        /// Creates new instance of ui program
        /// </summary>
        /// <param name="args">Parameters</param>
        public MainUIProgram(string[] args)
        {
            _args = args;
        }

        /// <summary>
        /// Runs the program
        /// </summary>
        public void Run()
        {
            try
            {
                var app = new SignApp()
                {
                    ShutdownMode = ShutdownMode.OnMainWindowClose,
                    MainWindow = new MainWindow(),
                };

                app.Run(app.MainWindow);
            }
            catch (Exception ex)
            {
                // Exceptions from the UI are logged here and not rethrown to the caller of
                // Program.Run.
                Core.Log.Logger.Fatal(ex, ex.Message);
            }
        }
    }
}
