/*
 * Tests the spin page and its result, which echoes the posted text HTML-encoded.
 */
using Xunit;

namespace Server.Tests;

[Collection("server")]
public class SpinTests(ServerFixture server)
{
    [Fact]
    public async Task Spin_ServesThePageAndAnswersTheResultEncoded()
    {
        string page = await server.client.GetStringAsync("/spin");
        // The form posts a hidden selectedText field to /spin/random.
        Assert.Matches("<form id='spinForm' method='post' action='/spin/random'[^>]*>\\s*<input type='hidden' name='selectedText'[^>]*>\\s*<button type='submit'>", page);

        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["selectedText"] = "<b>A&B</b>" });
        string answer = await (await server.client.PostAsync("/spin/random", form)).Content.ReadAsStringAsync();
        // Markup in selectedText comes back with <, > and & encoded.
        Assert.Equal("The roulette landed on: &lt;b&gt;A&amp;B&lt;/b&gt;!", answer);
    }
}
