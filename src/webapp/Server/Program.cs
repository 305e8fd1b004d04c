using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Server.Git;
using Server.HTML;
using Server.System;

// git pull, excel.json push, excel database upload, server tables
new XlsxToJson().Init();

// The data load above runs before the app is built, so every route starts with the tables filled;
// the test factory runs this same top-level code.
WebApplication app = WebApplication.Create(args);

// POST /{protocol number}, body: the request JSON
app.MapPost("/{protocol:int}", async (int protocol, HttpRequest request) =>
    Results.Text(ProtocolProcessor.Process(protocol, await new StreamReader(request.Body).ReadToEndAsync()), "application/json"));
app.MapGet("/spin", Spin.Index);
app.MapPost("/spin/random", Spin.Random);

app.Run();

public partial class Program { }
