// The library used as a COM client uses it: Example.exe baseAddress serviceName user
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KGnUemprBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Arrays print recursively in brackets, DBNull as its name, and anything else by string
        /// concatenation, so null prints empty: {"C01", {7, DBNull.Value}} gives [C01, [7,
        /// DBNull]].
        /// </summary>
        private static string Format(object value)
        {
            object[] items = value as object[];
            return items != null ? "[" + string.Join(", ", items.Select(Format)) + "]" : value is DBNull ? "DBNull" : value + "";
        }

        /// <summary>
        /// Prints the call's name and its results separated by spaces. A COMException prints the
        /// failure and lets Main go on to the next call, while other exceptions still propagate.
        /// </summary>
        private static void Show(string call, Func<object[]> action)
        {
            try
            {
                Console.WriteLine("{0}: {1}", call, string.Join(" ", action().Select(Format)));
            }
            catch (COMException ex)
            {
                Console.WriteLine("{0} falló: {1}", call, ex.Message);
            }
        }

        public static void Main(string[] args)
        {
            using (KGnUempr server = new KGnUempr())
            {
                // args[0] and args[1] are required; with fewer arguments this line throws before
                // any call.
                server.Set_Appserver(args[0], args[1]);
                object dataOut, owner = null, parameters = new object[] { "C01" };
                string error;
                int count;
                // Array elements are evaluated left to right, so the call runs before dataOut and
                // error are read.
                Show("ProgramLogin", () => new object[] { server.ProgramLogin(new object[] { args[2] }, out dataOut, out error), dataOut, error });
                Show("AS_GetRecords", () => new object[] { server.AS_GetRecords("dspEmpleados", -1, out count, 0,
                    "SELECT * FROM EMPLEADOS WHERE COD_EMPR = :CODIGO", ref parameters, ref owner), count });
                Show("AS_ApplyUpdates", () => new object[] { server.AS_ApplyUpdates("dspEmpleados", new object[] { "C01", "Ana" }, 0, out count, ref owner), count });
                Show("EjecutarSQL", () => new object[] { server.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 'S'" }, out dataOut, out error), dataOut, error });
                Show("BuscarFechaServidor", () => new object[] { server.BuscarFechaServidor() });
            }
        }
    }
}
