using System;
using System.Runtime.InteropServices;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Each job of the library, called as a COM program calls it, against the app server stand-in.
    /// </summary>
    public class AppServerProxyTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// The fixture's shared proxy, already logged in, so tests using it need no login of their
        /// own.
        /// </summary>
        private readonly AppServerProxy proxy;
        /// <summary>
        /// Out targets for EjecutarSQL calls in the helper, the tests and the lambdas given to
        /// Assert.Throws; their values matter only right after each call.
        /// </summary>
        private object rows;
        private string error;

        public AppServerProxyTests(StandIn server)
        {
            proxy = server.Shared;
        }

        /// <summary>
        /// Sends the array as EjecutarSQL's input, with the SQL first and its parameter values
        /// after it. It fails the test on status -1 and returns the rows, each an object[] of
        /// column values.
        /// </summary>
        private object[] Sql(params object[] statement)
        {
            Assert.NotEqual(-1, proxy.EjecutarSQL(statement, out rows, out error));
            return (object[])rows;
        }

        [Fact]
        public void SetAppserverAndProgramLogin_ReturnTheServersCodeAndData()
        {
            // Uses its own server so that the logins it tries do not touch the shared session.
            using (StandIn own = new StandIn())
            {
                AppServerProxy caller = new AppServerProxy();
                caller.Set_Appserver("127.0.0.1", own.Port);
                object data;
                Assert.Equal(2, caller.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out data, out error));
                Assert.Equal(new object[] { StandIn.User }, data);

                Assert.Equal(1, caller.ProgramLogin(new object[] { StandIn.User, "wrong" }, out data, out error));
                Assert.Equal("Wrong user name or password", error);
            }
        }

        [Fact]
        public void AsignaEmpresaAndActualizarSalidas_RecordTheExitWithUserAndCompany()
        {
            // The company must be set before ActualizarSalidas, which stores it with the logged-in
            // user in the SALIDAS row.
            proxy.AsignaEmpresa(new object[] { "EMP1" });
            proxy.ActualizarSalidas("PROG1");
            Assert.Equal(new object[] { new object[] { StandIn.User, "EMP1" } }, Sql("SELECT USUARIO, EMPRESA FROM SALIDAS WHERE CODIGO = ?", "PROG1"));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            // Both processes run on this machine, so a window of one minute either side only
            // allows for the time the call takes.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_ReturnsStatusRowsAndError()
        {
            Sql("CREATE TABLE STATEMENTS (A INTEGER, B TEXT)");
            // The status is the number of rows changed. The two ? take 1 and "x", and the literal
            // row adds a second, which gives 2.
            Assert.Equal(2, proxy.EjecutarSQL(new object[] { "INSERT INTO STATEMENTS VALUES (?, ?), (2, 'y')", 1, "x" }, out rows, out error));
            // SQLite gives INTEGER values back as Int64, hence 1L and 2L.
            Assert.Equal(new object[] { new object[] { 1L, "x" }, new object[] { 2L, "y" } }, Sql("SELECT * FROM STATEMENTS ORDER BY A"));

            // A missing table gives status -1, with SQLite's own message in the error text.
            Assert.Equal(-1, proxy.EjecutarSQL(new object[] { "SELECT * FROM MISSING" }, out rows, out error));
            Assert.Contains("no such table: MISSING", error);
        }

        [Fact]
        public void Generic_SendsItsDataAndDBNullAsOneEmptyString()
        {
            object data;
            Assert.Equal(2, proxy.Generic(new object[] { 1, "a" }, out data));
            Assert.Equal(new object[] { 1, "a" }, data);

            // DBNull as input is expected to reach the server as a one-element array holding an
            // empty string, so the count is 1.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsEachProgramsPath()
        {
            Sql("INSERT INTO PROGRAMAS VALUES (?, ?)", "PROG2", "/apps/prog2");
            object paths;
            // "NONE" has no PROGRAMAS row, so its place in the answer holds an empty string.
            proxy.BuscarPathProgramaArreglo(new object[] { "PROG2", "NONE" }, "", "U", StandIn.User, out paths);
            Assert.Equal(new object[] { "/apps/prog2", "" }, paths);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersCount()
        {
            // The server answers with the number of elements sent: three here.
            Assert.Equal(3, proxy.GenerarRMT(new object[] { "a", 2, 3.5 }));
        }

        [Fact]
        public void ASGetRecords_WrapsScalarAndDBNullParamsAndClearsThem()
        {
            Sql("CREATE TABLE RECORDS (A INTEGER)");
            Sql("INSERT INTO RECORDS VALUES (1), (2), (3)");
            int count;
            object owner = null;

            object parameters = 1;
            // The scalar 1 is expected to go out as a one-element parameter list. Of the rows 1, 2
            // and 3, only 2 and 3 are greater than it, so the count is 2.
            object result = proxy.AS_GetRecords("RECORDS", -1, out count, 0, "SELECT A FROM RECORDS WHERE A > ? ORDER BY A", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 2L }, new object[] { 3L } }, result);
            Assert.Equal(2, count);
            // After the call the test expects the caller's parameters to be replaced by an empty
            // string.
            Assert.Equal("", parameters);

            parameters = new object[] { 1, 3 };
            result = proxy.AS_GetRecords("RECORDS", -1, out count, 0, "SELECT A FROM RECORDS WHERE A > ? AND A < ?", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 2L } }, result);

            parameters = DBNull.Value;
            // With DBNull parameters and no command text, the whole table is expected to be read,
            // and Count 2 limits the three rows to two.
            proxy.AS_GetRecords("RECORDS", 2, out count, 0, null, ref parameters, ref owner);
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ASApplyUpdates_ReturnsDBNullWhenAllRowsGoIn()
        {
            Sql("CREATE TABLE UPDATES (A INTEGER PRIMARY KEY, B TEXT)");
            int errors;
            object owner = null;
            // MaxErrors -1 sets no limit. When every row goes in, the test expects DBNull rather
            // than a list of failed rows.
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("UPDATES", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, -1, out errors, ref owner));
            Assert.Equal(0, errors);

            // Key 1 is already taken, so only (1, "c") fails; (3, "d") goes in, which gives an
            // error count of 1.
            object failed = proxy.AS_ApplyUpdates("UPDATES", new object[] { new object[] { 1, "c" }, new object[] { 3, "d" } }, -1, out errors, ref owner);
            Assert.Equal(new object[] { new object[] { 1, "c" } }, failed);
            Assert.Equal(1, errors);
        }

        [Fact]
        public void ASExecute_RunsTheCommandWithItsParams()
        {
            Sql("CREATE TABLE EXECUTED (A TEXT)");
            object parameters = new object[] { "x" }, owner = null;
            proxy.AS_Execute("EXECUTED", "INSERT INTO EXECUTED VALUES (?)", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { "x" } }, Sql("SELECT A FROM EXECUTED"));
        }

        [Fact]
        public void ASGetProviderNamesAndGetParams_DescribeTheTables()
        {
            object owner = null;
            // Provider names come back as one comma-separated string of table names, and PROGRAMAS
            // is among them.
            Assert.Contains("PROGRAMAS", ((string)proxy.AS_GetProviderNames()).Split(','));
            // The parameters of a provider are its column names, in the order the table was
            // defined.
            Assert.Equal(new object[] { "CODIGO", "PATH" }, proxy.AS_GetParams("PROGRAMAS", ref owner));
        }

        [Fact]
        public void ASDataRequestAndRowRequest_SendTheirDataAndDBNullAsOneEmptyString()
        {
            object owner = null;
            Assert.Equal(new object[] { "d", 1 }, proxy.AS_DataRequest("P", new object[] { "d", 1 }));
            // As with Generic, DBNull is expected to arrive as a one-element array holding an
            // empty string.
            Assert.Equal(new object[] { "" }, proxy.AS_DataRequest("P", DBNull.Value));
            Assert.Equal(new object[] { "r" }, proxy.AS_RowRequest("P", new object[] { "r" }, 0, ref owner));
        }

        [Fact]
        public void Errors_ReachTheCallerAsCOMException()
        {
            using (StandIn own = new StandIn())
            {
                AppServerProxy caller = new AppServerProxy();
                // A proxy with no server set fails with a COMException rather than another
                // exception type.
                Assert.Throws<COMException>(() => caller.BuscarFechaServidor());

                caller.Set_Appserver("127.0.0.1", own.Port);
                // The server's fault text for a session without a login reaches the caller as the
                // COMException message.
                COMException fault = Assert.Throws<COMException>(() => caller.GenerarRMT(new object[] { 1 }));
                Assert.Equal("This session has no accepted login", fault.Message);
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            using (StandIn own = new StandIn())
            {
                AppServerProxy caller = own.LoggedIn();
                caller.Dispose();
                // Once disposed, the proxy can no longer make calls, and they fail as
                // COMException.
                Assert.Throws<COMException>(() => caller.GenerarRMT(new object[] { 1 }));
            }
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroWithTheReasonWhenTheServerIsGone()
        {
            using (StandIn gone = new StandIn())
            {
                AppServerProxy caller = gone.LoggedIn();
                gone.Stop();
                object data;
                // With the server gone, the test expects ProgramLogin to return 0 and a reason in
                // the error text rather than throw.
                Assert.Equal(0, caller.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out data, out error));
                Assert.NotEmpty(error);
            }
        }

        [Fact]
        public void Reconnect_ReplaysTheLoginAndRetriesOnlyWhereTheCallSaysSo()
        {
            using (StandIn restarted = new StandIn())
            {
                AppServerProxy caller = restarted.LoggedIn();
                restarted.Stop();
                restarted.Start();
                int count;
                object parameters = DBNull.Value, owner = null;
                // The restarted process has no session for this proxy. The read is expected to
                // succeed anyway, so the proxy must log in again and resend the call.
                Assert.Equal(new object[] { new object[] { 1L } }, caller.AS_GetRecords("", -1, out count, 0, "SELECT 1", ref parameters, ref owner));

                // A statement or an update whose reply is lost may have run, so it is not sent again.
                restarted.Stop();
                restarted.Start();
                // The lost CREATE TABLE is not resent, yet the next statement gets status -1 with
                // no exception. This shows the proxy reconnected, and that LOST was never created.
                Assert.Throws<COMException>(() => caller.EjecutarSQL(new object[] { "CREATE TABLE LOST (A)" }, out rows, out error));
                Assert.Equal(-1, caller.EjecutarSQL(new object[] { "SELECT * FROM LOST" }, out rows, out error));
                restarted.Stop();
                restarted.Start();
                Assert.Throws<COMException>(() => caller.AS_ApplyUpdates("SALIDAS", new object[] { new object[] { "P", "U", "E", "F" } }, -1, out count, ref owner));
                // Status 0 means no rows were read: the restarted database is empty and the lost
                // insert was not sent again.
                Assert.Equal(0, caller.EjecutarSQL(new object[] { "SELECT * FROM SALIDAS" }, out rows, out error));

                restarted.Stop();
                restarted.Start();
                object data;
                // Generic is not retried after a restart either; the call fails as a COMException.
                Assert.Throws<COMException>(() => caller.Generic(new object[] { 1 }, out data));
            }
        }
    }
}
