using System;

namespace Example
{
    /// <summary>
    /// Runs one scenario of the parts, named by the first argument, on the rest of the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scenario = args.Length > 0 ? args[0] : "";
            string[] rest = args.Length > 0 ? args[1..] : args;
            switch (scenario)
            {
                case "backup":
                    return BackupScenario.Run(rest);
                case "cheque":
                    return ChequeScenario.Run(rest);
                case "dfs":
                    return DfsScenario.Run(rest);
                case "stamps":
                    return StampsScenario.Run(rest);
                default:
                    Console.Error.WriteLine("Usage: Example backup|cheque|dfs|stamps ...");
                    return 2;
            }
        }
    }
}
