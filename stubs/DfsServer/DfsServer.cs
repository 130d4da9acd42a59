// Stand-in for the tax authority's fiscal server: serves ChkIncomeService over TLS on localhost
// and keeps the accepted documents in memory. Nothing is signed here, so the signed bytes are
// read as they are.
using DFS;
using Google.Protobuf;
using Grpc.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace DfsServer
{
    public class DfsServerService : ChkIncomeService.ChkIncomeServiceBase
    {
        private class Document
        {
            public string Id;
            public ByteString CheckSign;
        }

        private class Register
        {
            public bool ShiftOpen;
            public List<Document> Documents = new List<Document>();
        }

        /// <summary>
        /// Registers, shift state and accepted documents are kept only in this process's memory, so
        /// a restart forgets every shift and document, while the tax server keeps them.
        /// </summary>
        private readonly Dictionary<string, Register> registers = new Dictionary<string, Register>();
        private int lastId;

        /// <summary>
        /// Starts the service on localhost; port 0 takes a free one, which Ports tells.
        /// </summary>
        public static Server Start(int port)
        {
            string folder = AppContext.BaseDirectory;
            var credentials = new SslServerCredentials(new[]
            {
                new KeyCertificatePair(File.ReadAllText(Path.Combine(folder, "server.crt")), File.ReadAllText(Path.Combine(folder, "server.key")))
            });
            var server = new Server
            {
                Services = { ChkIncomeService.BindService(new DfsServerService()) },
                Ports = { new ServerPort("localhost", port, credentials) }
            };
            server.Start();
            return server;
        }

        public static void Main(string[] args)
        {
            var server = Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine($"Tax server stand-in listening on localhost:{server.Ports.First().BoundPort}; Enter stops it.");
            if (Console.ReadLine() == null)
                Task.Delay(-1).Wait();
            server.ShutdownAsync().Wait();
        }

        public override Task<CheckResponse> sendChk(Check request, ServerCallContext context)
        {
            return Task.FromResult(Accept(request));
        }

        public override Task<CheckResponse> sendChkV2(Check request, ServerCallContext context)
        {
            return Task.FromResult(Accept(request));
        }

        public override Task<RroInfoResponse> infoRro(CheckRequest request, ServerCallContext context)
        {
            // This gives an empty RroInfoResponse for any request, while the tax server reports
            // the register's data.
            return Task.FromResult(new RroInfoResponse());
        }

        public override Task<CheckResponse> lastChk(CheckRequest request, ServerCallContext context)
        {
            lock (registers)
            {
                var last = DocumentsOf(request.RroFnSign).LastOrDefault();
                if (last == null)
                    return Task.FromResult(Error(CheckResponse.Types.Status.ErrorCheck, "no document accepted for this register"));
                return Task.FromResult(new CheckResponse { Id = last.Id, DataSign = last.CheckSign });
            }
        }

        public override Task<CheckResponse> delLastChk(CheckRequest request, ServerCallContext context)
        {
            return Task.FromResult(Delete(request.RroFnSign, ""));
        }

        public override Task<CheckResponse> delLastChkId(CheckRequestId request, ServerCallContext context)
        {
            return Task.FromResult(Delete(request.RroFnSign, request.Id));
        }

        private CheckResponse Accept(Check check)
        {
            if (check.CheckSign.IsEmpty)
                return Error(CheckResponse.Types.Status.ErrorVerefy, "the document has no signature");
            if (string.IsNullOrEmpty(check.RroFn))
                return Error(CheckResponse.Types.Status.ErrorNotRegisteredRro, "no fiscal number");

            lock (registers)
            {
                if (!registers.TryGetValue(check.RroFn, out Register register))
                    registers[check.RroFn] = register = new Register();
                if (check.CheckType != Check.Types.Type.Servicechk && !register.ShiftOpen)
                    return Error(CheckResponse.Types.Status.ErrorNotOpenShift, "no shift is open for " + check.RroFn);

                if (check.CheckType == Check.Types.Type.Servicechk && check.LocalNumber == 0)
                    register.ShiftOpen = true;
                else if (check.CheckType == Check.Types.Type.Zreport)
                    register.ShiftOpen = false;

                var document = new Document { Id = (++lastId).ToString(), CheckSign = check.CheckSign };
                register.Documents.Add(document);
                // DataSign here is the SHA-256 hash of the sent bytes, not a signature made by the
                // tax server.
                return new CheckResponse { Id = document.Id, DataSign = ByteString.CopyFrom(SHA256.HashData(check.CheckSign.ToByteArray())) };
            }
        }

        private CheckResponse Delete(ByteString fnSign, string id)
        {
            lock (registers)
            {
                var documents = DocumentsOf(fnSign);
                var document = string.IsNullOrEmpty(id) ? documents.LastOrDefault() : documents.FirstOrDefault(d => d.Id == id);
                if (document == null)
                    return Error(CheckResponse.Types.Status.ErrorCheck, "no such document for this register");
                documents.Remove(document);
                return new CheckResponse { Id = document.Id };
            }
        }

        private List<Document> DocumentsOf(ByteString fnSign)
        {
            return registers.TryGetValue(fnSign.ToStringUtf8(), out Register register) ? register.Documents : new List<Document>();
        }

        private static CheckResponse Error(CheckResponse.Types.Status status, string message)
        {
            return new CheckResponse { Status = status, ErrorMessage = message };
        }
    }
}
