/*
 * The success-or-error envelope returned to clients. Json.NET leaves Data or Error out of the
 * output when they are null. Success has a private setter, so only the static factories decide it.
 */
using System;
using Newtonsoft.Json;

namespace eSign.Server
{
    /// <summary>
    /// Kết quả trả về server
    /// </summary>
    public class Result<TData>
    {
        /// <summary>
        /// Trạng thái
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Dữ liệu
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TData Data { get; private set; }

        /// <summary>
        /// Thông tin lỗi
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public object Error { get; set; }

        /// <summary>
        /// Whatever TData is, the error factories return Result&lt;object&gt;, with Success false
        /// and no Data.
        /// </summary>
        public static Result<object> FromError(object error = null)
        {
            return new Result<object>()
            {
                Success = false,
                Error = error
            };
        }

        /// <summary>
        /// Error first reduces the exception to a short type name and its message.
        /// </summary>
        public static Result<object> FromException(Exception ex)
        {
            return Result<TData>.FromError(new Error(ex));
        }

        public static Result<T> FromSuccess<T>(T data = default(T))
        {
            return new Result<T>()
            {
                Success = true,
                Data = data
            };
        }

        /// <summary>
        /// Same shape as FromError, with Errors.Canceled as the error value.
        /// </summary>
        public static Result<object> CanceledResult()
        {
            return new Result<object>()
            {
                Success = false,
                Error = Errors.Canceled
            };
        }

        /// <summary>
        /// Keeps Success and Error from the given result and replaces only its data, which may
        /// change the data type.
        /// </summary>
        public static Result<Tnew> OverrideData<T, Tnew>(Result<T> res, Tnew newData)
        {
            return new Result<Tnew>()
            {
                Data = newData,
                Error = res.Error,
                Success = res.Success
            };
        }
    }
}
