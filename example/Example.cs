// Short example of a desktop program calling the library: it logs in, then calls each job once.
// Arguments: host, port, user.
using System;
using System.Runtime.InteropServices;
using KNmCoradBD;

namespace Example
{
    public class Programa
    {
        /// <summary>
        /// Formats a value for printing and recurses into nested object arrays: {"a", {1, 2}}
        /// prints as {a, {1, 2}}, and any value that is not an array goes through Convert.ToString.
        /// </summary>
        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "}";
        }

        public static void Main(string[] args)
        {
            KNmCorad corad = new KNmCorad();
            try
            {
                // Must come before any other call; args[0] is the host and args[1] the port, kept
                // as text.
                corad.Set_Appserver(args[0], args[1]);
                // owner and parametros are passed by ref to several calls below, so each call sees
                // whatever the previous one left in them.
                object datos, owner = null, parametros = "";
                string error;
                int resultado = corad.ProgramLogin(new object[] { args[2] }, out datos, out error);
                // A result of 1 prints only the error text and ends the run, with the finally
                // block still disposing the client; any other result goes on.
                if (resultado == 1)
                {
                    Console.WriteLine(error);
                    return;
                }
                Console.WriteLine("ProgramLogin: " + resultado + " " + Texto(datos) + error);
                Console.WriteLine("BuscarFechaServidor: " + corad.BuscarFechaServidor());
                corad.AsignaEmpresa(new object[] { "01" });
                Console.WriteLine("AsignaEmpresa: hecho");
                int errores, registros;
                corad.AS_ApplyUpdates("Clientes", new object[] { "Ana", "Luis" }, 0, out errores, ref owner);
                Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
                // Count -1 with an empty command text; parametros is still the empty string set at
                // the start.
                object datosRegistros = corad.AS_GetRecords("Clientes", -1, out registros, 0, "", ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords: " + registros + " " + Texto(datosRegistros));
                Console.WriteLine("AS_GetProviderNames: " + corad.AS_GetProviderNames());
                // parametros is replaced by an array only after AS_GetRecords, so AS_Execute is
                // the only call below that receives it.
                parametros = new object[] { "activo", 1 };
                corad.AS_Execute("Clientes", "ACTUALIZAR", ref parametros, ref owner);
                Console.WriteLine("AS_Execute: hecho");
                Console.WriteLine("AS_GetParams: " + Texto(corad.AS_GetParams("Clientes", ref owner)));
                Console.WriteLine("AS_DataRequest: " + Texto(corad.AS_DataRequest("Clientes", new object[] { "consulta" })));
                Console.WriteLine("AS_RowRequest: " + Texto(corad.AS_RowRequest("Clientes", "Ana", 1, ref owner)));
                resultado = corad.Generic(new object[] { "a", "b" }, out datos);
                Console.WriteLine("Generic: " + resultado + " " + Texto(datos));
                corad.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "/p", "A", args[2], out datos);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
                Console.WriteLine("GenerarRMT: " + corad.GenerarRMT(new object[] { "r1", "r2", "r3" }));
                resultado = corad.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + resultado + " " + Texto(datos) + error);
                corad.ActualizarSalidas("nomina");
                Console.WriteLine("ActualizarSalidas: hecho");
            }
            catch (COMException ex)
            {
                // Server faults and timeouts reach the caller as COMException, as the tests check;
                // other exceptions are not caught here.
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early return after a failed login.
                corad.Dispose();
            }
        }
    }
}
