/*
 * Runs a GUI program of type T in a new AppDomain on its own STA thread and turns its outcome into
 * a Task. Start creates the domain, constructs T there and gets back a proxy, then subscribes a
 * local EventsCatcher to it. Inside the domain, a subclass's Run ends by calling SetResult,
 * SetCanceled or SetException, and each of these fires a named event. Start's handler maps that
 * event onto a TaskCompletionSource. Exceptions that cannot cross the domain boundary are replaced
 * with DelegateException first, and the task stays pending until one of these events arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Markup;
using eSign.Core;
using static eSign.Core.Log;

namespace eSign.Server.GUIs
{
    abstract class GUIProgram : EventsGenerators
    {
        public abstract void Run();

        public static Task<object> Start<T>(params object[] args) where T : GUIProgram
        {
            var source = new TaskCompletionSource<object>();
            var appDomain = AppDomain.CurrentDomain;
            var setup = new AppDomainSetup
            {
                ApplicationBase = appDomain.BaseDirectory
            };
            // The domain name carries the current tick count in hex, and the same value is used as
            // the thread's name.
            var domain = AppDomain.CreateDomain($"sign-ui-{DateTime.Now.Ticks:X}", securityInfo: null, setup);
            Helper.ForwardEntryAssembly(domain);
            var type = typeof(T);
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance;
            // The constructor is chosen by matching args against T's public instance constructors.
            // Because T derives from MarshalByRefObject, the returned object is a proxy, and Run
            // executes inside the new domain.
            T program = (T)domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName, false, flags, null, args, CultureInfo.CurrentCulture, null);
            var catcher = new EventsCatcher();
            catcher.Subscribe(program);
            catcher.EventReceived += (name, evtArgs) =>
            {
                // Event names other than these three are ignored and leave the task incomplete.
                switch (name)
                {
                    case "Success":
                        source.SetResult(evtArgs);
                        break;
                    case "Canceled":
                        source.SetCanceled();
                        break;
                    case "Faulted":
                        // A null payload or one that is not an Exception still faults the task,
                        // using a substitute exception.
                        var e = evtArgs as Exception ?? new InvalidOperationException("The signing UI reported a failure without an exception.");
                        Logger.Error(e, "Signing UI reported a failure.");
                        source.SetException(e);
                        break;
                }
            };
            domain.DomainUnload += Domain_DomainUnload;
            var thread = new Thread(() =>
            {
                program.Run();
            });
            thread.Name = domain.FriendlyName;
            // STA apartment state is required by WPF and COM-based UI, and it must be set before
            // Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Returns at once; the task completes only when the UI thread fires one of the mapped
            // events.
            return source.Task;
        }

        static void Domain_DomainUnload(object sender, EventArgs e)
        {
            sender = null;
            // Waits 500 ms after unload before forcing a collection.
            Task.Delay(TimeSpan.FromMilliseconds(500)).ContinueWith(t =>
            {
                ReleaseMemory();
            });
        }

        protected void SetResult(object res)
        {
            // BulkSignProgram's per-file errors cross the domain boundary too, so each one that
            // cannot is wrapped as in SetException; null entries (signed files) stay null.
            if (res is List<Exception> errors)
            {
                res = errors.ConvertAll(x => x == null || IsSerializable(x) ? x : new DelegateException(x));
            }
            FireEvent("Success", res);
        }

        protected void SetCanceled()
        {
            FireEvent("Canceled", null);
        }

        protected void SetException(Exception ex)
        {
            Logger.Error(ex, "GUI program {GuiProgramType} failed.", GetType().FullName);
            // Event arguments are serialized across the domain boundary, so a non-serializable
            // exception is wrapped before firing.
            var e = IsSerializable(ex) ? ex : new DelegateException(ex);
            FireEvent("Faulted", e);
        }

        protected static void ReleaseMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collection reclaims objects whose finalizers ran during the wait.
            GC.Collect();
        }

        static bool IsSerializable(object obj)
        {
            // An object counts as serializable only if its type is marked serializable and has the
            // (SerializationInfo, StreamingContext) constructor. XamlParseException is excluded,
            // and the check recurses down the InnerException chain. For example, a serializable
            // exception whose inner exception fails the check returns false.
            var type = obj.GetType();
            var serializable = type.IsSerializable;
            if (serializable && type.GetConstructor(new Type[] { typeof(SerializationInfo), typeof(StreamingContext) }) == null)
            {
                return false;
            }
            if (serializable && obj is XamlParseException)
            {
                return false;
            }
            // A non-serializable inner exception would fail the whole event as well.
            if (serializable && obj is Exception { InnerException: not null } ex)
            {
                return IsSerializable(ex.InnerException);
            }
            return serializable;
        }
    }
}
