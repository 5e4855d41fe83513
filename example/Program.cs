// Plays the COM host's part: creates KNmDacon, points it at the application server and logs in,
// then applies rows to a provider and reads them back. Usage: HOST PORT USER PROVIDER ROW...
using System;
using System.Linq;
using KNmDaconBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dacon = new KNmDacon();
            dacon.Set_Appserver(args[0], args[1]);
            if (dacon.ProgramLogin(new object[] { args[2] }, out object dataOut, out String error) != 0)
            {
                Console.WriteLine("Login refused: " + error);
                return 1;
            }

            object ownerData = null;
            object parameters = DBNull.Value;
            dacon.AS_ApplyUpdates(args[3], args.Skip(4).ToArray<object>(), 0, out int errorCount, ref ownerData);
            Console.WriteLine("Applied " + (args.Length - 4) + " rows, errors: " + errorCount);
            var rows = (object[])dacon.AS_GetRecords(args[3], -1, out int recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("Rows read back (" + recsOut + "): " + String.Join(", ", rows));
            Console.WriteLine("Providers: " + dacon.AS_GetProviderNames());
            Console.WriteLine("Server date: " + dacon.BuscarFechaServidor());
            dacon.Dispose();
            return 0;
        }
    }
}
