/*
 * Looks up a third party by identification number on a remote salary-system page and turns its XML
 * answer into a flat list of GenericoDto label/value pairs.
 * obtenerInformacionTerceroPorIdentificacion picks the query package from the identifier length
 * and may merge two queries. obtenerInformacionPersonaDinardapPorIdentificacionPorCodigoPaquete
 * gets the raw text from obtenerInformacionTerceroATravesSistemaSalarios, parses it with
 * deserializarDatosPersonales, splits names with separaNombres and maps values to local catalog
 * and geographic-division IDs read from the database. gestionarLicencia is a separate JSON POST
 * that shares the rutaBase address.
 */
using Dto.General;
using Modelo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using static ClienteServicioWeb.DtoDatosPersonales;

namespace ClienteServicioWeb.PorHttpWebRequest
{
    /// <summary>
    /// Between calls an instance keeps only the three properties below, and mensaje is the only one
    /// a lookup writes back.
    /// </summary>
    public class InformacionSriRegistroCivilWS
    {
        /// <summary>
        /// Set only when obtenerInformacionTerceroPorIdentificacion rejects the length; nothing
        /// clears it, so a later successful call still shows an earlier message.
        /// </summary>
        public string mensaje { get; set; }
        /// <summary>
        /// Base address for both outgoing requests; the lookup appends its own fixed page name, so
        /// changing metodo does not affect it.
        /// </summary>
        public string rutaBase { get; set; } = "http://salarios.trabajo.gob.ec";
        /// <summary>
        /// Page name used only by gestionarLicencia.
        /// </summary>
        public string metodo { get; set; } = "ConsultaInformacionPersonal.aspx";


        /// <summary>
        /// Chooses packages by trimmed length: more than 10 characters queries package 39 with the
        /// full value, falling back to package 40 with the value minus its last three characters; 9
        /// or 10 characters query package 40 directly. An empty list means nothing was found or the
        /// length was rejected, and only a rejection sets mensaje.
        /// </summary>
        public List<GenericoDto> obtenerInformacionTerceroPorIdentificacion(string identificacion)
        {
            List<GenericoDto> datosTercero = new List<GenericoDto>();


            // The test uses the untrimmed length, so 11, 12 or more than 13 characters are
            // rejected here, while exactly 13 and anything up to 10 pass.
            if (!identificacion.Length.Equals(13) && identificacion.Length>10)//si no es 13 y mayor a 10 no es valido
            {
                mensaje = "El número de caracteres de la identificación es incorrecto";
                return datosTercero;
            }


            // Example: a 13-character value goes to package 39 first; if that finds nothing, its
            // first 10 characters are sent to package 40.
            if (identificacion.Trim().Length > 10)//si es mayor a 10 es pj
            {
                datosTercero = obtenerInformacionPersonaDinardapPorIdentificacionPorCodigoPaquete(identificacion, "39");
                if (datosTercero.Count.Equals(0))
                {
                    datosTercero = obtenerInformacionPersonaDinardapPorIdentificacionPorCodigoPaquete(identificacion.Substring(0, identificacion.Length - 3), "40");
                }
                else
                {
                    // Package 39 sets TIPOPERSONANEMONICO to NAT when its field 115 is PNL. For
                    // such records the 10-character prefix is queried in package 40 to fill in the
                    // personal data that package 39 leaves neutral.
                    if (datosTercero.Any(a => a.Texto.Equals("TIPOPERSONANEMONICO") && a.Valor.Equals("NAT")))//si se encuentra el RUC en la DINARDAP de un representante legal
                    {//Se busca la informacion por la identificacion del represnetante legal
                        List<GenericoDto> datosComplementarios = obtenerInformacionPersonaDinardapPorIdentificacionPorCodigoPaquete(identificacion.Substring(0, identificacion.Length - 3), "40");
                        if (!datosComplementarios.Count.Equals(0))
                        {
                            // Only the three ID values are copied; the matching NEMONICO and
                            // NOMBRE entries keep the empty strings from package 39, and the other
                            // package 40 fields are discarded.
                            datosTercero.FirstOrDefault(a => a.Texto.Equals("FECHANACIMIENTO")).Valor = datosComplementarios.FirstOrDefault(a => a.Texto.Equals("FECHANACIMIENTO")).Valor;
                            datosTercero.FirstOrDefault(a => a.Texto.Equals("ESTADOCIVILID")).Valor = datosComplementarios.FirstOrDefault(a => a.Texto.Equals("ESTADOCIVILID")).Valor;
                            datosTercero.FirstOrDefault(a => a.Texto.Equals("GENEROID")).Valor = datosComplementarios.FirstOrDefault(a => a.Texto.Equals("GENEROID")).Valor;
                        }
                    }

                }
            }
            else
            {
                // A 9-character value gets a leading zero, so "123456789" becomes "0123456789" and
                // is queried as 10 characters. Other lengths of 10 or less fall through and return
                // the empty list without setting mensaje.
                if (identificacion.Trim().Length.Equals(9))
                {
                    identificacion = "0" + identificacion.Trim();
                }
                if (datosTercero.Count.Equals(0) && identificacion.Length.Equals(10))
                {
                    //busca persona natural
                    datosTercero = obtenerInformacionPersonaDinardapPorIdentificacionPorCodigoPaquete(identificacion, "40");
                }
            }

            return datosTercero;
        }


