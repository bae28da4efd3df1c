using System.Runtime.Serialization;
using IXVANOR.NetUtils.Api;
using Xunit;

namespace Clayoo.Tests
{
    [DataContract]
    public class Payload
    {
        [DataMember(Name = "name")] public string Name;
    }

    public class ConstantsTests
    {
        [Fact]
        public void RequestsAreWrappedWithTheServiceKeys()
        {
            string json = RequestParser<Payload>.Parse(3, new Payload { Name = "ring" });
            Assert.Equal("{\"data\":{\"name\":\"ring\"},\"version\":3}", json);
        }

        [Fact]
        public void ErrorsUseTheWireNames()
        {
            string json = IXVANOR.Json.Parser.Parse(new Error("UserTokenInvalid", "expired"), false);
            Assert.Contains("\"code\":\"UserTokenInvalid\"", json);
            Assert.Contains("\"message\":\"expired\"", json);
        }
    }
}
