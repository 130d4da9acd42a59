/*
 * Runs a backup exchange inside one process, with a client and a server task on a loopback TCP
 * connection. The client sends a RequestExchange made from the fiscal number and DI on the command
 * line. The server answers with a RequestAnswer built through Fiscal. The client then sends a
 * Report, which the server reads with the array form of the helpers, and each side prints what it
 * receives.
 */
using BackupServer.Model;
using SerializeModels;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// Plays both ends of the backup exchange over a loopback connection.
    /// </summary>
    public static class BackupScenario
    {
        public static int Run(string[] args)
        {
            // The fiscal number and a whole-number DI are both required; for "FN1 x" the parse
            // fails and the method returns 2.
            if (args.Length < 2 || !int.TryParse(args[1], out int di))
            {
                Console.Error.WriteLine("Usage: Example backup <FN> <DI>");
                return 2;
            }

            // Port 0 lets the system choose a free port, which is read back from the bound
            // endpoint so the client can connect to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            Task server = Task.Run(() =>
            {
                using (TcpClient peer = listener.AcceptTcpClient())
                using (NetworkStream stream = peer.GetStream())
                {
                    var request = SerializeHelpers.DeserializeFromStream<RequestExchange>(stream);
                    Console.WriteLine($"server received RequestExchange: FN={request.FN} currentDI={request.currentDI}");
                    var fiscal = new Fiscal(request);
                    Console.WriteLine($"server built Fiscal: fiscalNumber={fiscal.fiscalNumber} lastDI={fiscal.lastDI}");
                    SerializeHelpers.SerializeAndSend(stream, new RequestAnswer(fiscal));

                    var report = SerializeHelpers.DeserializeArrayFromStream<Report>(stream);
                    Console.WriteLine($"server received Report: Id={report.Id} FN={report.fiscalNumber} number={report.reportNumber} reportId={report.reportId} backupDate={report.backupDate:O}");
                }
            });

            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                NetworkStream stream = client.GetStream();
                SerializeHelpers.SerializeAndSend(stream, new RequestExchange { FN = args[0], currentDI = di });
                var answer = SerializeHelpers.DeserializeFromStream<RequestAnswer>(stream);
                Console.WriteLine($"client received RequestAnswer: FN={answer.FN} lastReportNumber={answer.lastReportNumber} lastReportId={answer.lastReportId}");

                var report = new Report(args[0], "<ZREP/>", DateTime.Now, "report-" + di, di);
                Console.WriteLine($"client sends Report: Id={report.Id}");
                SerializeHelpers.SerializeArrayAndSend(stream, report);
                // Shutting down the sending side tells the server that no more data follows.
                // Waiting on the server task keeps the listener open until the server has read and
                // printed the report.
                client.Client.Shutdown(SocketShutdown.Send);
                server.Wait();
            }
            listener.Stop();
            return 0;
        }
    }
}