        /// <summary>
        /// Returns an empty list unless the response has datosPrincipales and, for package 39, a
        /// non-blank field 114 or, for package 40, a non-blank field 1; any other package code also
        /// gives an empty list. On a hit both packages produce the same set of labels, so callers
        /// can read values by label without knowing which package answered.
        /// </summary>
        public List<GenericoDto> obtenerInformacionPersonaDinardapPorIdentificacionPorCodigoPaquete(string identificacion, string codigoPaquete)
        {
            List<GenericoDto> datosTercero = new List<GenericoDto>();
            // The service name is always SWDINARDAP. If the request fails, the returned error text
            // holds no instituciones element, so deserializarDatosPersonales hands back a newly
            // constructed object instead of parsed data.
            instituciones institucion = deserializarDatosPersonales(obtenerInformacionTerceroATravesSistemaSalarios(identificacion, codigoPaquete, "SWDINARDAP"));
            if (institucion.datosPrincipales != null && 
                 (codigoPaquete.Equals("39") && institucion.datosPrincipales.Any(a => a.codigo.Equals("114") && !string.IsNullOrEmpty(a.valor.Trim())) || (codigoPaquete.Equals("40") && institucion.datosPrincipales.Any(a => a.codigo.Equals("1") && !string.IsNullOrEmpty(a.valor.Trim())))
                ))
            {
                // CODIGOPAQUETEFINAL records which package produced the data, which matters
                // because obtenerInformacionTerceroPorIdentificacion may fall back from 39 to 40.
                datosTercero.Add(new GenericoDto("CODIGOPAQUETEFINAL", codigoPaquete));
                // CODIGO is the first non-blank value of the same field the guard above tested, so
                // FirstOrDefault cannot come back null here.
                datosTercero.Add(new GenericoDto("CODIGO", codigoPaquete.Equals("39") ?
                    institucion.datosPrincipales.FirstOrDefault(a => a.codigo.Equals("114") && !string.IsNullOrEmpty(a.valor.Trim())).valor :
                    institucion.datosPrincipales.FirstOrDefault(a => a.codigo.Equals("1") && !string.IsNullOrEmpty(a.valor.Trim())).valor
                    ));
                using INIT db = new INIT();
                gen_catalogo_general elementoCatalogoGeneral = new gen_catalogo_general();
                gen_division_geografica elementoDG = new gen_division_geografica();
                List<string> listaCodigosGrupoCatalogo = new List<string>() { "ESTCIV", "GEN", "TIPPRS", "TIPCNTRB" };
                // One query loads every non-deleted entry of the civil status, gender, person type
                // and contributor type groups; the lookups below filter this in-memory list
                // instead of going back to the database.
                List<gen_catalogo_general> catalogoGeneral = db.gen_catalogo_general.Where(a => !a.borrado && listaCodigosGrupoCatalogo.Contains(a.gen_catalogo_general_padre_up.nemonico)).ToList();
                if (codigoPaquete.Equals("40"))
                {
                    // separaNombres puts surnames at index 0 and given names at index 1. It
                    // returns an empty list when the name has fewer than two parts, which gives
                    // "NA" for both, as in package 39.
                    List<GenericoDto> partesNombre = separaNombres(institucion.datosPrincipales.Where(a => a.codigo.Equals("2")).First().valor);
                    datosTercero.Add(new GenericoDto("NOMBRES", partesNombre.Count.Equals(0) ? "NA" : partesNombre[1].Valor));
                    datosTercero.Add(new GenericoDto("APELLIDOS", partesNombre.Count.Equals(0) ? "NA" : partesNombre[0].Valor));
                    datosTercero.Add(new GenericoDto("NOMBRECOMERCIAL", institucion.datosPrincipales.Where(a => a.codigo.Equals("2")).First().valor));
                    datosTercero.Add(new GenericoDto("RAZONSOCIAL", institucion.datosPrincipales.Where(a => a.codigo.Equals("2")).First().valor));
                    // The country is the first non-deleted top-level division whose name contains
                    // ECUADOR.
                    elementoDG = db.gen_division_geografica.FirstOrDefault(a => !a.borrado && a.nombre.Contains("ECUADOR") && a.id_division_geografica_padre == null);//el pais es el mismo
                    long paisId = 0;
                    long provinciaId = 0;
                    long ciudadId = 0;
                    // Field 15 is split on '/', with the province name first and the city name
                    // second; for example "PICHINCHA/QUITO" looks for a child of the country
                    // containing PICHINCHA, then a child of that province containing QUITO.
                    string[] partesDG = institucion.datosPrincipales.Where(a => a.codigo.Equals("15")).First().valor.Split('/');
                    if (elementoDG != null)
                    {
                        paisId = elementoDG.id_division_geografica;
                        string nombreDG = partesDG[0].Trim();
                        // Matching is by Contains and takes the first hit, so a short name can
                        // match a longer one. If a level is not found, it and every level below
                        // stay 0.
                        elementoDG = db.gen_division_geografica.FirstOrDefault(a => !a.borrado && a.nombre.Contains(nombreDG) && a.id_division_geografica_padre != null && a.id_division_geografica_padre.Value.Equals(paisId));
                        if (elementoDG != null)
                        {
                            provinciaId = elementoDG.id_division_geografica;
                            if (partesDG.Length > 1)
                            {//se busca la parte de la ciudad
                                // Only the city name has its accents stripped before matching; the
                                // province name is compared as received.
                                nombreDG = obtenerCadenaSinAcentos(partesDG[1].Trim());
                                elementoDG = db.gen_division_geografica.FirstOrDefault(a => !a.borrado && a.nombre.Contains(nombreDG) && a.id_division_geografica_padre != null && a.id_division_geografica_padre.Value.Equals(provinciaId));
                                if (elementoDG != null)
                                {
                                    ciudadId = elementoDG.id_division_geografica;
                                }
                            }


                        }
                    }

                    // IDs are sent as text, with "0" meaning the level was not resolved.
                    datosTercero.Add(new GenericoDto("PAISID", paisId.ToString()));
                    datosTercero.Add(new GenericoDto("PROVINCIAID", provinciaId.ToString()));
                    datosTercero.Add(new GenericoDto("CIUDADID", ciudadId.ToString()));

                    datosTercero.Add(new GenericoDto("CALLEPRINCIPAL", institucion.datosPrincipales.Where(a => a.codigo.Equals("16")).First().valor));
                    datosTercero.Add(new GenericoDto("NUMERO", institucion.datosPrincipales.Where(a => a.codigo.Equals("17")).First().valor));

                    // Any civil status text containing CASAD maps to the CAS entry; every other
                    // value, including an empty one, maps to SOL.
                    elementoCatalogoGeneral = catalogoGeneral.FirstOrDefault(a => a.gen_catalogo_general_padre_up.nemonico.Equals("ESTCIV") &&
                      a.nemonico.Equals((institucion.datosPrincipales.Where(b => b.codigo.Equals("8")).First().valor.Contains("CASAD") ? "CAS" : "SOL")));//se obtiene el estado civil

                    // When the catalog has no matching entry, the ID becomes "0" and the code and
                    // name empty, the same neutral values package 39 sends.
                    string elementoCatalogoGeneralId = "0";
                    string elementoCatalogoGeneralNemonico = "";
                    string elementoCatalogoGeneralNombre = "";
                    if (elementoCatalogoGeneral != null)
                    {
                        elementoCatalogoGeneralId = elementoCatalogoGeneral.id_catalogo_general.ToString();
                        elementoCatalogoGeneralNemonico = elementoCatalogoGeneral.nemonico;
                        elementoCatalogoGeneralNombre = elementoCatalogoGeneral.nombre;

                    }
                    datosTercero.Add(new GenericoDto("ESTADOCIVILID", elementoCatalogoGeneralId));
                    datosTercero.Add(new GenericoDto("ESTADOCIVILNEMONICO", elementoCatalogoGeneralNemonico));
                    datosTercero.Add(new GenericoDto("ESTADOCIVILNOMBRE", elementoCatalogoGeneralNombre));

                    // Gender is MAS when field 1328 contains HOMBRE and FEM otherwise.
                    elementoCatalogoGeneral = catalogoGeneral.FirstOrDefault(a => !a.borrado && a.gen_catalogo_general_padre_up.nemonico.Equals("GEN") &&
                      a.nemonico.Equals((institucion.datosPrincipales.Where(b => b.codigo.Equals("1328")).First().valor.Contains("HOMBRE") ? "MAS" : "FEM")));//se obtiene el genero

                    elementoCatalogoGeneralId = "0";
                    elementoCatalogoGeneralNemonico = "";
                    elementoCatalogoGeneralNombre = "";
                    if (elementoCatalogoGeneral != null)
                    {
                        elementoCatalogoGeneralId = elementoCatalogoGeneral.id_catalogo_general.ToString();
                        elementoCatalogoGeneralNemonico = elementoCatalogoGeneral.nemonico;
                        elementoCatalogoGeneralNombre = elementoCatalogoGeneral.nombre;

                    }
                    datosTercero.Add(new GenericoDto("GENEROID", elementoCatalogoGeneralId));
                    datosTercero.Add(new GenericoDto("GENERONEMONICO", elementoCatalogoGeneralNemonico));
                    datosTercero.Add(new GenericoDto("GENERONOMBRE", elementoCatalogoGeneralNombre));

                    // The birth date is passed on as the raw text of field 5, without parsing.
                    datosTercero.Add(new GenericoDto("FECHANACIMIENTO", institucion.datosPrincipales.Where(a => a.codigo.Equals("5")).First().valor));//FECHA DE NACIMIENTO
                    // Package 40 always reports a natural person with the NOR contributor type.
                    // These entries are read without a null check, so the catalog must contain
                    // them or a NullReferenceException is thrown.
                    elementoCatalogoGeneral = catalogoGeneral.FirstOrDefault(a => !a.borrado && a.gen_catalogo_general_padre_up.nemonico.Equals("TIPPRS") &&
                      a.nemonico.Equals("NAT"));//se obtiene el tipo de persona
                    datosTercero.Add(new GenericoDto("TIPOPERSONAID", elementoCatalogoGeneral.id_catalogo_general.ToString()));
                    datosTercero.Add(new GenericoDto("TIPOPERSONANEMONICO", elementoCatalogoGeneral.nemonico));
                    datosTercero.Add(new GenericoDto("TIPOPERSONANOMBRE", elementoCatalogoGeneral.nombre));

                    elementoCatalogoGeneral = catalogoGeneral.FirstOrDefault(a => !a.borrado && a.gen_catalogo_general_padre_up.nemonico.Equals("TIPCNTRB") &&
                          a.nemonico.Equals("NOR"));//se obtiene el tipo de contribuyente
                    datosTercero.Add(new GenericoDto("TIPOCONTRIBUYENTEID", elementoCatalogoGeneral.id_catalogo_general.ToString()));
                    datosTercero.Add(new GenericoDto("TIPOCONTRIBUYENTENEMONICO", elementoCatalogoGeneral.nemonico));
                    datosTercero.Add(new GenericoDto("TIPOCONTRIBUYENTENOMBRE", elementoCatalogoGeneral.nombre));

                    // Fixed placeholders, since this package supplies no secondary street or
                    // reference.
                    datosTercero.Add(new GenericoDto("CALLESECUNDARIA", "."));
                    datosTercero.Add(new GenericoDto("REFERENCIA", "NA"));

                }
                if (codigoPaquete.Equals("39"))
                {
                    List<GenericoDto> partesNombre;
                    // Field 115 equal to PNL marks a natural person named by field 116; any other
                    // value is treated as a legal entity, and NOMBRES and APELLIDOS then come from
                    // record 1107 of the REPRESENTANTE LEGAL detail block.
                    if (institucion.datosPrincipales.Where(a => a.codigo.Equals("115")).First().valor.Equals("PNL"))
                    {
                        elementoCatalogoGeneral = catalogoGeneral.FirstOrDefault(a => !a.borrado && a.gen_catalogo_general_padre_up.nemonico.Equals("TIPPRS") &&
                            a.nemonico.Equals("NAT"));//se obtiene el tipo de persona
                        partesNombre = separaNombres(institucion.datosPrincipales.Where(a => a.codigo.Equals("116")).First().valor);
                    }
                    else
                    {//jurídica
                        elementoCatalogoGeneral = catalogoGeneral.FirstOrDefault(a => !a.borrado && a.gen_catalogo_general_padre_up.nemonico.Equals("TIPPRS") &&
                       a.nemonico.Equals("JUR"));//se obtiene el tipo de persona
                        partesNombre = separaNombres(institucion.detalle.Where(a => a.nombre.Equals("REPRESENTANTE LEGAL")).First().registros.Where(b => b.codigo.Equals("1107")).First().valor);
                    }
                    // This adds a second CODIGO entry after the one added above. Lookups that
                    // take the first match see the earlier value.
                    datosTercero.Add(new GenericoDto("CODIGO", identificacion));
                    datosTercero.Add(new GenericoDto("NOMBRES", partesNombre.Count.Equals(0) ? "NA" : partesNombre[1].Valor));
                    datosTercero.Add(new GenericoDto("APELLIDOS", partesNombre.Count.Equals(0) ? "NA" : partesNombre[0].Valor));

                    string CALLEPRINCIPAL = "";
                    string NUMERO = "";
                    string CALLESECUNDARIA = "";
                    string NOMBRECOMERCIAL = "";
                    // Each SRI Establecimiento block holding any record valued MATRIZ overwrites
                    // the four address values, so with several such blocks the last one wins; with
                    // none they stay empty.
                    foreach (items detalleCiclo in institucion.detalle.Where(a => a.nombre.Equals("SRI Establecimiento")).ToList())
                    {
                        if (detalleCiclo.registros.Any(a => a.valor != null && a.valor.Equals("MATRIZ")))
                        {
                            CALLEPRINCIPAL = detalleCiclo.registros.Where(a => a.codigo.Equals("133")).First().valor;
                            NUMERO = detalleCiclo.registros.Where(a => a.codigo.Equals("135")).First().valor;
                            // A blank secondary street inside a MATRIZ block becomes NA, while
                            // having no MATRIZ block leaves it empty and it becomes "." further
                            // down.
                            CALLESECUNDARIA = String.IsNullOrEmpty(detalleCiclo.registros.Where(a => a.codigo.Equals("134")).First().valor) ? "NA" :
                                detalleCiclo.registros.Where(a => a.codigo.Equals("134")).First().valor;
                            NOMBRECOMERCIAL = String.IsNullOrEmpty(detalleCiclo.registros.Where(a => a.codigo.Equals("131")).First().valor) ? "" :
                                   detalleCiclo.registros.Where(a => a.codigo.Equals("131")).First().valor;
                        }
                    }
                    // Without a trade name from a MATRIZ block, field 116 is used for both
                    // NOMBRECOMERCIAL and RAZONSOCIAL.
                    datosTercero.Add(new GenericoDto("NOMBRECOMERCIAL", NOMBRECOMERCIAL.Equals(string.Empty) ? institucion.datosPrincipales.Where(a => a.codigo.Equals("116")).First().valor : NOMBRECOMERCIAL));
                    datosTercero.Add(new GenericoDto("RAZONSOCIAL", institucion.datosPrincipales.Where(a => a.codigo.Equals("116")).First().valor));

                    elementoDG = db.gen_division_geografica.FirstOrDefault(a => !a.borrado && a.nombre.Contains("ECUADOR") && a.id_division_geografica_padre == null);//el pais es el mismo
                    long paisId = 0;
                    long provinciaId = 0;
                    long ciudadId = 0;
                    // Backslashes in field 1073 become '/' so either separator works; the province
                    // is the third part and the city the fourth. For example "A\B/PROV/CITY" gives
                    // PROV and CITY, while two or fewer parts leave both at 0. Names here are
                    // matched with their accents.
                    string[] partesDG = institucion.datosPrincipales.Where(a => a.codigo.Equals("1073")).First().valor.Replace("\\", "/").Split('/');
                    if (elementoDG != null)
                    {
                        paisId = elementoDG.id_division_geografica;

                        if (partesDG.Length > 2)
                        {
                            string nombreDG = partesDG[2].Trim();
                            elementoDG = db.gen_division_geografica.FirstOrDefault(a => !a.borrado && a.nombre.Contains(nombreDG) && a.id_division_geografica_padre != null && a.id_division_geografica_padre.Value.Equals(paisId));
                            if (elementoDG != null)
                            {
                                provinciaId = elementoDG.id_division_geografica;
                                if (partesDG.Length > 3)
                                {//se busca la parte de la ciudad
                                    nombreDG = partesDG[3].Trim();
                                    elementoDG = db.gen_division_geografica.FirstOrDefault(a => !a.borrado && a.nombre.Contains(nombreDG) && a.id_division_geografica_padre != null && a.id_division_geografica_padre.Value.Equals(provinciaId));
                                    if (elementoDG != null)
                                    {
                                        ciudadId = elementoDG.id_division_geografica;
                                    }
                                }
                            }


                        }
                    }

                    datosTercero.Add(new GenericoDto("PAISID", paisId.ToString()));
                    datosTercero.Add(new GenericoDto("PROVINCIAID", provinciaId.ToString()));
                    datosTercero.Add(new GenericoDto("CIUDADID", ciudadId.ToString()));

                    datosTercero.Add(new GenericoDto("CALLEPRINCIPAL", CALLEPRINCIPAL));
                    datosTercero.Add(new GenericoDto("NUMERO", NUMERO));
                    // Legal entities and RUC records carry no civil status, gender or birth date,
                    // so neutral values are sent. For a natural person,
                    // obtenerInformacionTerceroPorIdentificacion may later overwrite them.
                    datosTercero.Add(new GenericoDto("ESTADOCIVILID", "0"));
                    datosTercero.Add(new GenericoDto("ESTADOCIVILNEMONICO", ""));
                    datosTercero.Add(new GenericoDto("ESTADOCIVILNOMBRE", ""));
                    datosTercero.Add(new GenericoDto("GENEROID", "0"));
                    datosTercero.Add(new GenericoDto("GENERONEMONICO", ""));
                    datosTercero.Add(new GenericoDto("GENERONOMBRE", ""));
                    datosTercero.Add(new GenericoDto("FECHANACIMIENTO", ""));

                    // The NAT or JUR entry chosen from field 115 is read without a null check, so
                    // both must exist in the catalog.
                    datosTercero.Add(new GenericoDto("TIPOPERSONAID", elementoCatalogoGeneral.id_catalogo_general.ToString()));
                    datosTercero.Add(new GenericoDto("TIPOPERSONANEMONICO", elementoCatalogoGeneral.nemonico));
                    datosTercero.Add(new GenericoDto("TIPOPERSONANOMBRE", elementoCatalogoGeneral.nombre));

                    // The contributor type is ESP only when field 128 equals ESPECIAL exactly;
                    // anything else is NOR.
                    elementoCatalogoGeneral = catalogoGeneral.FirstOrDefault(a => !a.borrado && a.gen_catalogo_general_padre_up.nemonico.Equals("TIPCNTRB") &&
                      a.nemonico.Equals((institucion.datosPrincipales.Where(b => b.codigo.Equals("128")).First().valor.Equals("ESPECIAL") ? "ESP" : "NOR")));//se obtiene el tipo de contribuyente
                    datosTercero.Add(new GenericoDto("TIPOCONTRIBUYENTEID", elementoCatalogoGeneral.id_catalogo_general.ToString()));
                    datosTercero.Add(new GenericoDto("TIPOCONTRIBUYENTENEMONICO", elementoCatalogoGeneral.nemonico));
                    datosTercero.Add(new GenericoDto("TIPOCONTRIBUYENTENOMBRE", elementoCatalogoGeneral.nombre));
                    datosTercero.Add(new GenericoDto("CALLESECUNDARIA", CALLESECUNDARIA.Equals(string.Empty) ? "." : CALLESECUNDARIA));
                    datosTercero.Add(new GenericoDto("REFERENCIA", "NA"));
                }

            }
            return datosTercero;
        }

