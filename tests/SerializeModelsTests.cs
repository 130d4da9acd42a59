/*
 * Checks that model objects survive a trip over a real loopback TCP connection, and checks the
 * conversions between request, fiscal and answer models. Connect builds a connected client/server
 * socket pair. Each stream test writes with SerializeHelpers on the client stream, reads with it
 * on the server stream and compares fields. The report test reads until end of stream, so it shuts
 * down the client's sending side before reading.
 */
using BackupServer.Model;
using SerializeModels;
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    public class SerializeModelsTests
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which is read back from LocalEndpoint. The client's
        /// Connect completes against the listen backlog before AcceptTcpClient runs, so one thread
        /// is enough. Stopping the listener afterwards leaves the accepted socket open.
        /// </summary>
        private static (TcpClient, TcpClient) Connect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var server = listener.AcceptTcpClient();
            listener.Stop();
            return (client, server);
        }

        [Fact]
        public void LengthPrefixedMessagesFollowOneAnotherOnOneStream()
        {
            var (client, server) = Connect();
            using (client)
            using (server)
            {
                // Two messages go back to back on one stream. Each read must consume exactly one
                // message, in order, or the second read would start mid-message.
                SerializeHelpers.SerializeAndSend(client.GetStream(), new RequestExchange { FN = "4000123456", currentDI = 17 });
                SerializeHelpers.SerializeAndSend(client.GetStream(), new RequestAnswer("4000123456", 5, "id-5"));

                var request = SerializeHelpers.DeserializeFromStream<RequestExchange>(server.GetStream());
                var answer = SerializeHelpers.DeserializeFromStream<RequestAnswer>(server.GetStream());

                Assert.Equal("4000123456", request.FN);
                Assert.Equal(17, request.currentDI);
                Assert.Equal(("4000123456", 5, "id-5"), (answer.FN, answer.lastReportNumber, answer.lastReportId));
            }
        }

        [Fact]
        public void ReportReadToEndOfStreamKeepsItsIdAndBackupDate()
        {
            var (client, server) = Connect();
            using (server)
            {
                var sent = new Report("4000123456", "<Z/>", new DateTime(2026, 1, 2), "rep-1", 3) { backupDate = new DateTime(2025, 5, 6, 7, 8, 9) };
                SerializeHelpers.SerializeArrayAndSend(client.GetStream(), sent);
                // Closing the send direction gives the server end of stream, which
                // DeserializeArrayFromStream needs before it can return. The client is disposed
                // only after the read.
                client.Client.Shutdown(SocketShutdown.Send);

                var received = SerializeHelpers.DeserializeArrayFromStream<Report>(server.GetStream());
                client.Dispose();

                Assert.Equal(sent.Id, received.Id);
                Assert.Equal(sent.backupDate, received.backupDate);
                Assert.Equal(("4000123456", "<Z/>", "rep-1", 3), (received.fiscalNumber, received.Xml, received.reportId, received.reportNumber));
                Assert.Null(received.fiscal);
            }
        }

        [Fact]
        public void FiscalFromRequestAndAnswerFromFiscal()
        {
            var fiscal = new Fiscal(new RequestExchange { FN = "4000123456", currentDI = 42 });
            Assert.Equal("4000123456", fiscal.fiscalNumber);
            Assert.Equal(42, fiscal.lastDI);
            // A Fiscal built from a request is expected to start with equal creation and
            // last-change times and no reports.
            Assert.Equal(fiscal.createdDate, fiscal.lastChange);
            Assert.Empty(fiscal.reports);

            fiscal.lastReportNumber = 9;
            fiscal.lastReportId = "rep-9";
            var answer = new RequestAnswer(fiscal);
            Assert.Equal(("4000123456", 9, "rep-9"), (answer.FN, answer.lastReportNumber, answer.lastReportId));
        }
    }
}
