/*
 * Sends signed fiscal documents and service requests to a tax server over TLS gRPC, and turns
 * reply statuses other than Ok into typed exceptions. The static constructor reads the host, the
 * port and a PEM certificate chain once, and each instance then builds clients from them.
 * SendAnyRequestAsync dispatches a TaxRequestData by its format on a client made at construction.
 * The synchronous Request methods use one lazily created channel per instance and set a deadline
 * on each call. Every path that gets a CheckResponse passes it to ReplyErrorCheck before reading
 * Id or DataSign, so callers receive either data or an exception, never a failed reply.
 */
using Google.Protobuf;
using Grpc.Core;
using ExceptionsLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DFS
{
    public class DFSconnector
    {
        /// <summary>
        /// Filled by the static constructor from the host and port application settings; either one
        /// is null if its key is absent.
        /// </summary>
        public static string DFS_server;
        public static string DFS_static_port;
        /// <summary>
        /// Copied from DFS_server when an instance is made. The static constructor has already run
        /// by then, so this holds the configured host, and later changes to DFS_server do not reach
        /// existing instances.
        /// </summary>
        public string DFS_addrres = DFS_server;
        public static string CertPath;
        public static string cert;
        static SslCredentials channelCreds;

        private ChkIncomeService.ChkIncomeServiceClient client;
        private Channel channel;

        /// <summary>
        /// Parsed for each instance from the port setting: a missing key gives null, which
        /// Convert.ToInt32 turns into 0, and non-numeric text throws FormatException while the
        /// instance is being constructed.
        /// </summary>
        private int DFS_port = Convert.ToInt32(DFS_static_port);
        /// <summary>
        /// Deadlines in seconds, added to DateTime.UtcNow at each call; the shorter one below is
        /// used only by RequestPing and RequestLastCheck.
        /// </summary>
        private int grpcTimeOutSeconds = 50;
        private int grpcPingTimeOutSeconds = 30;

        /// <summary>
        /// Blocks on the asynchronous builder so that the client used by SendAnyRequestAsync exists
        /// before any call. The channel made there lives only inside that client and is separate
        /// from the channel field that the synchronous methods use.
        /// </summary>
        public DFSconnector()
        {
            client = CreateChkClientAsync().Result; 
        }


        /// <summary>
        /// Runs once, before the class is first used. If the certificate file is missing or
        /// unreadable, the exception surfaces as a TypeInitializationException, and every later use
        /// of DFSconnector fails the same way.
        /// </summary>
        static DFSconnector()
        {
            DFS_server = System.Configuration.ConfigurationManager.AppSettings.Get("host");
            DFS_static_port = System.Configuration.ConfigurationManager.AppSettings.Get("port");

            // The certificate is looked for in the folder of the assembly that
            // Assembly.GetCallingAssembly reports at this point, not in the working directory.
            string projectFolderPath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            DirectoryInfo projFolder = new DirectoryInfo(projectFolderPath);
            // The file name is fixed.
            CertPath = Path.Combine(projFolder.FullName, "prro-tax-gov-ua-chain.pem");
            cert = File.ReadAllText(CertPath);
            channelCreds = new SslCredentials(cert);
        }

        /// <summary>
        /// Returns true, so every Request method that tests it takes its sendChkV2 branch.
        /// </summary>
        public static bool DateConditionAfter()
        {
            return true;
        }

        /// <summary>
        /// Chooses the RPC by dataToSend.format. RROInfo, LastChk and DelLastChk send only the
        /// signature, DelastChkId sends it as a CheckRequestId, and every other format goes out as
        /// a full check through sendChkV2. The token can cancel the call; unlike the synchronous
        /// methods, no deadline is set.
        /// </summary>
        public async Task<TaxResponse> SendAnyRequestAsync(TaxRequestData dataToSend, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            if (dataToSend.format == PacketFormat.RROInfo ||
                dataToSend.format == PacketFormat.LastChk ||
                dataToSend.format == PacketFormat.DelLastChk)
            {
                CheckRequest requestBody = CreateCheckRequestBody(dataToSend.GetSignData());

                switch (dataToSend.format)
                {
                    case PacketFormat.RROInfo:
                        // RROInfo replies are RroInfoResponse, not CheckResponse, so they skip
                        // ReplyErrorCheck and are wrapped as they arrive.
                        var response = await client.infoRroAsync(requestBody, cancellationToken: cancellationToken).ResponseAsync;
                        return new TaxResponse(response);
                    case PacketFormat.LastChk:
                        var responseL = await client.lastChkAsync(requestBody, cancellationToken: cancellationToken).ResponseAsync;
                        ReplyErrorCheck(responseL);
                        return new TaxResponse(responseL);
                    case PacketFormat.DelLastChk:
                        var responseDel = await client.delLastChkAsync(requestBody, cancellationToken: cancellationToken).ResponseAsync;
                        ReplyErrorCheck(responseDel);
                        return new TaxResponse(responseDel);
                }
            }
            else if (dataToSend.format == PacketFormat.DelastChkId)
            {
                CheckRequestId requestDelIdBody = new CheckRequestId() { RroFnSign = ByteString.CopyFrom(dataToSend.GetSignData()) };
                var response = await client.delLastChkIdAsync(requestDelIdBody, cancellationToken: cancellationToken).ResponseAsync;
                ReplyErrorCheck(response);
                return new TaxResponse(response);
            }
            else
            {
                // Uses the request's localNumber, so pings carry int.MaxValue and open-shift
                // requests carry 0 unless the longest TaxRequestData constructor set another
                // number. A non-numeric c_date throws FormatException, and a null one becomes 0.
                Check requestBody =
                    CreateCheckBodyV2(dataToSend.GetSignData(), dataToSend.FN, dataToSend.dfsDocType, dataToSend.c_date, dataToSend.id_offline,
                        dataToSend.id_cancel, dataToSend.localNumber);
                // The call object is awaited directly here, which yields the same CheckResponse
                // that ResponseAsync gives in the branches above.
                var response = await client.sendChkV2Async(requestBody, cancellationToken: cancellationToken);
                ReplyErrorCheck(response);
                return new TaxResponse(response);
            }


            // Reached only if the inner switch matches no case, which the enclosing condition
            // already excludes.
            return null;
        }

        public string RequestPing(byte[] signFile, string FN, string c_date, string id_offline)
        {
            // The synchronous requests share one channel, opened by the first of them from the
            // certificate loaded once by the static constructor.
            var c = createChkClient();

            Debug.WriteLine("Before sendChk ping " + FN);

            // With DateConditionAfter true, the ping goes through sendChkV2 with local number
            // int.MaxValue and a 30-second deadline; Id is read only after ReplyErrorCheck accepts
            // the status.
            var reply = DateConditionAfter()
                ? c.sendChkV2(
                    CreateCheckBodyV2(signFile, FN, Check.Types.Type.Servicechk, c_date, id_offline, "", int.MaxValue),
                    null, DateTime.UtcNow.AddSeconds(grpcPingTimeOutSeconds))
                : c.sendChk(CreateCheckBody(signFile, FN, Check.Types.Type.Servicechk, c_date, id_offline, ""), null,
                    DateTime.UtcNow.AddSeconds(grpcPingTimeOutSeconds));
            Debug.WriteLine("After sendChk ping");
            ReplyErrorCheck(reply);
            return reply.Id;
        }

        /// <summary>
        /// The status of this reply is not checked; callers get the raw RroInfoResponse.
        /// </summary>
        public RroInfoResponse RequestRroInfoBody(byte[] signData)
        {
            var c = createChkClient();
            return c.infoRro(CreateCheckRequestBody(signData), null,
                DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
        }

        /// <summary>
        /// Uses the 30-second ping deadline and returns the signed bytes from DataSign rather than
        /// the Id.
        /// </summary>
        public byte[] RequestLastCheck(byte[] signFN)
        {
            var c = createChkClient();

            var reply = c.lastChk(CreateCheckRequestBody(signFN), null,
                DateTime.UtcNow.AddSeconds(grpcPingTimeOutSeconds));
            ReplyErrorCheck(reply);
            return reply.DataSign.ToByteArray();
        }

        public string RequestOpenShift(byte[] signFile, string FN, string c_date, string id_offline)
        {
            Debug.WriteLine("request open shift for");
            Debug.WriteLine(FN);
            var c = createChkClient();
            // Sends local number 0, the same value TaxRequestData gives OpenShift requests.
            var reply = DateConditionAfter()
                ? c.sendChkV2(
                    CreateCheckBodyV2(signFile, FN, Check.Types.Type.Servicechk, c_date, id_offline, "", 0), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds))
                : c.sendChk(CreateCheckBody(signFile, FN, Check.Types.Type.Servicechk, c_date, id_offline, ""), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            ReplyErrorCheck(reply);
            return reply.Id;
        }

        public string RequestZreport(byte[] signFile, string FN, string c_date, string id_offline)
        {
            var c = createChkClient();
            Debug.WriteLine("GRPC Z-report");
            // Both branches build the body with CreateCheckBody, so even on the sendChkV2 branch
            // the Z-report goes out with LocalNumber at its protobuf default.
            var reply = DateConditionAfter()
                ? c.sendChkV2(CreateCheckBody(signFile, FN, Check.Types.Type.Zreport, c_date, id_offline, ""), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds))
                : c.sendChk(CreateCheckBody(signFile, FN, Check.Types.Type.Zreport, c_date, id_offline, ""), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            ReplyErrorCheck(reply);
            return reply.Id;
        }
        public string RequestDoCheck(byte[] signFile, string FN, string c_date, string id_offline, string id_cancel, int number)
        {
            var c = createChkClient();
            // The caller's number becomes LocalNumber only on the sendChkV2 branch;
            // CreateCheckBody has no such field.
            var reply = DateConditionAfter()
                ? c.sendChkV2(
                    CreateCheckBodyV2(signFile, FN, Check.Types.Type.Chk, c_date, id_offline, id_cancel, number), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds))
                : c.sendChk(CreateCheckBody(signFile, FN, Check.Types.Type.Chk, c_date, id_offline, id_cancel), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            ReplyErrorCheck(reply);
            return reply.Id;
        }

        public string RequestPayIO(byte[] signFile, string FN, string c_date, int number)
        {
            var c = createChkClient();

            // Sent as an ordinary Chk with empty offline and cancel ids, so it differs from
            // RequestDoCheck only in those fixed values.
            var reply = DateConditionAfter()
                ? c.sendChkV2(CreateCheckBodyV2(signFile, FN, Check.Types.Type.Chk, c_date, "", "", number), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds))
                : c.sendChk(CreateCheckBody(signFile, FN, Check.Types.Type.Chk, c_date, "", ""), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            ReplyErrorCheck(reply);
            return reply.Id;
        }

        /// <summary>
        /// Returns null on success; a status other than Ok leaves through ReplyErrorCheck as an
        /// exception.
        /// </summary>
        public string deleteLastCheck(byte[] signFN)
        {
            var c = createChkClient();
            var reply = c.delLastChk(CreateCheckRequestBody(signFN), null,
                DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            ReplyErrorCheck(reply);
            return null;
        }

        /// <summary>
        /// Names the document by idCheque alongside the signature, and likewise returns null on
        /// success.
        /// </summary>
        public string deleteLastCheckId(byte[] signFN, string idCheque)
        {
            var c = createChkClient();
            var reply = c.delLastChkId(
                new CheckRequestId() { Id = idCheque, RroFnSign = ByteString.CopyFrom(signFN), }, null,
                DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            ReplyErrorCheck(reply);
            return null;
        }

        public byte[] RequestGetOfflineIds(byte[] signFile, string FN, string c_date)
        {
            var c = createChkClient();

            // Sent as a service check through sendChkV2 with no local number and no offline id;
            // the answer is read from DataSign, not Id.
            var reply = DateConditionAfter()
                ? c.sendChkV2(CreateCheckBody(signFile, FN, Check.Types.Type.Servicechk, c_date, "", ""), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds))
                : c.sendChk(CreateCheckBody(signFile, FN, Check.Types.Type.Servicechk, c_date, "", ""), null,
                    DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            ReplyErrorCheck(reply);
            return reply.DataSign.ToByteArray();
        }

        public string RequestToOnline(byte[] signFile, string FN, string c_date, string id_offline)
        {
            var c = createChkClient();
            Debug.WriteLine("Request to online");
            // Same request shape as RequestGetOfflineIds, but it carries the caller's offline id
            // and returns the reply's Id.
            var reply = DateConditionAfter()
                ? c.sendChkV2(CreateCheckBody(signFile, FN, Check.Types.Type.Servicechk, c_date, id_offline, ""),
                    null, DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds))
                : c.sendChk(CreateCheckBody(signFile, FN, Check.Types.Type.Servicechk, c_date, id_offline, ""),
                    null, DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            ReplyErrorCheck(reply);
            return reply.Id;
        }

        /// <summary>
        /// needOldRequest selects the sendChk RPC; otherwise sendChkV2 is used. Both send a
        /// CreateCheckBody with the caller's docType, so no local number is included.
        /// </summary>
        public string SendOfflineDocument(byte[] signFile, string FN, string c_date, string id_offline,
            string id_cancel, Check.Types.Type docType, bool needOldRequest = false)
        {
            var c = createChkClient();
            CheckResponse reply = null;
            if (needOldRequest)
            {
                reply = c.sendChk(CreateCheckBody(signFile, FN, docType, c_date, id_offline, id_cancel),
                    null, DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            }
            else
            {
                reply = c.sendChkV2(CreateCheckBody(signFile, FN, docType, c_date, id_offline, id_cancel),
                    null, DateTime.UtcNow.AddSeconds(grpcTimeOutSeconds));
            }

            ReplyErrorCheck(reply);
            return reply.Id;
        }

        /// <summary>
        /// Returns the SHA-256 of data as lower-case hex, or null for null or empty input rather
        /// than the hash of zero bytes.
        /// </summary>
        public static string getHash(byte[] data)
        {
            if (data == null || data.Length == 0) return null;

            using (var hasher = SHA256.Create())
            {
                byte[] hash = hasher.ComputeHash(data);
                var builder = new StringBuilder();
                // Two hex digits per byte: a byte 0x0A becomes "0a", so the 32 hash bytes give 64
                // characters.
                for (var i = 0; i < hash.Length; i++) builder.Append(hash[i].ToString("x2"));
                return builder.ToString();
            }
        }

        private CheckRequest CreateCheckRequestBody(byte[] signFile)
        {
            return new CheckRequest
            {
                RroFnSign = ByteString.CopyFrom(signFile)
            };
        }


        /// <summary>
        /// c_date must be decimal integer text: "12345" becomes 12345, null becomes 0, and anything
        /// else throws FormatException. Generated protobuf string setters reject null, so FN,
        /// id_offline and id_cancel must be non-null.
        /// </summary>
        private Check CreateCheckBody(byte[] signFile, string FN, Check.Types.Type chk_type, string c_date, string id_offline, string id_cancel)
        {
            return new Check
            {
                RroFn = FN,
                DateTime = Convert.ToInt64(c_date),
                CheckSign = ByteString.CopyFrom(signFile),
                CheckType = chk_type,
                IdOffline = id_offline,
                IdCancel = id_cancel
            };
        }

        /// <summary>
        /// Identical to CreateCheckBody apart from LocalNumber, which only the calls that build
        /// through this method fill in.
        /// </summary>
        private Check CreateCheckBodyV2(byte[] signFile, string FN, Check.Types.Type chk_type, string c_date,
            string id_offline, string id_cancel, int cheque_number)
        {
            return new Check
            {
                LocalNumber = cheque_number,
                RroFn = FN,
                DateTime = Convert.ToInt64(c_date),
                CheckSign = ByteString.CopyFrom(signFile),
                CheckType = chk_type,
                IdOffline = id_offline,
                IdCancel = id_cancel
            };
        }

        /// <summary>
        /// The channel field is created on the first call in an instance and reused afterwards;
        /// only the client object is new on each call, and it targets DFS_addrres and DFS_port as
        /// they were set at construction.
        /// </summary>
        private ChkIncomeService.ChkIncomeServiceClient createChkClient()
        {
            var channelCreds = new SslCredentials(cert);
            channel ??= new Channel(DFS_addrres, DFS_port, channelCreds);
            var client = new ChkIncomeService.ChkIncomeServiceClient(channel);
            return client;
        }


        /// <summary>
        /// Builds the same client as createChkClient, but on a thread-pool thread. It resumes there
        /// too, so the constructor's blocking wait cannot deadlock a UI thread.
        /// </summary>
        private async Task<ChkIncomeService.ChkIncomeServiceClient> CreateChkClientAsync()
        {
            var client = await Task.Run(() => {
                var channelCreds = new SslCredentials(cert);
                var channel = new Channel(DFS_addrres, DFS_port, channelCreds);
                var client = new ChkIncomeService.ChkIncomeServiceClient(channel);
                return client;
            }).ConfigureAwait(false);

            return client;
        }

        /// <summary>
        /// Returns normally only for Ok. Each other listed status throws its own exception type,
        /// with the status name and the server message in the text, and the default case covers any
        /// status not listed.
        /// </summary>
        private void ReplyErrorCheck(CheckResponse reply)
        {
            Debug.WriteLine("Request status " + reply.Status.ToString() + ", error: " + reply.ErrorMessage);
            switch (reply.Status)
            {
                case CheckResponse.Types.Status.Ok:
                    break;
                case CheckResponse.Types.Status.ErrorBadHashPrev:
                    // For ErrorBadHashPrev the server message is also passed to
                    // FindNewHashInErrorString, and whatever that returns travels on the exception
                    // as its second argument.
                    string newhash = StringExtension.FindNewHashInErrorString(reply.ErrorMessage);
                    throw new BadHashException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage, newhash);
                case CheckResponse.Types.Status.ErrorCheck:
                    throw new ErrorCheckException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorNotOpenShift:
                    throw new ErrorNotOpenShiftException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorNotPrevZreport:
                    throw new ErrorNotPrevZreportException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorNotRegisteredRro:
                    throw new ErrorNotRegisteredRroException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorNotRegisteredSigner:
                    throw new ErrorNotRegisteredSignerException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorOffline168:
                    throw new ErrorOffline168Exception("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorOfflineId:
                    throw new ErrorOfflineIdException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorSave:
                    throw new ErrorSaveException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorType:
                    throw new ErrorTypeException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorUnknown:
                    throw new ErrorUnknownException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorVerefy:
                    throw new ErrorVerefyException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorXml:
                    throw new ErrorXmlException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorXmlChk:
                    throw new ErrorXmlChkException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorXmlDate:
                    throw new ErrorXmlDateException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                case CheckResponse.Types.Status.ErrorXmlZreport:
                    throw new ErrorXmlZreportException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
                default:
                    throw new OtherDfsStatusException("Відповідь сервера: " + reply.Status.ToString() + " " + reply.ErrorMessage);
            }

        }

    }



}
