// Stand-in for the application server, which can't be had here. It hosts the project's own
// contract IKNmRacioWCF over net.tcp and answers from what the calls send, with an in-memory
// SQLite database that lives as long as the process. Run under Mono: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using KNmRacioBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmRacioService : IKNmRacioWCF, IDisposable
    {
        static readonly SqliteConnection db = Open();
        string user;
        string company;

        /// <summary>
        /// Runs once Mono has dropped the session's channel. Until then Mono ignores a new
        /// connection from the same client port, so callers can wait for this line.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("fin de sesion");
        }

        static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        static void Log(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
        }

        static string Show(object value)
        {
            object[] array = value as object[];
            return array != null ? "[" + string.Join(", ", array.Select(Show)) + "]" : value == null ? "null" : value.ToString();
        }

        static object[] Values(object value)
        {
            return value == null ? new object[0] : value as object[] ?? new object[] { value };
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>Runs sql with the values bound to @p1, @p2, ...; at most max rows when max > 0.</summary>
        static object[] Query(string sql, object[] values, int max = 0)
        {
            lock (db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    List<object> rows = new List<object>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while ((max <= 0 || rows.Count < max) && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        static object[] Columns(string provider)
        {
            return Query("SELECT name FROM pragma_table_info(@p1)", new object[] { provider }).Select(r => ((object[])r)[0]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            string name = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = new object[0];
            if (name == "" || password == "")
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { name };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            Console.WriteLine("salida de " + pStCodProg + " por " + user);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
            Console.WriteLine("empresa " + company + " de " + user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = Query(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return Query("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]).Select(r => ((object[])r)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            return Columns(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText;
            object[] rows = Query(sql, Values(Params), Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            List<object> errors = new List<object>();
            foreach (object[] row in Values(Delta))
            {
                string marks = string.Join(", ", row.Select((v, i) => "@p" + (i + 1)));
                try
                {
                    Query("INSERT INTO " + Quote(ProviderName) + " VALUES (" + marks + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            string first = Quote(Convert.ToString(Columns(ProviderName).First()));
            return Query("SELECT * FROM " + Quote(ProviderName) + " WHERE " + first + " = @p1", new object[] { Row });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Query(CommandText, Values(Params));
        }
    }

    /// <summary>Mono's formatter drops [ServiceKnownType]; these serializers know object[].</summary>
    class KnowsArrays : DataContractSerializerOperationBehavior
    {
        public KnowsArrays(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>Sends each error as a fault with its message; Mono leaves RelatesTo unset, so it is set here.</summary>
    class FaultsWithRelatesTo : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault messageFault = MessageFault.CreateFault(new FaultCode("Receiver", "http://www.w3.org/2003/05/soap-envelope"), error.Message);
            fault = Message.CreateMessage(version, messageFault, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(KNmRacioService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmRacioWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + args[0] + "/IKNmRacioWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnowsArrays(operation));
            }
            host.Description.Behaviors.Add(new FaultsWithRelatesTo());
            host.Open();
            Console.WriteLine("listening on " + endpoint.Address);
            Console.In.ReadToEnd();
            host.Close();
        }
    }
}
