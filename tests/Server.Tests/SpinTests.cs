using Xunit;

namespace Server.Tests;

[Collection("server")]
public class SpinTests(ServerFixture server)
{
    [Fact]
    public void Spin_ServesThePageAndAnswersTheResultEncoded()
    {
        string page = server.client.GetStringAsync("/spin").Result;
        Assert.Matches("<form id='spinForm' method='post' action='/spin/random'[^>]*>\\s*<input type='hidden' name='selectedText'[^>]*>\\s*<button type='submit'>", page);

        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["selectedText"] = "<b>A&B</b>" });
        string answer = server.client.PostAsync("/spin/random", form).Result.Content.ReadAsStringAsync().Result;
        Assert.Equal("The roulette landed on: &lt;b&gt;A&amp;B&lt;/b&gt;!", answer);
    }
}
