using System;
using System.Linq;
using AppServerBridge;

namespace Example
{
    /// <summary>
    /// A COM caller's part: arguments host, port, user, password, company, then SQL statements.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // COM would create the class by its ProgId; there is no COM here.
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver(args[0], args[1]);

            object data;
            string error;
            int code = proxy.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            if (code < 2)
            {
                Console.WriteLine("Login: " + code + " " + error);
                return;
            }
            proxy.AsignaEmpresa(new object[] { args[4] });

            foreach (string sql in args.Skip(5))
            {
                object rows;
                int status = proxy.EjecutarSQL(new object[] { sql }, out rows, out error);
                Console.WriteLine(sql + " -> " + status + " " + error);
                foreach (object[] row in (object[])rows)
                    Console.WriteLine("  " + string.Join(" | ", row));
            }
            proxy.Dispose();
        }
    }
}