        /// <summary>
        /// Builds a GET address on rutaBase with a fixed page name, URL-escaping only the
        /// identification; the package code and service name are inserted as given. The whole
        /// response body is returned as one string.
        /// </summary>
        public string obtenerInformacionTerceroATravesSistemaSalarios(string identificacion, string codigoPaquete, string nombreSW)
        {
            try
            {
                string retorno = string.Empty;
                string ruta = rutaBase + "/ConsultaInformacionPersonal.aspx?id=IDENTIFICACION&pck=CODIGO_PAQUETE&nombresw=NOMBRE_SW";
                ruta = ruta.Replace("IDENTIFICACION", Uri.EscapeDataString(identificacion ?? string.Empty));
                ruta = ruta.Replace("CODIGO_PAQUETE", codigoPaquete);
                ruta = ruta.Replace("NOMBRE_SW", nombreSW);

                HttpWebRequest oReqSalidas = (HttpWebRequest)WebRequest.Create(ruta);
                // GetResponse throws WebException for error HTTP statuses, so those also end in
                // the catch block below.
                using (var responseSalidas = (HttpWebResponse)oReqSalidas.GetResponse())
                {
                    using (var receiveStreamSalidas = responseSalidas.GetResponseStream())
                    {
                        using (var readStreamSalidas = new StreamReader(receiveStreamSalidas))
                        {
                            retorno = readStreamSalidas.ReadToEnd();
                        }
                    }
                }
                return retorno;

            }
            catch (Exception ex)
            {

                // The error text takes the place of the response body; callers tell the two apart
                // only because it lacks an instituciones element.
                return "ERROR DE CONEXION AL ENVIAR EL COMPROBANTE\n" + ex.Message;
            }
        }

