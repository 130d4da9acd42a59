/*
 * Walks one register's shift on the tax server through DFSconnector. It opens a shift, sends two
 * cheques, reads the last cheque, deletes it and reads the last one again. It then sends a
 * Z-report and tries one more cheque, whose refusal is caught as ErrorNotOpenShiftException. Each
 * document is a small XML byte string built from a type and a number.
 */
using DFS;
using ExceptionsLibrary;
using System;
using System.Text;

namespace Example
{
    /// <summary>
    /// Sends a shift's documents to the tax server named in App.config.
    /// </summary>
    public static class DfsScenario
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Example dfs <FN> <date yyyyMMddHHmmss>");
                return 2;
            }
            string fn = args[0], date = args[1];
            // For the last-check calls, the register is named by the UTF-8 bytes of its fiscal
            // number.
            byte[] fnSign = Encoding.UTF8.GetBytes(fn);
            var connector = new DFSconnector();

            Console.WriteLine("open shift: id " + connector.RequestOpenShift(Document("OPEN", 0), fn, date, ""));
            Console.WriteLine("cheque 1: id " + connector.RequestDoCheck(Document("CHECK", 1), fn, date, "", "", 1));
            Console.WriteLine("cheque 2: id " + connector.RequestDoCheck(Document("CHECK", 2), fn, date, "", "", 2));
            Console.WriteLine("last check: " + Encoding.UTF8.GetString(connector.RequestLastCheck(fnSign)));
            connector.deleteLastCheck(fnSign);
            Console.WriteLine("last check deleted, now: " + Encoding.UTF8.GetString(connector.RequestLastCheck(fnSign)));
            Console.WriteLine("Z-report: id " + connector.RequestZreport(Document("ZREP", 3), fn, date, ""));
            try
            {
                // The Z-report has closed the shift, so this cheque is expected to be refused.
                connector.RequestDoCheck(Document("CHECK", 4), fn, date, "", "", 4);
            }
            catch (ErrorNotOpenShiftException ex)
            {
                Console.WriteLine("cheque after the Z-report: " + ex.Message + " (" + ex.GetDescription + ")");
            }
            return 0;
        }

        private static byte[] Document(string type, int number)
        {
            // Document("CHECK", 1) gives the bytes of <CHECK N="1"/>.
            return Encoding.UTF8.GetBytes($"<{type} N=\"{number}\"/>");
        }
    }
}
