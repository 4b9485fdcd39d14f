// Stand-in for the application server that KNmCorad calls. The real server, with its databases,
// can't be had here: this one keeps the providers' records in memory and answers each call of the
// contract plainly, printing one line per call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmCoradBD.ServiceReference;

namespace AppServer
{
    public class Programa
    {
        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:{puerto}/.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
            KnownTypesSerializerBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmCoradWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/"));
            host.Open();
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKNmCoradWCF
    {
        class Proveedor
        {
            public List<object> Registros = new List<object>();
            public object Params;
        }

        // Shared by all sessions, so the records outlive a reconnection.
        static readonly Dictionary<string, Proveedor> proveedores = new Dictionary<string, Proveedor>();

        string usuario;

        /// <summary>
        /// Prints the call and refuses it when the session has not logged in.
        /// </summary>
        void Llamada(string nombre, params object[] args)
        {
            Console.WriteLine(nombre + "(" + string.Join(", ", args.Select(Texto)) + ")");
            if (usuario == null && nombre != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
        }

        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null)
                return "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
            return valor == null ? "null" : valor is string ? "\"" + valor + "\"" : Convert.ToString(valor);
        }

        static Proveedor Buscar(string nombre, bool crear)
        {
            Proveedor proveedor;
            if (!proveedores.TryGetValue(nombre, out proveedor))
            {
                if (!crear)
                    throw new FaultException("Proveedor desconocido: " + nombre);
                proveedores[nombre] = proveedor = new Proveedor();
            }
            return proveedor;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (proveedores)
            {
                object[] registros = Delta as object[];
                Buscar(ProviderName, true).Registros.AddRange(registros ?? new[] { Delta });
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] registros;
            lock (proveedores)
                registros = Buscar(ProviderName, false).Registros.ToArray();
            if (Count >= 0)
                registros = registros.Take(Count).ToArray();
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            lock (proveedores)
                return string.Join(";", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams", ProviderName, OwnerData);
            lock (proveedores)
                return Buscar(ProviderName, false).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (proveedores)
                Buscar(ProviderName, true).Params = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("ProgramLogin", (object)pDataIN);
            string nombre = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = null;
            if (nombre == "")
            {
                pStError = "Usuario requerido";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa", pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL", (object)pDataIN);
            pDataOUT = null;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
