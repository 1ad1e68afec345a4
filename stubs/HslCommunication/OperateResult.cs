// Stand-in for HslCommunication: result types, licence entry, strings and the JSON extension.
using Newtonsoft.Json;

namespace HslCommunication
{
    /// <summary>Result of an operation: success flag, error code and message.</summary>
    public class OperateResult
    {
        public OperateResult() { }
        public OperateResult(string message) { Message = message; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; } = "";
        public int ErrorCode { get; set; }

        internal static OperateResult<T> Fail<T>(OperateResult r) => new OperateResult<T> { Message = r.Message, ErrorCode = r.ErrorCode };
        internal static OperateResult<T> Ok<T>(T content) => new OperateResult<T> { IsSuccess = true, Content = content };
        internal static OperateResult Ok() => new OperateResult { IsSuccess = true };
    }

    /// <summary>Result carrying a value.</summary>
    public class OperateResult<T> : OperateResult
    {
        public OperateResult() { }
        public OperateResult(string message) : base(message) { }
        public T Content { get; set; }
    }

    /// <summary>Licence entry: no code is accepted here; the library works on.</summary>
    public static class Authorization
    {
        public static bool SetAuthorizationCode(string code) => false;
    }

    /// <summary>Message texts.</summary>
    public static class StringResources
    {
        public static LanguageText Language { get; } = new LanguageText();
    }

    public class LanguageText
    {
        public string NotSupportedFunction => "Not supported function";
    }

    public static class HslExtension
    {
        public static string ToJsonString(this object obj, Formatting formatting = Formatting.None) => JsonConvert.SerializeObject(obj, formatting, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
    }
}
