// Stand-in for the application server's service: IKNmDaconWCF in memory, shared by every
// connection, each output computed from the inputs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmDaconBD.ServiceReference;

namespace AppServer
{
    public class AppService : IKNmDaconWCF
    {
        private readonly object sync = new object();
        private readonly Dictionary<String, List<object>> tables = new Dictionary<String, List<object>>();
        private readonly Dictionary<String, object> providerParams = new Dictionary<String, object>();
        private int logins;

        /// <summary>Successful logins so far.</summary>
        public int Logins { get { return logins; } }
        /// <summary>The Params that the last AS_GetRecords received.</summary>
        public object[] ReceivedParams { get; private set; }
        /// <summary>What the last ActualizarSalidas was given.</summary>
        public String Salidas { get; private set; }
        /// <summary>What the last AsignaEmpresa was given.</summary>
        public object[] Empresa { get; private set; }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (sync)
            {
                if (!tables.TryGetValue(ProviderName, out List<object> rows))
                    tables[ProviderName] = rows = new List<object>();
                rows.AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ReceivedParams = Params;
            object[] records;
            lock (sync)
            {
                if (!tables.TryGetValue(ProviderName, out List<object> rows))
                    throw new FaultException("The provider " + ProviderName + " has no table");
                records = (Count == -1 ? rows : rows.Take(Count)).ToArray();
            }
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (sync)
                return String.Join(";", tables.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (sync)
                return providerParams.TryGetValue(ProviderName, out object value) ? value : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (sync)
                providerParams[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            String user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as String : null;
            if (String.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "The user is missing";
                return 1;
            }
            Interlocked.Increment(ref logins);
            pDataOUT = new object[] { user };
            pStError = null;
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = null;
            return 0;
        }
    }
}
