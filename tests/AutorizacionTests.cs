/*
 * Drives AutorizacionCESRIWS against an SriSustituto started on a free port (port 0), sending a
 * factura written to a temporary file and reading back the Texto/Valor pairs. Each test makes its
 * own stub, so a key received in one test is unknown in the others. The cases cover reception and
 * a repeated key, the authorization lookup for a sent key and for an unsent key, and a closed
 * port.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ClienteServicioWeb.PorHttpWebRequest;
using Stubs;
using Xunit;

namespace Tests
{
    public class AutorizacionTests
    {
        /// <summary>
        /// The key has 49 digits, as SriSustituto requires. Its 24th character is 1, so the stub
        /// reports the ambiente as PRUEBAS.
        /// </summary>
        private const string ClaveAcceso = "1312202601171234567800110010010000000011234567814";

        private static string escribirComprobante()
        {
            string ruta = Path.GetTempFileName();
            // The text holds an escaped ampersand, a newline and a tab, so the round-trip check in
            // ConsultarDaAutorizacionOClaveNoEnviada can show nothing is re-escaped or trimmed.
            File.WriteAllText(ruta, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><factura id=\"comprobante\" version=\"1.0.0\"><infoTributaria>" +
                "<ambiente>1</ambiente><ruc>1712345678001</ruc><razonSocial>ANDRADE &amp; HIJOS</razonSocial><claveAcceso>" + ClaveAcceso + "</claveAcceso></infoTributaria>\n" +
                "\t<infoFactura><importeTotal>11.20</importeTotal></infoFactura></factura>");
            return ruta;
        }

        [Fact]
        public void EnviarRecibeYRepetidoDevuelve()
        {
            using SriSustituto sri = new SriSustituto(0);
            AutorizacionCESRIWS servicio = new AutorizacionCESRIWS { rutaPruebas = sri.Url };
            string archivo = escribirComprobante();

            var respuesta = servicio.enviarComprobante(archivo, true);
            Assert.Equal("RECIBIDA", respuesta.Single(a => a.Texto.Equals("Estado")).Valor);

            // The same file carries the same key, which the stub's TryAdd refuses. The result is
            // DEVUELTA, with identifier 3 and a non-empty informacionAdicional.
            respuesta = servicio.enviarComprobante(archivo, true);
            Assert.Equal("DEVUELTA", respuesta.Single(a => a.Texto.Equals("Estado")).Valor);
            Assert.Equal("CLAVE DE ACCESO YA RECIBIDA", respuesta.Single(a => a.Texto.Equals("Mensaje")).Valor);
            Assert.False(string.IsNullOrEmpty(respuesta.Single(a => a.Texto.Equals("informacionAdicional")).Valor));
        }

        [Fact]
        public void ConsultarDaAutorizacionOClaveNoEnviada()
        {
            using SriSustituto sri = new SriSustituto(0);
            AutorizacionCESRIWS servicio = new AutorizacionCESRIWS { rutaProduccion = sri.Url };
            string archivo = escribirComprobante();
            // This send uses rutaProduccion with false, unlike the first test. Its result is not
            // checked, since only the stored document matters for the lookup.
            servicio.enviarComprobante(archivo, false);

            var respuesta = servicio.consultarComprobante(ClaveAcceso, false).ToDictionary(a => a.Texto, a => a.Valor);
            Assert.Equal("AUTORIZADO", respuesta["Estado"]);
            Assert.Equal(ClaveAcceso, respuesta["NumeroAutorizacion"]);
            Assert.False(string.IsNullOrEmpty(respuesta["FechaAutorizacion"]));
            Assert.Equal("PRUEBAS", respuesta["Ambiente"]);
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(respuesta["DocumentoXML"]);
            XmlDocument comprobante = new XmlDocument();
            // DocumentoXML is the authorization XML, whose comprobante element carries the whole
            // factura as text, so that text is parsed a second time.
            comprobante.LoadXml(documento.GetElementsByTagName("comprobante").Item(0).InnerText);
            Assert.Equal("11.20", comprobante.GetElementsByTagName("importeTotal").Item(0).InnerText);
            // El comprobante vuelve tal como se envió: sin escapes dobles ni espacios quitados.
            Assert.Equal(File.ReadAllText(archivo), documento.GetElementsByTagName("comprobante").Item(0).InnerText);

            // Replacing the sequential digits gives a key the stub never received. It answers
            // numeroComprobantes 0, and the client yields exactly one pair, valued NO ENVIADO.
            var desconocida = servicio.consultarComprobante(ClaveAcceso.Replace("0000000011", "0000000099"), false);
            Assert.Equal("NO ENVIADO", Assert.Single(desconocida).Valor);
        }

        [Fact]
        public void PuertoCerradoDaFallido()
        {
            // The stub is disposed at once, without using, so its port is closed before the call.
            // Url is still readable after Dispose.
            SriSustituto sri = new SriSustituto(0);
            sri.Dispose();
            AutorizacionCESRIWS servicio = new AutorizacionCESRIWS { rutaPruebas = sri.Url };

            var respuesta = servicio.consultarComprobante(ClaveAcceso, true);
            Assert.Equal("FALLIDO", respuesta.Single(a => a.Texto.Equals("Estado")).Valor);
            Assert.StartsWith("ERROR DE CONEXION", respuesta.Single(a => a.Texto.Equals("Mensaje")).Valor);
        }
    }
}
