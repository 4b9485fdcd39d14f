using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KNmCoradBD;
using Xunit;

namespace KNmCoradBD.Tests
{
    public class KNmCoradTests : IDisposable
    {
        readonly int puerto;
        ServiceHost host;
        readonly StringWriter salida = new StringWriter();

        public KNmCoradTests()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped right away so
            // the host can bind the same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Programa.Abrir(puerto);
            Console.SetOut(salida);
        }

        public void Dispose()
        {
            // Abort tears the host down at once instead of waiting for the sessions the test left
            // open.
            host.Abort();
        }

        /// <summary>
        /// Sets the server, then logs in as usuario; the login result is ignored, so a test that
        /// needs a failed login builds its client by hand.
        /// </summary>
        KNmCorad Conectar(string usuario = "usuario")
        {
            KNmCorad corad = new KNmCorad();
            corad.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            corad.ProgramLogin(new object[] { usuario }, out datos, out error);
            return corad;
        }

        /// <summary>
        /// Shared targets for out and ref arguments; owner stays null, which is why the server
        /// prints it as null.
        /// </summary>
        object owner = null;
        object datos;
        string error;

        string Impreso()
        {
            return salida.ToString();
        }

        // One test a job.

        [Fact]
        public void ProgramLogin_DevuelveElUsuario()
        {
            KNmCorad corad = new KNmCorad();
            corad.Set_Appserver("localhost", puerto.ToString());
            // 0 means success, and the server answers with the user name it stored for the
            // session.
            Assert.Equal(0, corad.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetRecords_DevuelveLosPrimerosRegistros()
        {
            KNmCorad corad = Conectar();
            int errores, registros;
            corad.AS_ApplyUpdates("Lectura", new object[] { "a", "b", "c" }, 0, out errores, ref owner);
            object parametros = new object[] { 1 };
            // Three records are stored and Count 2 keeps the first two, so RecsOut is 2.
            Assert.Equal(new object[] { "a", "b" }, corad.AS_GetRecords("Lectura", 2, out registros, 0, "", ref parametros, ref owner));
            Assert.Equal(2, registros);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaElDeltaYDevuelveDBNull()
        {
            KNmCorad corad = Conectar();
            int errores, registros;
            Assert.Equal(DBNull.Value, corad.AS_ApplyUpdates("Escritura", new object[] { "x", 7 }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = "";
            // Count -1 takes every stored record, in the order they were sent.
            Assert.Equal(new object[] { "x", 7 }, corad.AS_GetRecords("Escritura", -1, out registros, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void AS_GetProviderNames_Y_AS_GetParams()
        {
            KNmCorad corad = Conectar();
            object parametros = new object[] { "p", 2 };
            // AS_Execute creates the provider when needed and stores Params on it, which is what
            // AS_GetParams later returns.
            corad.AS_Execute("Nombres", "", ref parametros, ref owner);
            Assert.Contains("Nombres", ((string)corad.AS_GetProviderNames()).Split(';'));
            Assert.Equal(new object[] { "p", 2 }, corad.AS_GetParams("Nombres", ref owner));
        }

        [Fact]
        public void AS_DataRequest_Y_AS_RowRequest()
        {
            KNmCorad corad = Conectar();
            Assert.Equal(new object[] { "d", 1 }, corad.AS_DataRequest("Datos", new object[] { "d", 1 }));
            Assert.Equal("fila", corad.AS_RowRequest("Datos", "fila", 3, ref owner));
        }

        [Fact]
        public void AS_Execute_EnviaComandoYParametros()
        {
            KNmCorad corad = Conectar();
            object parametros = new object[] { 5 };
            corad.AS_Execute("Ejecucion", "BORRAR", ref parametros, ref owner);
            // Printed format: strings in double quotes, arrays in braces, null as the word null.
            Assert.Contains("AS_Execute(\"Ejecucion\", \"BORRAR\", {5}, null)", Impreso());
        }

        [Fact]
        public void Generic_DevuelveLosDatos()
        {
            KNmCorad corad = Conectar();
            Assert.Equal(2, corad.Generic(new object[] { "a", 1 }, out datos));
            Assert.Equal(new object[] { "a", 1 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            KNmCorad corad = Conectar();
            // Client and server share one clock, so a one-minute window either way is enough.
            Assert.InRange(corad.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Conectar().ActualizarSalidas("nomina");
            Assert.Contains("ActualizarSalidas(\"nomina\")", Impreso());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLasRutas()
        {
            Conectar().BuscarPathProgramaArreglo(new object[] { "a", "b" }, "/p", "T", "U", out datos);
            // Each program name becomes name + ".exe " + the parameter string.
            Assert.Equal(new object[] { "a.exe /p", "b.exe /p" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultado()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_LlegaAlServidor()
        {
            Conectar().AsignaEmpresa(new object[] { "07" });
            Assert.Contains("AsignaEmpresa(\"07\")", Impreso());
        }

        [Fact]
        public void EjecutarSQL_DevuelveElResultado()
        {
            // A statement that is not empty gives 0, an empty error text and the input echoed
            // back.
            Assert.Equal(0, Conectar().EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmCorad corad = Conectar();
            corad.Dispose();
            // Once the client is disposed, any further call fails with COMException.
            Assert.Throws<COMException>(() => corad.BuscarFechaServidor());
        }

        // Rules and error paths.

        [Fact]
        public void ProgramLogin_RechazaUsuarioVacio()
        {
            KNmCorad corad = new KNmCorad();
            corad.Set_Appserver("localhost", puerto.ToString());
            // An empty user name makes the server return 1 with its reason in the error text.
            Assert.Equal(1, corad.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("Usuario requerido", error);
        }

        [Fact]
        public void Argumentos_SeAdaptanAlContrato()
        {
            KNmCorad corad = Conectar();
            int errores, registros;
            // A Delta that is not an array is stored as one record.
            corad.AS_ApplyUpdates("Forma", "r", 0, out errores, ref owner);
            object parametros = 5;
            // Params 5 with a null CommandText; the printed line below shows it reached the server
            // as {5} with "" as the command text.
            corad.AS_GetRecords("Forma", -1, out registros, 0, null, ref parametros, ref owner);
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            corad.AS_GetRecords("Forma", -1, out registros, 0, "SQL", ref parametros, ref owner);
            // In both calls Params comes back as "", while DBNull.Value went out as {""}.
            Assert.Equal("", parametros);
            // A DBNull.Value argument is sent as {""}, as the last assertion shows.
            corad.AS_DataRequest("Forma", DBNull.Value);
            Assert.Contains("AS_GetRecords(\"Forma\", -1, 0, \"\", {5}, null)", Impreso());
            Assert.Contains("AS_GetRecords(\"Forma\", -1, 0, \"SQL\", {\"\"}, null)", Impreso());
            Assert.Contains("AS_DataRequest(\"Forma\", {\"\"})", Impreso());
        }

        [Fact]
        public void FallosDelServidor_LleganComoCOMException()
        {
            KNmCorad corad = new KNmCorad();
            corad.Set_Appserver("localhost", puerto.ToString());
            // No login was made, so the server's fault text arrives unchanged as the COMException
            // message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => corad.GenerarRMT(new object[] { 1 })).Message);
            corad = Conectar();
            // Contains rather than Equal because only the fault text is known to be part of the
            // message.
            Assert.Contains("Proveedor desconocido: Nadie", Assert.Throws<COMException>(() => corad.AS_GetParams("Nadie", ref owner)).Message);
        }

        /// <summary>
        /// Gives the client a one-second timeout and holds the stand-in's output for two seconds,
        /// so the next call reaches the server but its reply comes after the timeout.
        /// </summary>
        void Demorar(KNmCorad corad)
        {
            ((IContextChannel)typeof(KNmCorad).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(corad)).OperationTimeout = TimeSpan.FromSeconds(1);
            // The thread sets the event only after it holds the lock, so when WaitOne returns the
            // next server print is sure to block for the full two seconds.
            ManualResetEvent tomado = new ManualResetEvent(false);
            new Thread(() => { lock (Console.Out) { tomado.Set(); Thread.Sleep(2000); } }).Start();
            tomado.WaitOne();
        }

        [Fact]
        public void TiempoAgotado_NoRepiteLaEscritura()
        {
            // Two clients, because each Demorar sets the timeout on one channel only; the second
            // Demorar waits until the first two-second hold has ended.
            KNmCorad actualizacion = Conectar(), sql = Conectar();
            int errores;
            Demorar(actualizacion);
            Assert.Contains("El tiempo de inactividad ha sido superado",
                Assert.Throws<COMException>(() => actualizacion.AS_ApplyUpdates("Demora", "r", 0, out errores, ref owner)).Message);
            Demorar(sql);
            Assert.Contains("El tiempo de inactividad ha sido superado",
                Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT" }, out datos, out error)).Message);
        }

        [Fact]
        public void Reconexion_ReintentaConNuevoCanalYLogin()
        {
            KNmCorad lectura = Conectar(), generico = Conectar();
            int errores, registros;
            lectura.AS_ApplyUpdates("Reconexion", "r", 0, out errores, ref owner);
            host.Close();
            host = Programa.Abrir(puerto);
            object parametros = "";
            // The new session starts without a user, so getting the record back means the client
            // opened a new channel and logged in again before retrying.
            Assert.Equal(new object[] { "r" }, lectura.AS_GetRecords("Reconexion", -1, out registros, 0, "", ref parametros, ref owner));
            // The other client's call after the restart is expected to fail with the timeout
            // message.
            Assert.Contains("El tiempo de inactividad ha sido superado",
                Assert.Throws<COMException>(() => generico.Generic(new object[] { 1 }, out datos)).Message);
        }
    }
}
