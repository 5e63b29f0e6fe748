// Does the desktop client's part: Example.exe HOST PORT USER PASSWORD
using System;
using KNmWellatraBD;

class Example {
    static void Main(string[] args) {
        using (var servidor = new KNmWellatra()) {
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // The fourth argument is optional, and without it an empty password is sent. The
            // result is printed alone when it is 1, and with the error text otherwise.
            int login = servidor.ProgramLogin(new object[] { args[2], args.Length > 3 ? args[3] : "" }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + login + (login == 1 ? "" : " " + error));
            // Only 0 ends the run; any other result that is not 1 still goes on to the calls
            // below.
            if (login == 0)
                return;
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            Console.WriteLine("AS_GetProviderNames: " + string.Join(", ", (object[])servidor.AS_GetProviderNames()));
            int recsOut;
            object prms = DBNull.Value, ownerData = null;
            // Count -1 sets no limit on rows and there is no command text, so the whole EMPLEADOS
            // provider is read.
            object[] filas = (object[])servidor.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, null, ref prms, ref ownerData);
            Console.WriteLine("AS_GetRecords EMPLEADOS: " + recsOut);
            foreach (object[] fila in filas)
                Console.WriteLine("  " + string.Join(" | ", fila));
        }
    }
}
