// Stand-in for the application server: hosts IKGnUemprWCF over a default NetTcpBinding so that
// KGnUempr has a session service to talk to. Every answer is built from the call's own input;
// it runs no SQL and holds no data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KGnUemprBD.ServiceReference;

namespace KGnUemprServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KGnUemprService : IKGnUemprWCF
    {
        /// <summary>Provider names that any session of this server has been called with.</summary>
        private static readonly List<string> providers = new List<string>();

        /// <summary>User of this session's login; null until ProgramLogin succeeds.</summary>
        private string user;

        private void Check(string provider = null)
        {
            if (user == null)
            {
                throw new FaultException("No hay sesión iniciada: llame primero a ProgramLogin");
            }
            lock (providers)
            {
                if (provider != null && !providers.Contains(provider)) { providers.Add(provider); }
            }
        }

        public static ServiceHost Host(string baseAddress, params IEndpointBehavior[] behaviors)
        {
            ServiceHost host = new ServiceHost(typeof(KGnUemprService), new Uri(baseAddress));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKGnUemprWCF), new NetTcpBinding(), "KGnUemprWCF");
            KactusDiscovery.KnownTypesBehavior.Apply(endpoint.Contract);
            foreach (IEndpointBehavior behavior in behaviors) { endpoint.Behaviors.Add(behavior); }
            host.Open();
            return host;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name))
            {
                pStError = "El nombre de usuario está vacío";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check(ProviderName);
            RecsOut = Params.Length;
            return new object[] { ProviderName, CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Check();
            // The contract gives this operation no known types, so the names go as one string.
            lock (providers) { return string.Join(",", providers); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check(ProviderName);
            OwnerData = new object[] { ProviderName, OwnerData };
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check(ProviderName);
            OwnerData = new object[] { CommandText, Params };
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            Console.WriteLine("ActualizarSalidas: {0} sale de {1}", user, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pArrPrograma.Select(code => (object)(pStParams + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            Console.WriteLine("AsignaEmpresa: {0} asigna {1}", user, string.Join(", ", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            pDataOUT = pDataIN;
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string baseAddress = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:8523/";
            ServiceHost host = KGnUemprService.Host(baseAddress);
            Console.WriteLine("Escuchando en {0}", host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
