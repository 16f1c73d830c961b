// Plays the part of the COM client that would create KNmMappeBD.KNmMappe by its ProgId.
// Arguments: host port user password [statement ...]
using System;
using KNmMappeBD;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            KNmMappe mappe = new KNmMappe();
            mappe.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (mappe.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine(mappe.BuscarFechaServidor());
            for (int i = 4; i < args.Length; i++)
            {
                if (mappe.EjecutarSQL(new object[] { args[i] }, out datos, out error) != 0)
                    Console.WriteLine(error);
                else
                    foreach (object[] fila in (object[])datos)
                        Console.WriteLine(string.Join("\t", fila));
            }
            mappe.Dispose();
            return 0;
        }
    }
}
