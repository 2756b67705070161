// Starts the stand-ins that Back end runs against here: SQL Server (TDS).
// Arguments: [sql port, default 14330]; runs until stopped.
using System;
using System.Threading;

int sqlPort = args.Length > 0 ? int.Parse(args[0]) : 14330;
new SqlServerStub(sqlPort);
Console.WriteLine($"SQL Server stand-in: Server=127.0.0.1,{sqlPort}");
Thread.Sleep(Timeout.Infinite);
