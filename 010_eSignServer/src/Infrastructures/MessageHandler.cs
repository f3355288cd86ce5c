/*
 * Turns one JSON request into a call on a controller method and wraps the outcome in a Result.
 * ProcessMessage parses the text and reads the controller, action and data properties.
 * PerformAction then picks the controller and method, checks the license and builds the argument
 * array, and ProcessResult converts the returned task into success, error or cancellation.
 * Failures raised while choosing and invoking the action, including exceptions the action throws
 * synchronously, are thrown from ProcessMessage itself. Only the outcome of the returned task
 * becomes a Result.
 */
using eSign.Core;
using static eSign.Core.Log;
using eSign.Server.Abstraction;
using eSign.Server.Controllers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace eSign.Server.Infrastructures
{
    public class MessageHandler : IDisposable
    {
        /// <summary>
        /// Filled lazily by GetDefaultController and reused for later requests that carry no
        /// controller name.
        /// </summary>
        private DefaultController _defController;
        private readonly IControllerContainer _controllers;
        private readonly Abstraction.ClientInfo _client;

        public MessageHandler(IControllerContainer controllers, Abstraction.ClientInfo client = null)
        {
            _controllers = controllers;
            _client = client;
        }

        public Task<Result<object>> ProcessMessage(string message, IConsumerStreamProvider binProvider)
        {
            JToken command;
            try
            {
                command = JsonConvert.DeserializeObject<JToken>(message, DataSerializer.GetSettings());
            }
            catch(Exception ex)
            {
                throw new BadRequestException("Invalid JSON string", ex);
            }

            if (command.Type != JTokenType.Object)
            {
                throw new BadRequestException("Bad request");
            }

            var cmdObj = (JObject)command;
            var ctrlrProp = cmdObj.Property("controller");
            var actionProp = cmdObj.Property("action");
            var argsProp = cmdObj.Property("data");
            var ctrlrName = ctrlrProp?.Value.Value<string>();
            var action = actionProp?.Value.Value<string>();
            // The data property holds positional arguments as a JSON array; when the property is
            // missing this is null, and every JSON-bound parameter then gets its default.
            var actionArgs = (JArray)argsProp?.Value;

            var t = PerformAction(ctrlrName, action, actionArgs, binProvider);
            return ProcessResult(t);
        }

        private object GetDefaultController()
        {
            if(_defController == null)
            {
                _defController = _controllers.Resolve<DefaultController>();
            }

            return _defController;
        }

        private Task PerformAction(string ctrlrName, string actionName, JArray actionArgs, IConsumerStreamProvider binProvider)
        {
            // A null or empty controller name falls back to DefaultController; other names are
            // matched case-insensitively by the container.
            var ctrl = string.IsNullOrEmpty(ctrlrName) ? GetDefaultController() : _controllers.Resolve(ctrlrName);
            if (ctrl == null)
            {
                throw new BadRequestException("Unknown controller");
            }

            var type = ctrl.GetType();
            // Only public instance methods declared on the controller's own type are eligible,
            // matched ignoring case, and Dispose can never be called as an action.
            var method = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.Name != nameof(Dispose))
                .FirstOrDefault(x => string.Compare(x.Name, actionName, true) == 0);
            if (method == null)
            {
                throw new BadRequestException("Unknown action");
            }
            
            var lCheck = CheckLicense(ctrl, method);
            // Any status other than these three, such as NotRequired, lets the call proceed.
            switch (lCheck)
            {
                case LicenseStatus.Unlicensed:
                    throw new UnlicensedException("Unlicensed");
                case LicenseStatus.Expired:
                    throw new LicenseExpiredException("License expired");
                case LicenseStatus.Invalid:
                    throw new InvalidLicenseException("Invalid license");
            }

            var parameters = method.GetParameters();
            var argsArr = new object[parameters.Length];
            // Counts only JSON-bound parameters, so binary and origin parameters take no array
            // slots: for Foo(Stream s, string a, string b) with s marked FromBinary and data
            // ["x","y"], a gets "x" from slot 0 and b gets "y" from slot 1.
            int jsonIndex = 0;
            // Declared outside the loop so it can be disposed whether the call fails or finishes.
            Stream binStream = null;            
            for (int i = 0; i < parameters.Length; i++)
            {
                var param = parameters[i];
                var binAttr = param.GetCustomAttribute(typeof(Abstraction.FromBinaryAttribute));
                var origAttr = param.GetCustomAttribute(typeof(Abstraction.ClientOriginAttribute));
                if (binAttr != null)
                {
                    if (param.ParameterType != typeof(Stream))
                    {
                        throw new ArgumentException($"Parameter '{param.Name}' must be System.IO.Stream");
                    }
                    binStream = binProvider.GetReader();
                    argsArr[i] = binStream;
                }
                else if(origAttr != null)
                {
                    if (param.ParameterType != typeof(string))
                    {
                        throw new ArgumentException($"Parameter '{param.Name}' must be string");
                    }

                    argsArr[i] = _client?.Origin;
                }
                else
                {
                    argsArr[i] = TryGetParam(param.ParameterType, actionArgs, jsonIndex, out var o) ? o : GetDefault(param.ParameterType);
                    jsonIndex++;
                }
            }
            
            object retVal;
            try
            {
                retVal = method.Invoke(ctrl, argsArr);
            }
            catch(TargetInvocationException ex)
            {
                binStream?.Dispose();
                if (ex.InnerException == null)
                {
                    throw;
                }
                Logger.Error(ex.InnerException, "Error invoking action");
                // Unwraps the reflection wrapper so callers and the log see the exception raised
                // by the action itself.
                throw ex.InnerException;
            }
            catch
            {
                // Arguments that do not suit the parameters fail here, after the stream was opened.
                binStream?.Dispose();
                throw;
            }

            var task = retVal as Task;
            if (task != null)
            {                
                // For an asynchronous action the stream stays open until the task ends, whether it
                // succeeds or fails; the original task is returned, not this continuation.
                task.ContinueWith(t =>
                {
                    binStream?.Dispose();
                });
                return task;
            }

            // A synchronous return value is wrapped in a completed task so ProcessResult handles
            // both shapes alike.
            binStream?.Dispose();
            return Task.FromResult(retVal);
        }

        /// <summary>
        /// An IgnoreLicenseCheck attribute on the controller class or on the method skips the
        /// check. Otherwise, when an ILicenseService resolves, it judges the client origin, which
        /// is null when no client was given. With no such service, no license is needed.
        /// </summary>
        private LicenseStatus CheckLicense(object controller, MethodInfo method)
        {
            if (controller.GetType().GetCustomAttribute(typeof(IgnoreLicenseCheckAttribute)) != null)
            {
                return LicenseStatus.NotRequired;
            }
            if (method.GetCustomAttribute(typeof(IgnoreLicenseCheckAttribute)) != null)
            {
                return LicenseStatus.NotRequired;
            }

            var licenseSrv = _controllers.Services.Resolve<ILicenseService>();
            if (licenseSrv != null)
            {
                return licenseSrv.VerifyOigin(_client?.Origin);
            }

            return LicenseStatus.NotRequired;
        }

        private async Task<Result<object>> ProcessResult(Task tResult)
        {
            return await tResult.ContinueWith(x =>
            {
                // A faulted task reports its AggregateException, so the Result carries that
                // wrapper rather than the action's own exception.
                if (tResult.IsFaulted)
                {
                    if(tResult.Exception != null)
                    {
                        return Result<object>.FromException(tResult.Exception);
                    }
                    else
                    {
                        return Result<object>.FromError(null);
                    }
                }
                if (tResult.IsCanceled)
                {
                    return Result<object>.CanceledResult();
                }
                object actionResult;
                try
                {
                    // Late binding reads Result from any Task<T> without knowing T; a task type
                    // with no Result property throws the binder exception and yields null.
                    dynamic tDynamic = tResult;                    
                    actionResult = tDynamic.Result;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    actionResult = null;
                }
                return Result<object>.FromSuccess(actionResult);
            });
        }

        /// <summary>
        /// Returns false for a missing slot or JSON null, so the caller uses the type's default.
        /// Objects and arrays are converted to the parameter type. A string for a byte[] parameter
        /// is read as Base64, and bad Base64 also falls back to the default. Any other token passes
        /// its raw value through, such as a long for a JSON integer.
        /// </summary>
        private static bool TryGetParam(Type type, JArray array, int index, out object result)
        {
            if (array == null || array.Count <= index || array[index] == null || array[index].Type == JTokenType.Null)
            {
                result = null;
                return false;
            }

            var jToken = array[index];
            try
            {
                if (jToken.Type == JTokenType.Object || jToken.Type == JTokenType.Array)
                {
                    result = jToken.ToObject(type);
                }
                else if (jToken.Type == JTokenType.String && type == typeof(byte[]))
                {
                    try
                    {
                        var b64 = jToken.Value<string>();
                        result = Convert.FromBase64String(b64);
                    }
                    catch
                    {
                        result = null;
                        return false;
                    }
                }
                else
                {
                    result = ((JValue)jToken).Value;
                }
            }
            catch (Exception ex)
            {
                // Conversion failures surface as ArgumentException carrying the converter's
                // message.
                throw new ArgumentException(ex.Message, ex);
            }            
            return true;
        }

        /// <summary>
        /// Value types get their zero value, for example 0 for int or false for bool; reference
        /// types get null.
        /// </summary>
        private static object GetDefault(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return default;
        }

        public void Dispose()
        {
        }
    }
}
