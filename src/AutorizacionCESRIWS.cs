/*
 * Sends electronic receipts to a remote SOAP service and queries their authorization, then turns
 * the service's XML reply into a flat list of name/value entries. Both public calls follow the
 * same path: pick the test or production host, build a SOAP envelope as UTF-8 bytes, POST it
 * through llamarMetodoWeb, and hand the reply text to descifrarRespuestaSWSRI. Transport failures
 * are not thrown. They come back as a text holding a fixed phrase, and the parser checks for that
 * phrase before trying to read XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using Dto.General;

namespace ClienteServicioWeb.PorHttpWebRequest
{
    /// <summary>
    /// Holds no state besides the two base hosts, so one instance can serve both calls, and each
    /// call builds a new request.
    /// </summary>
    public class AutorizacionCESRIWS
    {
        /// <summary>
        /// Base hosts only: the service path is appended on each call, and both can be replaced
        /// after construction to point at another host.
        /// </summary>
        public string rutaPruebas { get; set; } = "https://celcer.sri.gob.ec";
        public string rutaProduccion { get; set; } = "https://cel.sri.gob.ec";

        /// <summary>
        /// Queries the state of a receipt by its access key. The key is placed as-is between the
        /// claveAccesoComprobante tags, so the caller must pass text that keeps the envelope well
        /// formed.
        /// </summary>
        public List<GenericoDto> consultarComprobante(string claveAcceso, Boolean ambientePrueba)
        {
            string Respuesta = String.Empty;

            string Url = this.obtenerUrlComprobanteElectronico(ambientePrueba);
            string Servicio = "AutorizacionComprobantesOffline";
            string MetodoWeb = "comprobantes-electronicos-ws/" + Servicio;
            byte[] RequestData = this.CrearHttpRequestDataConsultarComprobante(claveAcceso);
            Respuesta = this.llamarMetodoWeb(Url, MetodoWeb, RequestData);

            return this.descifrarRespuestaSWSRI(Respuesta);
        }

        /// <summary>
        /// archivoXML is a file path, not XML content. The file is read whole, and its text is
        /// re-encoded as UTF-8 and sent as Base64 inside the validarComprobante element. A missing
        /// or unreadable file throws here, before any request is made, since only llamarMetodoWeb
        /// catches exceptions.
        /// </summary>
        public List<GenericoDto> enviarComprobante(string archivoXML, Boolean ambientePrueba)
        {
            String Respuesta = "";

            string Url = this.obtenerUrlComprobanteElectronico(ambientePrueba);
            string Servicio = "RecepcionComprobantesOffline";
            string MetodoWeb = "comprobantes-electronicos-ws/" + Servicio;
            string Mensaje = Convert.ToBase64String(Encoding.UTF8.GetBytes(System.IO.File.ReadAllText(archivoXML)));
            byte[] RequestData = this.CrearHttpRequestDataEnviarComprobante(Mensaje);
            Respuesta = this.llamarMetodoWeb(Url, MetodoWeb, RequestData);

            return this.descifrarRespuestaSWSRI(Respuesta);
        }

        /// <summary>
        /// Chooses the base host by the flag: true selects rutaPruebas and false selects
        /// rutaProduccion.
        /// </summary>
        private string obtenerUrlComprobanteElectronico(Boolean ambientePrueba) {
            string Url = "";
                if (ambientePrueba)
                {
                    Url = rutaPruebas;
                }
                else {
                    Url = rutaProduccion;
                }
            return Url;
        }
        
        private byte[] CrearHttpRequestDataConsultarComprobante(string claveAcceso)
        {
            UTF8Encoding Encoder = new UTF8Encoding();
            // The envelope is built by string concatenation. The inner element resets the default
            // namespace to empty, so claveAccesoComprobante is unqualified while its parent sits
            // in the authorization namespace.
            string Data = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                              "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                              " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                              " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                              "<soap:Body>" +
                                "<autorizacionComprobante xmlns=\"http://ec.gob.sri.ws.autorizacion\">" +
                                  "<claveAccesoComprobante xmlns=\"\">" + claveAcceso + "</claveAccesoComprobante>" +
                                "</autorizacionComprobante>" +
                              "</soap:Body>" +
                            "</soap:Envelope>";
            
            return Encoder.GetBytes(Data);
        }

        private byte[] CrearHttpRequestDataEnviarComprobante(string vMensaje)
        {
            UTF8Encoding Encoder = new UTF8Encoding();
            // Same envelope shape as the query, but the payload is Base64 text, which needs no
            // escaping because Base64 uses no XML markup characters.
            string Data = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                          "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                          " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                          " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                           "<soap:Body>" +
                            "<validarComprobante xmlns=\"http://ec.gob.sri.ws.recepcion\">" +
                              "<xml xmlns=\"\">" + vMensaje + "</xml>" +
                            "</validarComprobante>" +
                           "</soap:Body>" +
                           "</soap:Envelope>";

            return Encoder.GetBytes(Data);
        }

        /// <summary>
        /// Posts the bytes and returns the reply body as text. Any exception, including timeouts
        /// and the errors GetResponse raises for HTTP error statuses, is turned into a returned
        /// string starting with "ERROR DE CONEXION", which descifrarRespuestaSWSRI tests for.
        /// </summary>
        private string llamarMetodoWeb(string url, string metodoWeb, byte[] requestData)
        {
       
            try
            {
                // For a production send this gives the production host, a slash, then
                // "comprobantes-electronicos-ws/RecepcionComprobantesOffline".
                String httpWebRequestLink = url + "/" + metodoWeb;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(httpWebRequestLink);
                httpWebRequest.Method = "POST";
                httpWebRequest.KeepAlive = false;
                httpWebRequest.ContentType = "text/xml; charset=utf-8";
                // ContentLength is set from the byte count, not the string length, because
                // multibyte UTF-8 characters make the two differ.
                httpWebRequest.ContentLength = requestData.Length;
                // Timeout is in milliseconds, so 30000 waits 30 seconds for the response.
                httpWebRequest.Timeout = 30000;
                httpWebRequest.UserAgent =
                  "Mozilla/4.0 (compatible; MSIE 6.0; MS Web Services Client Protocol 4.0.30319.17929)";
                HttpWebResponse webresponse = null;
                string webresult = string.Empty;
                using Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(requestData, 0, requestData.Length);
                // The body is written before GetResponse, which sends the request and blocks until
                // the reply arrives or the timeout expires.
                webresponse = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream responseStream = webresponse.GetResponseStream();
                using StreamReader rdr = new StreamReader(responseStream);
                webresult = rdr.ReadToEnd();
                return webresult;
            }
            catch (Exception ex)
            {
                return "ERROR DE CONEXION AL ENVIAR EL COMPROBANTE " + ex.Message;
            }
        }

        /// <summary>
        /// Public, so a reply obtained elsewhere can be parsed too. Entries are appended in a fixed
        /// order: Estado first, then Mensaje, informacionAdicional, NumeroAutorizacion,
        /// DocumentoXML, FechaAutorizacion and Ambiente, each only when it applies.
        /// </summary>
        public List<GenericoDto> descifrarRespuestaSWSRI(String resultado) 
        {
            List<GenericoDto> lstDatoGenerico = new List<GenericoDto>();

            // Contains is used rather than StartsWith, so any reply holding this phrase anywhere
            // is treated as a failed connection and is not parsed.
            if (resultado.Contains("ERROR DE CONEXION"))
            {
                lstDatoGenerico.Add(new GenericoDto("Estado", "FALLIDO","FLL"));
                lstDatoGenerico.Add(new GenericoDto("Mensaje", resultado));
            } 
            else
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external entities or DTDs that the
                // reply references.
                doc.XmlResolver = null;

                doc.LoadXml(resultado);
                // When the reply reports a numeroComprobantes of 0, the list holds only Estado NO
                // ENVIADO and the method returns early.
                if (!doc.GetElementsByTagName("numeroComprobantes").Count.Equals(0))
                {
                    if (doc.GetElementsByTagName("numeroComprobantes").Item(0).InnerText.Trim().Equals("0"))
                    {
                        lstDatoGenerico.Add(new GenericoDto("Estado", "NO ENVIADO", "NOENV"));
                        return lstDatoGenerico;
                    }
                }
                // Tag lookups match names in document order, so the first estado element anywhere
                // in the reply is used.
                lstDatoGenerico.Add(new GenericoDto("Estado", doc.GetElementsByTagName("estado").Item(0).InnerText));
                if (!doc.GetElementsByTagName("mensaje").Count.Equals(0))
                {
                    // Reads the second mensaje element in document order, Item(1), not the first.
                    lstDatoGenerico.Add(new GenericoDto("Mensaje", doc.GetElementsByTagName("mensaje").Item(1).InnerText));
                }
                if (!doc.GetElementsByTagName("informacionAdicional").Count.Equals(0))
                {
                    lstDatoGenerico.Add(new GenericoDto("informacionAdicional", doc.GetElementsByTagName("informacionAdicional").Item(0).InnerText));
                }
                // Exceptions in this block are discarded. Entries added before the failure stay in
                // the list, and parsing continues with the date check.
                try
                {
                   
                    if (!doc.GetElementsByTagName("numeroAutorizacion").Count.Equals(0))
                    {
                        lstDatoGenerico.Add(new GenericoDto("NumeroAutorizacion", doc.GetElementsByTagName("numeroAutorizacion").Item(0).InnerText));
                    }
                    // First would throw if there were no Estado entry, but this branch always adds
                    // one above, so this compares that entry.
                    if (lstDatoGenerico.First(a => a.Texto.Equals("Estado")).Valor.Equals("AUTORIZADO"))
                    {
                        // Rebuilds the authorized document as standalone XML. The service returns
                        // the receipt escaped inside "comprobante", so "&lt;", "&gt;" and then
                        // "&amp;" are unescaped and the content is wrapped in CDATA to keep it
                        // from being parsed as child elements. The receipt keeps its line breaks
                        // and tabs, which its signature covers.
                        lstDatoGenerico.Add(new GenericoDto("DocumentoXML","<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                                                                            doc.GetElementsByTagName("autorizaciones")
                                                                            .Item(0).InnerXml
                                                                            .Replace("&lt;","<")
                                                                            .Replace("&gt;",">")
                                                                            .Replace("&amp;","&")
                                                                            .Replace("<comprobante>", "<comprobante><![CDATA[")
                                                                            .Replace("</comprobante>", "]]></comprobante>")
                                                                            ));

                      
                    }
                }
                catch {

                }
                // Date and environment are added for every state except these four. For example,
                // an AUTORIZADO reply gets FechaAutorizacion and Ambiente, while a RECIBIDA reply
                // from a send gets neither.
                if (!lstDatoGenerico.Any(a => a.Texto.Equals("Estado") && a.Valor.Equals("EN PROCESO")) && !lstDatoGenerico.Any(a => a.Texto.Equals("Estado") && a.Valor.Equals("RECHAZADA")) && !lstDatoGenerico.Any(a => a.Texto.Equals("Estado") && a.Valor.Equals("DEVUELTA")) && !lstDatoGenerico.Any(a => a.Texto.Equals("Estado") && a.Valor.Equals("RECIBIDA")))
                {
                    lstDatoGenerico.Add(new GenericoDto("FechaAutorizacion", doc.GetElementsByTagName("fechaAutorizacion").Item(0).InnerText));
                    lstDatoGenerico.Add(new GenericoDto("Ambiente", doc.GetElementsByTagName("ambiente").Item(0).InnerText));
                }
            }
            return lstDatoGenerico;
        }
    }
}
