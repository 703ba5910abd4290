// Runs the HTTP stand-in: dotnet run --project stubs/HttpServer -- <folder> <port>
using Stubs;

using var server = new StubHttpServer(args[0], int.Parse(args[1]));
Console.WriteLine($"Serving {args[0]} at {server.BaseAddress}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