        /// <summary>
        /// Keeps only the text from the first &lt;instituciones&gt; to the first
        /// &lt;/instituciones&gt;, re-adding the closing tag that the Substring cuts off, so any
        /// surrounding page markup is ignored. Without an opening tag a newly constructed
        /// instituciones is returned; malformed XML inside makes XmlSerializer throw, and nothing
        /// here catches it.
        /// </summary>
        public instituciones deserializarDatosPersonales(string resultado)
        {
            instituciones resultadoFinal = new instituciones();
            if (resultado.Contains("<instituciones>"))
            {
                string instruccionResultado = resultado.Substring(resultado.IndexOf("<instituciones>"), resultado.IndexOf("</instituciones>") - resultado.IndexOf("<instituciones>")) + "</instituciones>";
                XmlSerializer serializer = new XmlSerializer(typeof(instituciones));
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(instruccionResultado));
                resultadoFinal = (instituciones)serializer.Deserialize(memStream);
            }
            return resultadoFinal;
        }

        /// <summary>
        /// Splits a full name on single spaces and joins particles such as DE, LA or DEL to the
        /// word after them, so "PEREZ DE LA CRUZ JUAN CARLOS" yields PEREZ, DE LA CRUZ, JUAN and
        /// CARLOS. The parts are read as surnames first, then given names.
        /// </summary>
        public List<GenericoDto> separaNombres(string nombreCompleto)
        {
            List<GenericoDto> nombreFinal = new List<GenericoDto>();
            string[] nombresSeparados = nombreCompleto.Split(' ');
            List<GenericoDto> separacionDe = new List<GenericoDto>();
            separacionDe.Add(new GenericoDto("DE"));
            separacionDe.Add(new GenericoDto("DEL"));
            separacionDe.Add(new GenericoDto("LA"));
            separacionDe.Add(new GenericoDto("LAS"));
            separacionDe.Add(new GenericoDto("LOS"));
            separacionDe.Add(new GenericoDto("MAC"));
            separacionDe.Add(new GenericoDto("MC"));
            separacionDe.Add(new GenericoDto("Y"));
            separacionDe.Add(new GenericoDto("SAN"));
            separacionDe.Add(new GenericoDto("SANTA"));
            separacionDe.Add(new GenericoDto("VON"));
            separacionDe.Add(new GenericoDto("VAN"));
            List<GenericoDto> ListaFinal = new List<GenericoDto>();
            string particulas = "";
            for (int i = 0; i < nombresSeparados.Length; i++)
            {
                // A word counts as a particle when any particle contains it as a substring, so "A"
                // or an empty piece from a double space is treated as one too.
                if (separacionDe.Any(a => a.Valor.Contains(nombresSeparados[i])))
                {
                    particulas += (particulas.Equals(string.Empty) ? "" : " ") + nombresSeparados[i];
                }
                else
                {
                    ListaFinal.Add(new GenericoDto(particulas + (particulas.Equals(string.Empty) ? "" : " ") + nombresSeparados[i]));
                    particulas = "";
                }

            }

            // Particles after the last word are never flushed into ListaFinal and are lost. With
            // four or more parts the first two are surnames and the next two given names, and
            // parts after the fourth are dropped; the example above gives apellidos "PEREZ DE LA
            // CRUZ" and nombres "JUAN CARLOS".
            if (ListaFinal.Count >= 4)
            {

                // Callers read index 0 and 1 directly, so apellidos must stay first and nombres
                // second in every branch.
                nombreFinal.Add(new GenericoDto("apellidos", ListaFinal[0].Valor + " " + ListaFinal[1].Valor));
                nombreFinal.Add(new GenericoDto("nombres", ListaFinal[2].Valor + " " + ListaFinal[3].Valor));
                nombreFinal.Add(new GenericoDto("apellidoPaterno", ListaFinal[0].Valor));
                nombreFinal.Add(new GenericoDto("apellidoMaterno", ListaFinal[1].Valor));
                nombreFinal.Add(new GenericoDto("primerNombre", ListaFinal[2].Valor));
                nombreFinal.Add(new GenericoDto("segundoNombre", ListaFinal[3].Valor));
            }
            else if (ListaFinal.Count == 3)
            {
                // Three parts give two surnames and one given name, with segundoNombre empty.
                nombreFinal.Add(new GenericoDto("apellidos", ListaFinal[0].Valor + " " + ListaFinal[1].Valor));
                nombreFinal.Add(new GenericoDto("nombres", ListaFinal[2].Valor));
                nombreFinal.Add(new GenericoDto("apellidoPaterno", ListaFinal[0].Valor));
                nombreFinal.Add(new GenericoDto("apellidoMaterno", ListaFinal[1].Valor));
                nombreFinal.Add(new GenericoDto("primerNombre", ListaFinal[2].Valor));
                nombreFinal.Add(new GenericoDto("segundoNombre", ""));
            }
            else if (ListaFinal.Count == 2)
            {
                // Two parts give one surname and one given name.
                nombreFinal.Add(new GenericoDto("apellidos", ListaFinal[0].Valor));
                nombreFinal.Add(new GenericoDto("nombres", ListaFinal[1].Valor));
                nombreFinal.Add(new GenericoDto("apellidoPaterno", ListaFinal[0].Valor));
                nombreFinal.Add(new GenericoDto("apellidoMaterno", ""));
                nombreFinal.Add(new GenericoDto("primerNombre", ListaFinal[1].Valor));
                nombreFinal.Add(new GenericoDto("segundoNombre", ""));
            }


            return nombreFinal;
        }

