// Sustituto (stub) de los servicios web de recepción y autorización de comprobantes
// electrónicos de la administración tributaria, escrito a partir de lo que AutorizacionCESRIWS
// envía y lee. Guarda en memoria los comprobantes recibidos.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Stubs
{
    public class SriSustituto : ServidorLocal
    {
        public const int PuertoPorDefecto = 8091;

        /// <summary>
        /// Received documents are kept only in this dictionary, so a restarted stub treats every
        /// key as never sent. Unlike the tax authority's service, nothing is stored lasting beyond
        /// the process.
        /// </summary>
        private readonly ConcurrentDictionary<string, (string comprobante, DateTime fecha)> recibidos =
            new ConcurrentDictionary<string, (string comprobante, DateTime fecha)>();

        public SriSustituto(int puerto) : base(puerto)
        {
        }

        protected override string atender(HttpListenerRequest solicitud, string cuerpo)
        {
            XmlDocument sobre = new XmlDocument();
            sobre.LoadXml(cuerpo);
            if (solicitud.Url.AbsolutePath.EndsWith("/comprobantes-electronicos-ws/RecepcionComprobantesOffline"))
            {
                return responderSoap("validarComprobante", "http://ec.gob.sri.ws.recepcion", recibir(leer(sobre, "xml")));
            }
            if (solicitud.Url.AbsolutePath.EndsWith("/comprobantes-electronicos-ws/AutorizacionComprobantesOffline"))
            {
                return responderSoap("autorizacionComprobante", "http://ec.gob.sri.ws.autorizacion", autorizar(leer(sobre, "claveAccesoComprobante")));
            }
            throw new InvalidOperationException("Servicio desconocido: " + solicitud.Url.AbsolutePath);
        }

        private XElement recibir(string base64)
        {
            string comprobante;
            XmlDocument documento = new XmlDocument();
            try
            {
                comprobante = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
                documento.LoadXml(comprobante);
            }
            catch (Exception ex) when (ex is FormatException || ex is XmlException)
            {
                return devuelta("", "1", "ARCHIVO XML MAL FORMADO", ex.Message);
            }
            string claveAcceso = leer(documento, "claveAcceso").Trim();
            // This stub checks only that the key is 49 digits and not yet received. It accepts any
            // well-formed XML, while the tax authority's reception service also validates the
            // schema and the electronic signature.
            if (!Regex.IsMatch(claveAcceso, "^[0-9]{49}$"))
            {
                return devuelta(claveAcceso, "2", "CLAVE DE ACCESO NO VALIDA", "La clave de acceso debe tener 49 dígitos");
            }
            if (!recibidos.TryAdd(claveAcceso, (comprobante, DateTime.Now)))
            {
                return devuelta(claveAcceso, "3", "CLAVE DE ACCESO YA RECIBIDA", "El comprobante con esta clave de acceso ya fue recibido");
            }
            return new XElement("RespuestaRecepcionComprobante",
                new XElement("estado", "RECIBIDA"),
                new XElement("comprobantes"));
        }

        private static XElement devuelta(string claveAcceso, string identificador, string mensaje, string informacionAdicional)
        {
            return new XElement("RespuestaRecepcionComprobante",
                new XElement("estado", "DEVUELTA"),
                new XElement("comprobantes",
                    new XElement("comprobante",
                        new XElement("claveAcceso", claveAcceso),
                        new XElement("mensajes",
                            new XElement("mensaje",
                                new XElement("identificador", identificador),
                                new XElement("mensaje", mensaje),
                                new XElement("informacionAdicional", informacionAdicional),
                                new XElement("tipo", "ERROR"))))));
        }

        private XElement autorizar(string claveAcceso)
        {
            claveAcceso = claveAcceso.Trim();
            XElement respuesta = new XElement("RespuestaAutorizacionComprobante", new XElement("claveAccesoConsultada", claveAcceso));
            if (!recibidos.TryGetValue(claveAcceso, out var recibido))
            {
                respuesta.Add(new XElement("numeroComprobantes", "0"), new XElement("autorizaciones"));
                return respuesta;
            }
            // Every received key is authorized in this stub, whereas the real authorization
            // service can also answer NO AUTORIZADO.
            respuesta.Add(new XElement("numeroComprobantes", "1"),
                new XElement("autorizaciones",
                    new XElement("autorizacion",
                        new XElement("estado", "AUTORIZADO"),
                        new XElement("numeroAutorizacion", claveAcceso),
                        new XElement("fechaAutorizacion", recibido.fecha.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                        // El dígito 24 de la clave es el ambiente: 1 pruebas, 2 producción.
                        new XElement("ambiente", claveAcceso[23].Equals('1') ? "PRUEBAS" : "PRODUCCION"),
                        new XElement("comprobante", recibido.comprobante),
                        new XElement("mensajes"))));
            return respuesta;
        }

        private static string leer(XmlDocument documento, string elemento)
        {
            XmlNode nodo = documento.GetElementsByTagName(elemento).Item(0);
            return nodo == null ? "" : nodo.InnerText;
        }

        private static string responderSoap(string operacion, string espacio, XElement respuesta)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace ns2 = espacio;
            return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName),
                new XElement(soap + "Body",
                    new XElement(ns2 + (operacion + "Response"), new XAttribute(XNamespace.Xmlns + "ns2", ns2.NamespaceName), respuesta)))
                .ToString(SaveOptions.DisableFormatting);
        }
    }
}
