// Does the Delphi client's part: mono Cliente.exe <host:port> <service> <user> <password> [provider]
using System;

namespace Cliente
{
    class Programa
    {
        /// <summary>
        /// Returns 1 when login fails and 0 otherwise; args must hold at least four values, and a
        /// fifth names a provider to read.
        /// </summary>
        static int Main(string[] args)
        {
            var cliente = new KCoCofliBD.KCoCofli();
            cliente.Set_Appserver(args[0], args[1]);
            object datosOut;
            string txtError;
            // ProgramLogin gives 1 on a wrong user or password, with the reason in txtError.
            if (cliente.ProgramLogin(new object[] { args[2], args[3] }, out datosOut, out txtError) == 1)
            {
                Console.WriteLine(txtError);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + cliente.BuscarFechaServidor());
            Console.WriteLine("Proveedores: " + cliente.AS_GetProviderNames());
            if (args.Length > 4)
            {
                int recsOut;
                object parametros = DBNull.Value, ownerData = null;
                // Count -1 asks for every row, and a null CommandText reads the whole provider.
                Console.WriteLine(cliente.AS_GetRecords(args[4], -1, out recsOut, 0, null, ref parametros, ref ownerData));
            }
            cliente.Dispose();
            return 0;
        }
    }
}
