// Uses KNmRacio as a COM caller would. Usage: Example HOST PORT
using System;
using KNmRacioBD;

class Program
{
    /// <summary>
    /// Renders nested object arrays as bracketed lists, calling itself on each element. For
    /// example, new object[] { new object[] { 1, "Ana" } } prints as [[1, Ana]]. Anything else goes
    /// through Convert.ToString, which gives "" for null.
    /// </summary>
    static string Show(object value)
    {
        object[] array = value as object[];
        return array != null ? "[" + string.Join(", ", Array.ConvertAll(array, Show)) + "]" : Convert.ToString(value);
    }

    static void Main(string[] args)
    {
        KNmRacio racio = new KNmRacio();
        // args[0] is the host and args[1] the port. Missing arguments throw before any connection
        // is attempted.
        racio.Set_Appserver(args[0], args[1]);

        object dataOut;
        string error;
        int result = racio.ProgramLogin(new object[] { "admin", "clave" }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + Show(dataOut) + " " + error);

        racio.AsignaEmpresa(new object[] { "EMP01" });
        Console.WriteLine("AsignaEmpresa: EMP01");

        result = racio.EjecutarSQL(new object[] { "CREATE TABLE empleados (codigo INTEGER, nombre TEXT)" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL create: " + result + " " + error);
        result = racio.EjecutarSQL(new object[] { "INSERT INTO empleados VALUES (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, "Luis" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL insert: " + result + " " + error);
        result = racio.EjecutarSQL(new object[] { "SELECT codigo, nombre FROM empleados" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL select: " + result + " " + Show(dataOut));

        Console.WriteLine("AS_GetProviderNames: " + Show(racio.AS_GetProviderNames()));

        int recsOut;
        object parameters = DBNull.Value;
        object owner = null;
        object records = racio.AS_GetRecords("empleados", 0, out recsOut, 0, "", ref parameters, ref owner);
        Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));

        Console.WriteLine("BuscarFechaServidor: " + racio.BuscarFechaServidor());
        racio.ActualizarSalidas("EXAMPLE");
        Console.WriteLine("ActualizarSalidas: EXAMPLE");

        // Ends the session. Later calls on racio throw a COMException.
        racio.Dispose();
    }
}
