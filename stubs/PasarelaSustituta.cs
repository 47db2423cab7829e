// Sustituto (stub) de la pasarela de datos personales (consulta por identificación y paquete:
// 39 registro de RUC, 40 registro civil) y del servidor de licencias, escrito a partir de lo que
// InformacionSriRegistroCivilWS envía y lee. La pasarela responde desde un archivo de registro;
// el servidor de licencias rechaza toda solicitud.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Stubs
{
    public class PasarelaSustituta : ServidorLocal
    {
        public const int PuertoPorDefecto = 8092;
        public static readonly string RegistroPorDefecto = Path.Combine(AppContext.BaseDirectory, "registro.xml");

        private readonly XDocument registro;

        public PasarelaSustituta(int puerto, string rutaRegistro) : base(puerto)
        {
            registro = XDocument.Load(rutaRegistro);
        }

        protected override string atender(HttpListenerRequest solicitud, string cuerpo)
        {
            if (solicitud.HttpMethod.Equals("POST"))
            {
                // Servidor de licencias: no concede ninguna, se envíe lo que se envíe.
                return "{\"autorizado\":false,\"mensaje\":\"LICENCIA RECHAZADA\"}";
            }
            if (!solicitud.Url.AbsolutePath.Equals("/ConsultaInformacionPersonal.aspx"))
            {
                throw new InvalidOperationException("Servicio desconocido: " + solicitud.Url.AbsolutePath);
            }
            // Una identificación que el registro no tiene para el paquete pedido da una respuesta
            // sin registros.
            XElement persona = registro.Root.Elements("persona").FirstOrDefault(a =>
                (string)a.Attribute("id") == solicitud.QueryString["id"] && (string)a.Attribute("paquete") == solicitud.QueryString["pck"]);
            return new XElement("instituciones",
                new XElement("datosPrincipales", persona?.Elements("dato").Select(registros)),
                new XElement("detalle", persona?.Elements("detalle").Select(a => new XElement("items",
                    new XElement("nombre", (string)a.Attribute("nombre")),
                    new XElement("registros", a.Elements("dato").Select(registros))))))
                .ToString(SaveOptions.DisableFormatting);
        }

        private static XElement registros(XElement dato)
        {
            return new XElement("registros", new XElement("codigo", (string)dato.Attribute("codigo")), new XElement("valor", dato.Value));
        }
    }
}
