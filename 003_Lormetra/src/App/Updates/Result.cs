/*
 * Describes an outcome with two flags and a message; each factory sets a fixed combination,
 * leaving unset flags false and Message null.
 */
namespace App.Updates
{
    public sealed class Result
    {
        public bool IsSuccess { get; set; }

        public bool IsCached { get; set; }

        public string Message { get; set; }

        public static Result CreateSuccess()
        {
            return new Result
            {
                IsSuccess = true
            };
        }

        /// <summary>
        /// A cached result still reports IsSuccess as false, so callers must check IsCached
        /// separately.
        /// </summary>
        public static Result CreateCached(string message)
        {
            return new Result
            {
                IsCached = true,
                Message = message
            };
        }

        public static Result CreateWithMessage(string message)
        {
            return new Result
            {
                Message = message
            };
        }
    }
}
