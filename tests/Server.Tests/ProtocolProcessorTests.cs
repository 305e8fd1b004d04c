/*
 * Tests how the dispatcher answers, by calling it over HTTP.
 */
using Xunit;

namespace Server.Tests;

[Collection("server")]
public class ProtocolProcessorTests(ServerFixture server)
{
    [Fact]
    public void Test_AnswersStatus200()
    {
        Assert.Equal(200, (int)server.Post(Protocol.Test, new { })["status"]);
    }

    [Fact]
    public void Dispatch_AnswersErrorStatuses()
    {
        // AddUser gives notFound. A body that is not JSON gives unknown.
        Assert.Equal((int)Error.notFound, (int)server.Post(Protocol.AddUser, new { })["status"]);
        Assert.Equal((int)Error.errordata, (int)server.Post(Protocol.Login, new { })["status"]);
        Assert.Equal((int)Error.unknown, (int)server.PostRaw((int)Protocol.Login, "{not json")["status"]);
    }
}
