/*
 * Runs the first-run window in a separate AppDomain and returns the flag it leaves behind. Show
 * creates the domain on the current base directory and creates FirstRunApp there with the
 * askV1Usage flag. It runs the app's Run method synchronously through DoCallBack, reads the
 * "replace" value from the domain's data, then unloads the domain. The unload handler forces a
 * delayed garbage collection.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Policy;
using System.Threading.Tasks;
using eSign.Core;
using static eSign.Core.Log;

namespace eSign.Update
{
    /// <summary>
    /// Serializable because Domain_DomainUnload, an instance method, is subscribed to another
    /// domain's event, so this object must cross the domain boundary.
    /// </summary>
    [Serializable]
    public class Splash
    {
        public bool Show(bool askV1Usage)
        {
            var domain = AppDomain.CurrentDomain;

            var setup = new AppDomainSetup { ApplicationBase = domain.BaseDirectory };
            var newDomain = AppDomain.CreateDomain(nameof(eSign) + " first run", null, setup);

            newDomain.DomainUnload += Domain_DomainUnload;

            Helper.ForwardEntryAssembly(newDomain);

            // Use CreateInstanceAndUnwrap is much faster than AppDomainRun
            var pluginType = typeof(Components.FirstRunApp);
            var bindFlags = BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.Public;
            var plugin = (Components.FirstRunApp)newDomain.CreateInstanceAndUnwrap(pluginType.Assembly.FullName, pluginType.FullName, false, bindFlags, null, new object[] { askV1Usage }, CultureInfo.CurrentCulture, null);
            newDomain.DoCallBack(new CrossAppDomainDelegate(plugin.Run));

            // Unboxing to bool throws if the first-run app never stored "replace".
            var replace = (bool)newDomain.GetData("replace");

            // Unloading raises DomainUnload, whose handler schedules the collection a second
            // later.
            AppDomain.Unload(newDomain);

            return replace;
        }

        private void Domain_DomainUnload(object sender, EventArgs e)
        {
            sender = null;

            Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(_ =>
            {
                // Collect garbage to release plugin's Form
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            });
        }
    }
}