        /// <summary>
        /// Sends cadenaJson as the UTF-8 body of a POST to rutaBase plus metodo and returns the
        /// response body. On any exception its message is returned instead, so callers get a string
        /// either way and must tell the two apart by content.
        /// </summary>
        public string gestionarLicencia(string cadenaJson)
        {
            string result = string.Empty;
            try
            {
                string url = rutaBase + "/" + metodo;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);//request a la url.
                byte[] bytes = UTF8Encoding.UTF8.GetBytes(cadenaJson);//codifica la cadena a utf8
                httpWebRequest.Method = "POST";
                // ContentLength is the byte count of the encoded body, not the character count, so
                // non-ASCII text is sized correctly.
                httpWebRequest.ContentLength = bytes.Length;
                using (Stream outputSt = httpWebRequest.GetRequestStream())
                {
                    outputSt.Write(bytes, 0, bytes.Length);
                }
                httpWebRequest.ContentType = "application/json; charset=utf-8";
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var dataStream = response.GetResponseStream())
                    using (var reader = new StreamReader(dataStream))
                    {
                        result = reader.ReadToEnd();
                    }
                }

            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }


        private string obtenerCadenaSinAcentos(string cadena)
        {
            // FormD splits accented letters into a base letter plus a combining mark, and the
            // pattern removes every character outside the listed class, so "CAÑAR" becomes "CANAR"
            // while hyphens and other punctuation also disappear.
            return Regex.Replace(cadena.Normalize(NormalizationForm.FormD), @"[^a-zA-z0-9 ]+", "");
        }
    }
}
