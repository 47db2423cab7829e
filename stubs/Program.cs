// Arranca en loopback los sustitutos (stubs) de los servicios externos que llama la biblioteca.
// Uso: dotnet run --project stubs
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
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
