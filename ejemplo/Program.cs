// Ejemplo: ejecuta un trabajo de la biblioteca contra los sustitutos de stubs/ en este equipo
// (dotnet run --project stubs), uno por ejecución.
using System;
using System.Collections.Generic;
using ClienteServicioWeb.PorHttpWebRequest;
using Dto.General;

namespace Ejemplo
{
    /// <summary>
    /// Passing fewer than two arguments prints only the usage line. The addresses are the loopback
    /// ports 8091 and 8092 on which stubs/Program starts its two listeners.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Uso: enviar <archivo.xml> | consultar <claveAcceso> | tercero <identificacion> | nombres \"<nombre completo>\" | licencia '<json>'");
                return;
            }
            // Only rutaPruebas is set here, and enviar and consultar pass true. AutorizacionTests
            // pairs rutaPruebas with true in the same way, and rutaProduccion with false.
            AutorizacionCESRIWS autorizacion = new AutorizacionCESRIWS { rutaPruebas = "http://127.0.0.1:8091" };
            InformacionSriRegistroCivilWS informacion = new InformacionSriRegistroCivilWS { rutaBase = "http://127.0.0.1:8092" };
            // The list starts empty, so the licencia case and any unknown command print no pairs
            // in the loop at the end.
            List<GenericoDto> resultado = new List<GenericoDto>();
            switch (args[0])
            {
                case "enviar":
                    resultado = autorizacion.enviarComprobante(args[1], true);
                    break;
                case "consultar":
                    resultado = autorizacion.consultarComprobante(args[1], true);
                    break;
                case "tercero":
                    resultado = informacion.obtenerInformacionTerceroPorIdentificacion(args[1]);
                    // mensaje is read only after a tercero lookup.
                    // ReglasDeLongitudYRespaldoDelPaquete40 shows it is set when an identification
                    // is rejected and no pairs come back.
                    if (informacion.mensaje != null)
                    {
                        Console.WriteLine(informacion.mensaje);
                    }
                    break;
                case "nombres":
                    resultado = informacion.separaNombres(args[1]);
                    break;
                case "licencia":
                    // The licence answer is a raw string, printed as returned rather than as
                    // pairs.
                    Console.WriteLine(informacion.gestionarLicencia(args[1]));
                    break;
            }
            // Each pair prints as "Texto: Valor"; Nemonico is never shown.
            foreach (GenericoDto dato in resultado)
            {
                Console.WriteLine(dato.Texto + ": " + dato.Valor);
            }
        }
    }
}
