/*
 * Runs KNmDacon against an AppServerHost started in the same process on loopback, so each call
 * goes over the net.tcp channel to an AppService whose state the tests read directly. xUnit
 * creates a new instance for each test, so each test gets its own port, service and KNmDacon, and
 * Dispose stops the host. Tests that need a session call Login first. DropSession resets the open
 * connections but keeps the same service, so stored rows and the login count carry over, which
 * lets the tests see which KNmDacon calls log in again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AppServer;
using Xunit;

namespace KNmDaconBD.Tests
{
    /// <summary>
    /// Drives KNmDacon as the COM host does, against the stand-in server started on a free loopback port.
    /// </summary>
    public class KNmDaconTests : IDisposable
    {
        private readonly int port = FreePort();
        private readonly AppService service = new AppService();
        private readonly AppServerHost host;
        private readonly KNmDacon dacon = new KNmDacon();
        private object ownerData;

        public KNmDaconTests()
        {
            host = new AppServerHost(service, port);
            host.Start();
            dacon.Set_Appserver("127.0.0.1", port.ToString());
        }

        public void Dispose()
        {
            host.Stop();
        }

        /// <summary>
        /// Binding port 0 makes the OS choose an unused port. The listener is stopped before
        /// returning, so the host can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void Login()
        {
            Assert.Equal(0, dacon.ProgramLogin(new object[] { "ana" }, out object dataOut, out String error));
        }

        /// <summary>
        /// Stop resets every open connection, and Start listens again on the same port with the
        /// same AppService, so only the session is lost.
        /// </summary>
        private void DropSession()
        {
            host.Stop();
            host.Start();
        }

        [Fact]
        public void LoginWithServerDownReportsTheConnectionError()
        {
            host.Stop();

            int result = dacon.ProgramLogin(new object[] { "ana" }, out object dataOut, out String error);

            Assert.Equal(1, result);
            // With no server to reach, dataOut is expected to be the integer 0, not null, and the
            // error text must name the port that was tried.
            Assert.Equal(0, dataOut);
            Assert.Contains(port.ToString(), error);
        }

        [Fact]
        public void LoginReturnsTheServersAnswer()
        {
            Assert.Equal(0, dacon.ProgramLogin(new object[] { "ana" }, out object dataOut, out String error));
            Assert.Equal(new object[] { "ana" }, dataOut);

            // The service refuses an empty user with 1, and its error text reaches the caller
            // unchanged.
            Assert.Equal(1, dacon.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("The user is missing", error);
        }

        [Fact]
        public void ProviderDataGoesThroughTheMidasInterface()
        {
            Login();
            Midas.IAppServer appServer = dacon;

            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("CLIENTES", new object[] { "a", "b" }, 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object parameters = DBNull.Value;
            Assert.Equal(new object[] { "a", "b" }, appServer.AS_GetRecords("CLIENTES", -1, out int recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            // A DBNull Params is expected to reach the service as a one-element array holding "".
            Assert.Equal(new object[] { "" }, service.ReceivedParams);
            // The service sends the same array back through ref, and the caller is expected to get
            // "" instead of the array.
            Assert.Equal("", parameters);

            parameters = new object[] { "p", 1 };
            appServer.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "cmd", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "p", 1 }, service.ReceivedParams);

            // Only CLIENTES is listed because each test starts with a new AppService that has no
            // other tables.
            Assert.Equal("CLIENTES", appServer.AS_GetProviderNames());

            object executeParams = new object[] { "x" };
            appServer.AS_Execute("CLIENTES", "cmd", ref executeParams, ref ownerData);
            // AS_Execute stores the params for the provider, and AS_GetParams returns what was
            // stored.
            Assert.Equal(new object[] { "x" }, appServer.AS_GetParams("CLIENTES", ref ownerData));

            Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("CLIENTES", DBNull.Value));
            Assert.Equal("row", appServer.AS_RowRequest("CLIENTES", "row", 0, ref ownerData));
        }

        [Fact]
        public void ServerServicesAnswerTheCaller()
        {
            Login();

            // The result is 1 because DBNull goes out as the one-element array { "" }, and the
            // service returns the input's length and echoes the input back.
            Assert.Equal(1, dacon.Generic(DBNull.Value, out object genericOut));
            Assert.Equal(new object[] { "" }, genericOut);

            // The service returns DateTime.Now on the same machine, so a one-minute window on each
            // side is enough.
            Assert.InRange(dacon.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            dacon.ActualizarSalidas("P01");
            Assert.Equal("P01", service.Salidas);

            dacon.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal(new object[] { "E1" }, service.Empresa);

            dacon.BuscarPathProgramaArreglo(new object[] { "prog" }, "params", "T", "U", out object path);
            Assert.Equal(new object[] { "prog", "params", "T", "U" }, path);

            Assert.Equal(3, dacon.GenerarRMT(new object[] { 1, 2, 3 }));

            Assert.Equal(0, dacon.EjecutarSQL(new object[] { "sql" }, out object sqlOut, out String sqlError));
            Assert.Equal(new object[] { "sql" }, sqlOut);
            Assert.Null(sqlError);
        }

        [Fact]
        public void DroppedSessionIsReconnectedWithTheFirstLogin()
        {
            Login();
            dacon.AS_ApplyUpdates("CLIENTES", new object[] { "a" }, 0, out int errorCount, ref ownerData);

            // The rows from the first session must still be read back, and the login count must
            // rise from 1 to 2, so AS_GetRecords logs in again with the first login's data before
            // it runs.
            DropSession();
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { "a" }, dacon.AS_GetRecords("CLIENTES", -1, out int recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, service.Logins);

            DropSession();
            // EjecutarSQL also logs in again, which raises the count to 3.
            Assert.Equal(0, dacon.EjecutarSQL(new object[] { "sql" }, out object sqlOut, out String sqlError));
            Assert.Equal(3, service.Logins);

            DropSession();
            // Generic does not log in again. It throws with the session-expired message, and the
            // login count stays at 3.
            var error = Assert.Throws<COMException>(() => dacon.Generic(new object[] { 1 }, out object genericOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);
            Assert.Equal(3, service.Logins);
        }

        [Fact]
        public void ServerFaultBecomesComException()
        {
            Login();
            object parameters = DBNull.Value;

            var error = Assert.Throws<COMException>(() => dacon.AS_GetRecords("NADA", -1, out int recsOut, 0, null, ref parameters, ref ownerData));

            // The FaultException text thrown by the service becomes the COMException message
            // unchanged.
            Assert.Equal("The provider NADA has no table", error.Message);
        }

        [Fact]
        public void DisposeClosesOrAbortsTheChannel()
        {
            Login();
            dacon.Dispose();
            // After Dispose the channel can no longer be used, so any call is expected to throw.
            Assert.Throws<COMException>(() => dacon.GenerarRMT(new object[] { 1 }));

            var other = new KNmDacon();
            other.Set_Appserver("127.0.0.1", port.ToString());
            Assert.Equal(0, other.ProgramLogin(new object[] { "ana" }, out object dataOut, out String loginError));
            DropSession();
            // After the session drops, GenerarRMT does not log in again and throws. The Dispose
            // that follows is expected to succeed even though the channel has already failed.
            Assert.Throws<COMException>(() => other.GenerarRMT(new object[] { 1 }));
            other.Dispose();
        }
    }
}
