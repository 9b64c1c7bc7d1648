using System;
using System.Runtime.InteropServices;
using KNmRacioBD;
using Xunit;

namespace KNmRacioBD.Tests
{
    public class KNmRacioTests : IClassFixture<StandIn>, IDisposable
    {
        private readonly StandIn server;
        private readonly KNmRacio racio;

        public KNmRacioTests(StandIn server)
        {
            this.server = server;
            this.racio = server.Login();
        }

        /// <summary>
        /// Implemented explicitly so it does not clash with the public Dispose test below. Logout
        /// disposes racio again after that test has already disposed it, so KNmRacio.Dispose has to
        /// accept a second call without throwing.
        /// </summary>
        void IDisposable.Dispose()
        {
            server.Logout(racio);
        }

        /// <summary>
        /// Runs statements that must succeed, meaning a result of 0. The output rows and error text
        /// are dropped.
        /// </summary>
        private void Sql(params object[] data)
        {
            object dataOut;
            string error;
            Assert.Equal(0, racio.EjecutarSQL(data, out dataOut, out error));
        }

        [Fact]
        public void ProgramLogin()
        {
            object dataOut;
            string error;
            Assert.Equal(0, racio.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        }

        [Fact]
        public void Generic()
        {
            object dataOut;
            Assert.Equal(2, racio.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // Test and server run on the same machine, so the server clock only has to land within
            // a minute either side of the test's clock.
            Assert.InRange(racio.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresa()
        {
            racio.AsignaEmpresa(new object[] { "EMP07" });
            server.WaitFor("empresa EMP07 de admin");
            racio.ActualizarSalidas("NOMINA");
            server.WaitFor("salida de NOMINA por admin");
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object dataOut;
            racio.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTA" }, "", "A", "admin", out dataOut);
            object[] paths = (object[])dataOut;
            Assert.Equal(2, paths.Length);
            Assert.EndsWith("/CONTA.exe", (string)paths[1]);
        }

        [Fact]
        public void GenerarRMT()
        {
            Assert.Equal(3, racio.GenerarRMT(new object[] { "r1", "r2", "r3" }));
        }

        [Fact]
        public void EjecutarSQL()
        {
            Sql("CREATE TABLE sql_rows (code INTEGER, name TEXT)");
            // The null value is stored as NULL and read back as null. SQLite integers come back as
            // long, hence 1L and 2L below.
            Sql("INSERT INTO sql_rows VALUES (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, null);
            object dataOut;
            string error;
            Assert.Equal(0, racio.EjecutarSQL(new object[] { "SELECT code, name FROM sql_rows ORDER BY code" }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, null } }, (object[])dataOut);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            Sql("CREATE TABLE provider_names (code INTEGER)");
            // Uses Contains rather than Equal because every test creates tables in the one shared
            // database.
            Assert.Contains("provider_names", (object[])racio.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams()
        {
            Sql("CREATE TABLE params_cols (code INTEGER, name TEXT)");
            object owner = null;
            Assert.Equal(new object[] { "code", "name" }, (object[])racio.AS_GetParams("params_cols", ref owner));
        }

        [Fact]
        public void AS_GetRecords()
        {
            Sql("CREATE TABLE records (code INTEGER)");
            Sql("INSERT INTO records VALUES (1), (2), (3)");
            int recsOut;
            object parameters = DBNull.Value;
            object owner = null;
            object rows = racio.AS_GetRecords("records", 2, out recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, (object[])rows);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            Sql("CREATE TABLE updates (code INTEGER PRIMARY KEY, name TEXT)");
            int errorCount;
            object owner = null;
            // Each inner array is one row, inserted with its values in column order.
            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // A null result from the service comes back as DBNull.
            Assert.Equal(DBNull.Value, racio.AS_ApplyUpdates("updates", delta, 0, out errorCount, ref owner));
            Assert.Equal(0, errorCount);

            // Code 1 already exists, so this insert breaks the primary key. The failure is not
            // thrown: it comes back as one message in the result array, and ErrorCount is 1.
            object result = racio.AS_ApplyUpdates("updates", new object[] { new object[] { 1, "Otra" } }, 0, out errorCount, ref owner);
            Assert.Equal(1, errorCount);
            Assert.Contains("constraint", (string)((object[])result)[0], StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void AS_RowRequest()
        {
            Sql("CREATE TABLE row_request (code INTEGER, name TEXT)");
            Sql("INSERT INTO row_request VALUES (1, 'Ana'), (2, 'Luis')");
            object owner = null;
            Assert.Equal(new object[] { new object[] { 2L, "Luis" } }, (object[])racio.AS_RowRequest("row_request", 2, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest()
        {
            Assert.Equal(new object[] { "x", 1 }, (object[])racio.AS_DataRequest("any", new object[] { "x", 1 }));
        }

        [Fact]
        public void AS_Execute()
        {
            Sql("CREATE TABLE executed (code INTEGER)");
            // A single array whose one element binds to @p1.
            object parameters = new object[] { 5 };
            object owner = null;
            racio.AS_Execute("executed", "INSERT INTO executed VALUES (@p1)", ref parameters, ref owner);
            object dataOut;
            string error;
            racio.EjecutarSQL(new object[] { "SELECT code FROM executed" }, out dataOut, out error);
            Assert.Equal(new object[] { new object[] { 5L } }, (object[])dataOut);
        }

        [Fact]
        public void Dispose()
        {
            racio.Dispose();
            // After Dispose, calls reach the caller as a COMException whose message names
            // ObjectDisposedException.
            COMException ex = Assert.Throws<COMException>(() => racio.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", ex.Message);
            // Nothing to close before Set_Appserver.
            new KNmRacio().Dispose();
        }

        [Fact]
        public void RefusedLoginAndNoServer()
        {
            object dataOut;
            string error;
            Assert.Equal(1, racio.ProgramLogin(new object[] { "admin", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave vacios", error);

            KNmRacio nobody = new KNmRacio();
            nobody.Set_Appserver("127.0.0.1", "1");
            Assert.Equal(0, nobody.ProgramLogin(new object[] { "admin", "clave" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void FaultsAndSqlErrors()
        {
            object parameters = null;
            object owner = null;
            COMException ex = Assert.Throws<COMException>(() => racio.AS_Execute("missing", "DELETE FROM missing", ref parameters, ref owner));
            Assert.Contains("no such table: missing", ex.Message);

            object dataOut;
            string error;
            Assert.Equal(1, racio.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ValuesSentAndReturned()
        {
            int recsOut;
            object owner = null;
            object parameters = DBNull.Value;
            // Parameters given as DBNull.Value reach the server as one empty string, so SELECT @p1
            // yields "". The ref parameter also comes back as "".
            Assert.Equal(new object[] { new object[] { "" } }, (object[])racio.AS_GetRecords("p", 0, out recsOut, 0, "SELECT @p1", ref parameters, ref owner));
            Assert.Equal("", parameters);

            parameters = 9;
            // A single scalar such as 9 binds to @p1. The ref parameter still comes back as ""
            // rather than 9.
            Assert.Equal(new object[] { new object[] { 9L } }, (object[])racio.AS_GetRecords("p", 0, out recsOut, 0, "SELECT @p1", ref parameters, ref owner));
            Assert.Equal("", parameters);

            object dataOut;
            // DBNull.Value goes out as a one-element array holding "", so Generic's count is 1.
            Assert.Equal(1, racio.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Equal(new object[] { "" }, (object[])racio.AS_DataRequest("any", DBNull.Value));
        }

        [Fact]
        public void Reconnection()
        {
            // Uses its own server so the stops and restarts below leave the shared fixture alone.
            // Leaving the using block kills this process.
            using (StandIn own = new StandIn())
            {
                KNmRacio session = own.Login();
                own.Stop();
                own.Start();
                // The first call on the session after a restart fails with this timeout message.
                COMException ex = Assert.Throws<COMException>(() => session.Generic(new object[] { 1 }, out _));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);

                object dataOut;
                string error;
                // The next call succeeds with no new Set_Appserver or login from the test. The
                // restart cleared the captured lines, so the ProgramLogin line awaited below shows
                // that KNmRacio logged in again with the stored credentials.
                Assert.Equal(0, session.EjecutarSQL(new object[] { "SELECT @p1", 7 }, out dataOut, out error));
                Assert.Equal(new object[] { new object[] { 7L } }, (object[])dataOut);
                own.WaitFor("ProgramLogin(admin, clave)");

                own.Stop();
                own.Start();
                int recsOut;
                object parameters = 8;
                object owner = null;
                // After this second restart the call is expected to succeed at once, again with a
                // fresh login seen on the server.
                Assert.Equal(new object[] { new object[] { 8L } }, (object[])session.AS_GetRecords("p", 0, out recsOut, 0, "SELECT @p1", ref parameters, ref owner));
                own.WaitFor("ProgramLogin(admin, clave)");
            }
        }
    }
}
