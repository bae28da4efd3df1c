/*
 * Holds API setting keys, error-code strings and data-contract types. Error pairs a code with a
 * text, serialized as "code" and "message". RequestParser<T> wraps a payload with a version number
 * and hands the wrapper to Parser.Parse to produce a string.
 */
using System.Runtime.Serialization;
using IXVANOR.Json;

namespace Constants
{
    internal class ApiSettings
    {
        public const string BaseUrl = "https://service.example/";
        public const string DataKey = "data";
        public const string VersionKey = "version";
    }
}

namespace IXVANOR.NetUtils.Api
{
    [DataContract]
    public class Error
    {
        public Error(string code, string text)
        {
            Code = code;
            Text = text;
        }

        [DataMember(Name = "code")]
        public string Code;

        /// <summary>
        /// The field is named Text but is serialized under the name "message".
        /// </summary>
        [DataMember(Name = "message")]
        public string Text;
    }

    [DataContract]
    public class RequestParser<T>
    {
        public RequestParser()
        {
            Version = 0;
            Data = default(T);
        }

        /// <summary>
        /// Builds a wrapper from the given version and payload, then returns the string
        /// Parser.Parse produces for it, passing true as the second argument.
        /// </summary>
        public static string Parse(int version, T objToParse)
        {
            return Parser.
                Parse(new RequestParser<T>()
                {
                    Version = version,
                    Data = objToParse
                }, true);
        }

        [DataMember(Name = "version")]
        public int Version;
        [DataMember(Name = "data")]
        public T Data;
    }
}

namespace Constants
{
    internal class ErrorCodes
    {
        public const string UserPasswordInvalid = "UserPasswordInvalid";
        public const string UserTokenInvalid = "UserTokenInvalid";
        public const string AgreementRequired = "AgreementRequired";
        public const string UserInfoInvalid = "UserInfoInvalid";
    }
}
