using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KGnUemprServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KGnUemprBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in service on its own loopback port and drives KGnUempr as a COM
    /// client does: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class KGnUemprTests : IDisposable
    {
        private const string Address = "net.tcp://127.0.0.1:8531/";
        /// <summary>
        /// Not readonly because Restart replaces it; Dispose closes whichever host is current.
        /// </summary>
        private ServiceHost host = KGnUemprService.Host(Address);
        private readonly KGnUempr client = new KGnUempr();
        private object owner = null, dataOut;
        private string error;
        private int count;

        public KGnUemprTests()
        {
            client.Set_Appserver(Address, "KGnUemprWCF");
            // Every test starts logged in, since the server faults other calls until ProgramLogin
            // sets the session's user; dataOut keeps the login answer.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        public void Dispose()
        {
            client.Dispose();
            host.Close();
        }

        private string CaptureConsole(Action action)
        {
            // The server runs in this process, so its WriteLine lands in the StringWriter; finally
            // restores Console.Out even if the action throws.
            TextWriter old = Console.Out;
            StringWriter text = new StringWriter();
            Console.SetOut(text);
            try { action(); } finally { Console.SetOut(old); }
            return text.ToString();
        }

        [Fact]
        public void Login_ReturnsServerOutData_OrOneWithItsText()
        {
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Contains("usuario", error);
        }

        [Fact]
        public void GetRecords_ReturnsWhatTheServerBuiltFromTheRequest()
        {
            object parameters = new object[] { "C01", 7 };
            object result = client.AS_GetRecords("dspEmp", -1, out count, 0, "SELECT 1", ref parameters, ref owner);
            Assert.Equal(new object[] { "dspEmp", "SELECT 1", new object[] { "C01", 7 } }, result);
            // RecsOut is the count of parameters the server received: two.
            Assert.Equal(2, count);
        }

        [Fact]
        public void ApplyUpdates_NullAnswerReachesTheCallerAsDBNull()
        {
            Assert.Same(DBNull.Value, client.AS_ApplyUpdates("dspEmp", new object[] { "C01" }, 0, out count, ref owner));
            Assert.Equal(0, count);
        }

        [Fact]
        public void DataRequest_ReturnsTheData()
        {
            Assert.Equal(new object[] { "a", 1 }, client.AS_DataRequest("dspEmp", new object[] { "a", 1 }));
        }

        [Fact]
        public void GetProviderNames_ListsProvidersTheServerWasCalledWith()
        {
            client.AS_GetParams("dspNombres", ref owner);
            // The server's provider list is static and shared by every host in the process, so
            // other tests' names may appear too; hence Contains on the split string.
            Assert.Contains("dspNombres", ((string)client.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void GetParams_WritesOwnerData()
        {
            owner = "x";
            Assert.Equal(new object[] { "dspEmp" }, client.AS_GetParams("dspEmp", ref owner));
            // The server puts the provider name before the incoming OwnerData, and the result
            // returns through ref.
            Assert.Equal(new object[] { "dspEmp", "x" }, owner);
        }

        [Fact]
        public void RowRequest_ReturnsTheRow()
        {
            Assert.Equal(new object[] { 3, "b" }, client.AS_RowRequest("dspEmp", new object[] { 3, "b" }, 1, ref owner));
        }

        [Fact]
        public void Execute_WritesOwnerData()
        {
            object parameters = "p";
            client.AS_Execute("dspEmp", "DELETE", ref parameters, ref owner);
            Assert.Equal(new object[] { "DELETE", "p" }, owner);
        }

        [Fact]
        public void Generic_ReturnsTheServerOutData()
        {
            Assert.Equal(0, client.Generic(new object[] { "g", 2 }, out dataOut));
            Assert.Equal(new object[] { "g", 2 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerClock()
        {
            // Server and test share one clock; a minute either way covers call latency.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_AndAsignaEmpresa_ReachTheServer()
        {
            Assert.Contains("PRG01", CaptureConsole(() => client.ActualizarSalidas("PRG01")));
            Assert.Contains("E07", CaptureConsole(() => client.AsignaEmpresa(new object[] { "E07" })));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathPerProgram()
        {
            client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "/prg", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "/prg/P1", "/prg/P2" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServerNumber()
        {
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheServerOutData()
        {
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 2" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 2" }, dataOut);
        }

        [Fact]
        public void Requests_NullAndScalarInputsAreWrapped()
        {
            // DBNull parameters reach the server as {""} and a null command text as "", and the
            // caller's parameters come back as "".
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { "dspEmp", "", new object[] { "" } },
                client.AS_GetRecords("dspEmp", -1, out count, 0, null, ref parameters, ref owner));
            Assert.Equal("", parameters);
            parameters = 5;
            // A scalar parameter arrives wrapped in a one-element array, element 2 of the echo.
            Assert.Equal(new object[] { 5 }, ((object[])client.AS_GetRecords("dspEmp", -1, out count, 0, "", ref parameters, ref owner))[2]);
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "" }, client.AS_DataRequest("dspEmp", DBNull.Value));
        }

        [Fact]
        public void Errors_ReachTheCallerAsCOMException()
        {
            Assert.Throws<COMException>(() => new KGnUempr().BuscarFechaServidor());
            KGnUempr noLogin = new KGnUempr();
            noLogin.Set_Appserver(Address, "KGnUemprWCF");
            // The server's fault text, naming ProgramLogin, must reach the COMException message.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => noLogin.Generic(new object[] { 1 }, out dataOut)).Message);
            noLogin.Dispose();
        }

        private void Restart(params IEndpointBehavior[] behaviors)
        {
            // Closing the host breaks the client's session; the new host has no logged-in session,
            // so the client's next call reaches a server that does not know it.
            host.Close();
            host = KGnUemprService.Host(Address, behaviors);
        }

        /// <summary>
        /// Lets the server run AS_ApplyUpdates and EjecutarSQL, then drops the connection instead
        /// of replying, as when the reply of a committed update is lost.
        /// </summary>
        private class DropReply : IEndpointBehavior, IDispatchMessageInspector
        {
            public int Calls;

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext) { return null; }

            /// <summary>
            /// Runs after the operation has executed, so the update is done when the channel is
            /// aborted and the client never gets the answer; Calls counts these drops.
            /// </summary>
            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                if (reply.Headers.Action.EndsWith("AS_ApplyUpdatesResponse") || reply.Headers.Action.EndsWith("EjecutarSQLResponse"))
                {
                    Calls++;
                    OperationContext.Current.Channel.Abort();
                }
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher dispatcher)
            {
                dispatcher.DispatchRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection parameters) { }
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime runtime) { }
            public void Validate(ServiceEndpoint endpoint) { }
        }

        [Fact]
        public void Reconnect_RetryingCallLogsInAgainAndRetries()
        {
            Restart();
            object parameters = new object[] { "C01" };
            // This answer requires a fresh login first, since the new host's session has no user
            // and the server faults provider calls until ProgramLogin.
            Assert.Equal(new object[] { "dspEmp", "SELECT 1", new object[] { "C01" } },
                client.AS_GetRecords("dspEmp", -1, out count, 0, "SELECT 1", ref parameters, ref owner));
        }

        [Fact]
        public void Reconnect_OtherCallsThrowTheInactivityText()
        {
            Restart();
            // Unlike AS_GetRecords, Generic does not recover and must fail with a message about
            // inactivity.
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut)).Message);
        }

        [Fact]
        public void Reconnect_UpdatesWhoseReplyIsLostAreNotSentAgain()
        {
            DropReply drop = new DropReply();
            Restart(drop);
            // The restart broke the constructor's session, so the client is reconnected and logged
            // in before the drops are tested.
            client.Set_Appserver(Address, "KGnUemprWCF");
            client.ProgramLogin(new object[] { "ana" }, out dataOut, out error);
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => client.AS_ApplyUpdates("dspEmp", new object[] { "C01" }, 0, out count, ref owner)).Message);
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "INSERT" }, out dataOut, out error));
            // Two means each update reached the server once; a resend would run it again and raise
            // the count.
            Assert.Equal(2, drop.Calls);
            // After both lost replies the client must still serve a new call.
            Assert.Equal(0, client.Generic(new object[] { 1 }, out dataOut));
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            client.Dispose();
            // The class's Dispose calls client.Dispose again, so a second Dispose must not throw.
            Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { 1 }));
        }
    }
}
