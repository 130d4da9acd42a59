/*
 * Exercises DFSconnector against a DfsServer started in the test process. The fixture starts the
 * server on a port the OS picks and writes that host and port into DFSconnector's static settings,
 * so every connector created afterwards talks to it. The server numbers the documents it accepts
 * consecutively and keeps state per fiscal number, so each test uses its own fiscal number while
 * all share one server. Tests cover returned ids and hashes, last-check reading and deletion, the
 * async request path, and error statuses turned into typed exceptions.
 */
using DFS;
using ExceptionsLibrary;
using Grpc.Core;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A UI thread's context while that thread is blocked: what is posted to it never runs.
    /// </summary>
    public class BlockedThreadContext : SynchronizationContext
    {
        /// <summary>
        /// Dropping every posted callback models a UI thread that is stuck waiting: anything that
        /// must resume on this context never does.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
        }
    }

    public class DfsServerFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port; the real one is read back from BoundPort.
        /// </summary>
        public Server Server { get; } = DfsServer.DfsServerService.Start(0);

        public DfsServerFixture()
        {
            // These settings are static, and the fixture is built before the test class, so they
            // are set before any DFSconnector exists.
            DFSconnector.DFS_server = "localhost";
            DFSconnector.DFS_static_port = Server.Ports.First().BoundPort.ToString();
        }

        public void Dispose()
        {
            Server.ShutdownAsync().Wait();
        }
    }

    public class DfsTests : IClassFixture<DfsServerFixture>
    {
        private const string Date = "20261213150000";
        private readonly DFSconnector connector;
        private readonly int port;

        public DfsTests(DfsServerFixture fixture)
        {
            connector = new DFSconnector();
            port = fixture.Server.Ports.First().BoundPort;
        }

        private int ConnectionsToServer()
        {
            // Counts established TCP connections to the server's port, so the first test can show
            // that its requests share a connection instead of opening one each.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
        }

        /// <summary>
        /// The server hands these bytes back as the document's signed data, so asserts compare them
        /// directly.
        /// </summary>
        private static byte[] Sign(string text) => Encoding.UTF8.GetBytes(text);

        [Fact]
        public void DocumentsGetTheServersIds()
        {
            const string fn = "4000000001";
            int connections = ConnectionsToServer();
            // Each request gets the next id: open shift n, ping n+1, check n+2, pay in/out n+3,
            // to-online n+4, and the two offline documents n+5 and n+6.
            int open = int.Parse(connector.RequestOpenShift(Sign("open"), fn, Date, ""));
            Assert.Equal(open + 1, int.Parse(connector.RequestPing(Sign("ping"), fn, Date, "")));
            Assert.Equal(open + 2, int.Parse(connector.RequestDoCheck(Sign("check"), fn, Date, "", "", 1)));
            Assert.Equal(open + 3, int.Parse(connector.RequestPayIO(Sign("payio"), fn, Date, 2)));
            Assert.Equal(open + 4, int.Parse(connector.RequestToOnline(Sign("online"), fn, Date, "off-1")));
            Assert.Equal(open + 5, int.Parse(connector.SendOfflineDocument(Sign("offline"), fn, Date, "off-2", "", Check.Types.Type.Chk)));
            Assert.Equal(open + 6, int.Parse(connector.SendOfflineDocument(Sign("old"), fn, Date, "off-3", "", Check.Types.Type.Chk, true)));
            // The offline-ids request returns the SHA-256 of its signed data rather than an id.
            // The Z report after it is n+8, so this request also used up n+7.
            Assert.Equal(SHA256.HashData(Sign("ids")), connector.RequestGetOfflineIds(Sign("ids"), fn, Date));
            Assert.Equal(open + 8, int.Parse(connector.RequestZreport(Sign("z"), fn, Date, "")));
            // Nine requests add at most one connection, the one opened if none existed yet.
            Assert.True(ConnectionsToServer() <= connections + 1);
        }

        [Fact]
        public void ConnectorIsMadeOnAThreadWithAContext()
        {
            // The constructor runs on a thread whose context never runs posted work. The 20-second
            // join fails if the constructor waits on a continuation posted back to that context.
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BlockedThreadContext());
                new DFSconnector();
            }) { IsBackground = true };
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void LastCheckIsReadAndDeleted()
        {
            const string fn = "4000000002";
            connector.RequestOpenShift(Sign("open"), fn, Date, "");
            string first = connector.RequestDoCheck(Sign("first"), fn, Date, "", "", 1);
            connector.RequestDoCheck(Sign("second"), fn, Date, "", "", 2);

            // The last check is looked up by the fiscal number's bytes and returns the latest
            // document's signed data.
            Assert.Equal(Sign("second"), connector.RequestLastCheck(Sign(fn)));
            // Deleting the last check returns null and exposes the previous check.
            Assert.Null(connector.deleteLastCheck(Sign(fn)));
            Assert.Equal(Sign("first"), connector.RequestLastCheck(Sign(fn)));
            // Deleting by the first check's id leaves the open-shift document as the last one.
            connector.deleteLastCheckId(Sign(fn), first);
            Assert.Equal(Sign("open"), connector.RequestLastCheck(Sign(fn)));
            Assert.NotNull(connector.RequestRroInfoBody(Sign(fn)));
            // An id the server does not hold comes back as ErrorCheckException.
            Assert.Throws<ErrorCheckException>(() => connector.deleteLastCheckId(Sign(fn), "no-such-id"));
        }

        [Fact]
        public async Task AnyRequestIsSentAsynchronously()
        {
            const string fn = "4000000003";
            // The async path takes one TaxRequestData per call; ids still run on, so the Z
            // report's id is the open shift's plus one.
            var open = await connector.SendAnyRequestAsync(new TaxRequestData(fn, PacketFormat.OpenShift, Sign("open"), Date, ""));
            var z = await connector.SendAnyRequestAsync(new TaxRequestData(fn, PacketFormat.Zreport, Sign("z"), Date, ""));
            Assert.Equal(int.Parse(open.id) + 1, int.Parse(z.id));
            // Document responses carry the SHA-256 of the sent data, while LastChk below returns
            // the stored bytes themselves.
            Assert.Equal(SHA256.HashData(Sign("z")), z.signData);
            // TaxResponse copies the CheckResponse status into requestStatus.
            Assert.Equal(CheckResponse.Types.Status.ErrorCheck, new TaxResponse(new CheckResponse { Status = CheckResponse.Types.Status.ErrorCheck }).requestStatus);

            var last = await connector.SendAnyRequestAsync(new TaxRequestData(fn, PacketFormat.LastChk, Sign(fn)));
            Assert.Equal(Sign("z"), last.signData);
            Assert.False(last.isRrroInfo());
            // DelLastChk answers with the id it removed, the Z report's. DelastChkId then removes
            // the open shift, leaving this fiscal number with no checks.
            Assert.Equal(z.id, (await connector.SendAnyRequestAsync(new TaxRequestData(fn, PacketFormat.DelLastChk, Sign(fn)))).id);
            Assert.Equal(open.id, (await connector.SendAnyRequestAsync(new TaxRequestData(fn, PacketFormat.DelastChkId, Sign(fn)))).id);
            Assert.True((await connector.SendAnyRequestAsync(new TaxRequestData(fn, PacketFormat.RROInfo, Sign(fn)))).isRrroInfo());
            // With both documents deleted, LastChk fails with ErrorCheckException.
            await Assert.ThrowsAsync<ErrorCheckException>(() => connector.SendAnyRequestAsync(new TaxRequestData(fn, PacketFormat.LastChk, Sign(fn))));
        }

        [Fact]
        public void HashIsLowercaseHexSha256()
        {
            // This is the SHA-256 of "abc" as lowercase hex. Empty or null input gives null, not
            // the hash of nothing.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", DFSconnector.getHash(Sign("abc")));
            Assert.Null(DFSconnector.getHash(new byte[0]));
            Assert.Null(DFSconnector.getHash(null));
        }

        [Fact]
        public void RequestDataTakesLocalNumberAndDocumentTypeFromFormat()
        {
            // Without the seventh argument, localNumber is int.MaxValue and id_cancel is an empty
            // string.
            Assert.Equal(int.MaxValue, new TaxRequestData("1", PacketFormat.Ping).localNumber);
            Assert.Equal(7, new TaxRequestData("1", PacketFormat.Ping, Sign("x"), Date, "", null, 7).localNumber);
            Assert.Equal("", new TaxRequestData("1", PacketFormat.Zreport).id_cancel);
            // Service formats map to Servicechk, Zreport to Zreport and LastChk to Chk.
            foreach (var format in new[] { PacketFormat.OpenShift, PacketFormat.Ping, PacketFormat.ToOnline, PacketFormat.OfflineIds, PacketFormat.ToOffline })
                Assert.Equal(Check.Types.Type.Servicechk, new TaxRequestData("1", format).dfsDocType);
            Assert.Equal(Check.Types.Type.Zreport, new TaxRequestData("1", PacketFormat.Zreport).dfsDocType);
            Assert.Equal(Check.Types.Type.Chk, new TaxRequestData("1", PacketFormat.LastChk).dfsDocType);
        }

        [Fact]
        public void ErrorStatusesArriveAsTypedExceptions()
        {
            // An empty signature fails the server's signature check. GetDescription gives the
            // Ukrainian text, and Message starts with the status name.
            var verefy = Assert.Throws<ErrorVerefyException>(() => connector.RequestOpenShift(new byte[0], "4000000004", Date, ""));
            Assert.Equal("Помилка перевірки підпису", verefy.GetDescription);
            Assert.StartsWith("Відповідь сервера: ErrorVerefy", verefy.Message);

            // Fiscal number 4000000004 never opened a shift, so its check is refused.
            var shift = Assert.Throws<ErrorNotOpenShiftException>(() => connector.RequestDoCheck(Sign("check"), "4000000004", Date, "", "", 1));
            Assert.Equal("Не відкрита касова зміна на сервері", shift.GetDescription);

            // An empty fiscal number is not a registered pRRO; this exception also implements
            // IDescriptable.
            var rro = Assert.Throws<ErrorNotRegisteredRroException>(() => connector.RequestPing(Sign("ping"), "", Date, ""));
            Assert.IsAssignableFrom<IDescriptable>(rro);
            Assert.StartsWith("Не зареєстровано пРРО", rro.GetDescription);
        }
    }
}
