// Starts the stand-ins that Back end runs against here: SQL Server (TDS) and the WeChat API.
// Arguments: [sql port, default 14330] [WeChat API port, default 18080]; runs until stopped.
using System;
using System.Threading;

int sqlPort = args.Length > 0 ? int.Parse(args[0]) : 14330;
int weixinPort = args.Length > 1 ? int.Parse(args[1]) : 18080;
const string appid = "wxbackendstub", secret = "backendstubsecret";
new SqlServerStub(sqlPort);
new WeixinApiStub(weixinPort, appid, secret);
Console.WriteLine($"SQL Server stand-in: Server=127.0.0.1,{sqlPort}");
Console.WriteLine($"WeChat API stand-in: http://127.0.0.1:{weixinPort} (appid {appid}, secret {secret})");
Thread.Sleep(Timeout.Infinite);
