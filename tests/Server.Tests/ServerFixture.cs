/*
 * Shared server for every test class in the server collection. xUnit builds one instance for that
 * collection, so all its tests use the same app, database and data repository. The constructor
 * first makes the bare git repository and sets the environment. Only then does it create the
 * factory, because Program's startup code runs when the host starts. The helpers send requests as
 * JSON to /{protocol} and parse every reply as a JObject.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Server.System;
using Xunit;

namespace Server.Tests;

// Starts the program as Program.cs joins it (data load, then the routes) against a fresh
// stand-in data repository and the PostgreSQL that db/setup.sh prepares.
public class ServerFixture : IDisposable
{
    /// <summary>
    /// A new path on each run, so the remote never collides with another run's repository.
    /// </summary>
    public readonly string remote = Path.Combine(Path.GetTempPath(), $"game-data-{Guid.NewGuid():N}.git");
    public readonly WebApplicationFactory<Program> factory;
    public readonly HttpClient client;

    public ServerFixture()
    {
        // Walks up from the build output folder to the folder that contains
        // stubs/make-data-repo.sh.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs", "make-data-repo.sh"))) root = Path.GetDirectoryName(root);
        Run("bash", $"stubs/make-data-repo.sh {remote}", root);

        // These are set before the factory exists so that the started program sees them. The name
        // and email let git commit without any global identity.
        Environment.SetEnvironmentVariable("REMOTE_URL", remote);
        foreach (string name in new[] { "GIT_AUTHOR_NAME", "GIT_COMMITTER_NAME" }) Environment.SetEnvironmentVariable(name, "test");
        foreach (string name in new[] { "GIT_AUTHOR_EMAIL", "GIT_COMMITTER_EMAIL" }) Environment.SetEnvironmentVariable(name, "test@localhost");
        string clone = Path.Combine(AppContext.BaseDirectory, "excel");
        // Removes any clone in the output folder so that startup clones afresh from this run's
        // remote.
        if (Directory.Exists(clone)) Directory.Delete(clone, true);

        factory = new WebApplicationFactory<Program>();
        client = factory.CreateClient();
    }

    public static string Run(string file, string arguments, string directory = null)
    {
        // Only standard output is captured. A nonzero exit code fails the calling test.
        var info = new ProcessStartInfo(file, arguments) { WorkingDirectory = directory, RedirectStandardOutput = true };
        using Process process = Process.Start(info);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    public JObject Post(Protocol protocol, object request)
    {
        return PostRaw((int)protocol, JsonConvert.SerializeObject(request));
    }

    public JObject PostRaw(int protocol, string body)
    {
        // Blocks on the result. The body is sent raw, so PostRaw can also send text that is not
        // JSON.
        HttpResponseMessage response = client.PostAsync($"/{protocol}", new StringContent(body)).Result;
        return JObject.Parse(response.Content.ReadAsStringAsync().Result);
    }

    public JObject NewUser()
    {
        // A new mail with an empty uuid creates and returns a new account.
        return Post(Protocol.Login, new { mail = $"{Guid.NewGuid():N}@test", uuid = "" });
    }

    // What the money shop items 1001 and 1002 give once paid: gold 1000 and 500 free cash.
    public void GiveGoldAndCash(string uuid)
    {
        // Changes the user in process through the server's own store, then saves it.
        Server.SQL.User user = Statics.userSQL.SelectUuid(uuid);
        user.gold += 1000;
        user.free_cash += 500;
        Statics.userSQL.SaveChanges();
    }

    public void Dispose()
    {
        // Stops the app before deleting the repository it was set up with.
        factory.Dispose();
        Directory.Delete(remote, true);
    }
}

/// <summary>
/// Links the collection name to this fixture.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}
