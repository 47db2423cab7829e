// Arranca en loopback los sustitutos (stubs) de los servicios externos que llama la biblioteca.
// Uso: dotnet run --project stubs [-- ruta/del/registro.xml]
using System;
using System.Threading;

namespace Stubs
{
    class Program
    {
        static void Main(string[] args)
        {
            SriSustituto sri = new SriSustituto(SriSustituto.PuertoPorDefecto);
            Console.WriteLine("Sustituto de recepción y autorización de comprobantes: " + sri.Url);
            PasarelaSustituta pasarela = new PasarelaSustituta(PasarelaSustituta.PuertoPorDefecto,
                args.Length > 0 ? args[0] : PasarelaSustituta.RegistroPorDefecto);
            Console.WriteLine("Sustituto de la pasarela de datos personales y del servidor de licencias: " + pasarela.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
