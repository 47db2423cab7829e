/*
 * Runs obtenerInformacionTerceroPorIdentificacion against a PasarelaSustituta on a free port
 * answering from the default registro.xml, and checks the pairs against ids read through INIT. The
 * constructor ensures that the country, province and city rows exist, reusing rows already
 * present, so the expected place ids are known before each test. valores flattens each result into
 * a dictionary. The cases cover a ten-digit identification, a natural-person RUC, a company RUC,
 * the length rules and the licence call.
 */
using System.Collections.Generic;
using System.Linq;
using ClienteServicioWeb.PorHttpWebRequest;
using Dto.General;
using Modelo;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Necesita la base init preparada por bd.sh; añade las filas de lugares que usa.
    /// </summary>
    public class TerceroTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own stub and Dispose closes it
        /// afterwards.
        /// </summary>
        private readonly PasarelaSustituta pasarela = new PasarelaSustituta(0, PasarelaSustituta.RegistroPorDefecto);
        private readonly InformacionSriRegistroCivilWS servicio;
        /// <summary>
        /// Place rows saved through this context stay in the database across runs, which is why
        /// lugar looks a row up before adding it.
        /// </summary>
        private readonly INIT db = new INIT();
        private readonly long paisId, provinciaId, ciudadId;

        public TerceroTests()
        {
            servicio = new InformacionSriRegistroCivilWS { rutaBase = pasarela.Url };
            // Order matters: each place needs its parent's id, so ECUADOR is made before
            // PICHINCHA, and PICHINCHA before QUITO.
            paisId = lugar("ECUADOR", null);
            provinciaId = lugar("PICHINCHA", paisId);
            ciudadId = lugar("QUITO", provinciaId);
        }

        public void Dispose()
        {
            pasarela.Dispose();
        }

        private long lugar(string nombre, long? padre)
        {
            gen_division_geografica fila = db.gen_division_geografica.FirstOrDefault(a => a.nombre == nombre && a.id_division_geografica_padre == padre);
            if (fila == null)
            {
                fila = new gen_division_geografica { nombre = nombre, id_division_geografica_padre = padre };
                db.gen_division_geografica.Add(fila);
                // Saving fills id_division_geografica from the database before it is returned.
                db.SaveChanges();
            }
            return fila.id_division_geografica;
        }

        private string catalogo(string grupo, string nemonico)
        {
            // Single throws unless exactly one entry with this nemonico sits under a parent whose
            // nemonico is grupo. For example, catalogo("ESTCIV", "CAS") gives the id expected in
            // ESTADOCIVILID.
            return db.gen_catalogo_general.Single(a => a.nemonico == nemonico && a.gen_catalogo_general_padre_up.nemonico == grupo).id_catalogo_general.ToString();
        }

        // Primer valor de cada clave: el paquete 39 añade CODIGO dos veces.
        private static Dictionary<string, string> valores(List<GenericoDto> datos)
        {
            return datos.GroupBy(a => a.Texto).ToDictionary(a => a.Key, a => a.First().Valor);
        }

        [Fact]
        public void CedulaDaNombresCatalogosYLugares()
        {
            var datos = valores(servicio.obtenerInformacionTerceroPorIdentificacion("1712345678"));

            // CODIGOPAQUETEFINAL names the package that supplied the data: 40 for this ten-digit
            // identification.
            Assert.Equal("40", datos["CODIGOPAQUETEFINAL"]);
            Assert.Equal("MARIA JOSE", datos["NOMBRES"]);
            Assert.Equal("DE LA TORRE PEREZ", datos["APELLIDOS"]);
            Assert.Equal(new[] { catalogo("ESTCIV", "CAS"), "CAS", "CASADO" }, new[] { datos["ESTADOCIVILID"], datos["ESTADOCIVILNEMONICO"], datos["ESTADOCIVILNOMBRE"] });
            Assert.Equal(new[] { catalogo("GEN", "FEM"), "FEM", "FEMENINO" }, new[] { datos["GENEROID"], datos["GENERONEMONICO"], datos["GENERONOMBRE"] });
            Assert.Equal(new[] { catalogo("TIPPRS", "NAT"), "NAT", "NATURAL" }, new[] { datos["TIPOPERSONAID"], datos["TIPOPERSONANEMONICO"], datos["TIPOPERSONANOMBRE"] });
            Assert.Equal(new[] { catalogo("TIPCNTRB", "NOR"), "NOR", "NORMAL" }, new[] { datos["TIPOCONTRIBUYENTEID"], datos["TIPOCONTRIBUYENTENEMONICO"], datos["TIPOCONTRIBUYENTENOMBRE"] });
            // The place ids must equal the ones the constructor ensured, matched by name and
            // parent in gen_division_geografica.
            Assert.Equal(new[] { paisId, provinciaId, ciudadId }.Select(a => a.ToString()), new[] { datos["PAISID"], datos["PROVINCIAID"], datos["CIUDADID"] });

            // Un nombre de una sola parte no se separa.
            datos = valores(servicio.obtenerInformacionTerceroPorIdentificacion("1756789012"));
            Assert.Equal(new[] { "NA", "NA" }, new[] { datos["NOMBRES"], datos["APELLIDOS"] });
        }

        [Fact]
        public void RucNaturalTomaMatrizYCompletaConCedula()
        {
            var datos = valores(servicio.obtenerInformacionTerceroPorIdentificacion("1712345678001"));

            Assert.Equal("39", datos["CODIGOPAQUETEFINAL"]);
            Assert.Equal("NAT", datos["TIPOPERSONANEMONICO"]);
            Assert.Equal("MARIA JOSE", datos["NOMBRES"]);
            Assert.Equal(new[] { "AV. 6 DE DICIEMBRE", "WHYMPER", "N30-12", "FARMACIA SAN JOSE" }, new[] { datos["CALLEPRINCIPAL"], datos["CALLESECUNDARIA"], datos["NUMERO"], datos["NOMBRECOMERCIAL"] });
            Assert.Equal(new[] { paisId, provinciaId, ciudadId }.Select(a => a.ToString()), new[] { datos["PAISID"], datos["PROVINCIAID"], datos["CIUDADID"] });
            // As the test name says, a natural-person RUC is completed with data from the
            // ten-digit identification: birth date, civil status and gender.
            Assert.Equal("15/03/1985", datos["FECHANACIMIENTO"]);
            Assert.Equal(catalogo("ESTCIV", "CAS"), datos["ESTADOCIVILID"]);
            Assert.Equal(catalogo("GEN", "FEM"), datos["GENEROID"]);

            // Un lugar de solo dos partes (continente y país) no tiene provincia ni ciudad.
            datos = valores(servicio.obtenerInformacionTerceroPorIdentificacion("1790011223001"));
            // A missing province or city comes back as "0" rather than being absent.
            Assert.Equal(new[] { paisId.ToString(), "0", "0" }, new[] { datos["PAISID"], datos["PROVINCIAID"], datos["CIUDADID"] });
        }

        [Fact]
        public void RucDeSociedadTomaRepresentanteLegal()
        {
            var datos = valores(servicio.obtenerInformacionTerceroPorIdentificacion("1791234567001"));

            Assert.Equal(new[] { catalogo("TIPPRS", "JUR"), "JUR" }, new[] { datos["TIPOPERSONAID"], datos["TIPOPERSONANEMONICO"] });
            Assert.Equal("JUAN CARLOS", datos["NOMBRES"]);
            Assert.Equal("MORA VELEZ", datos["APELLIDOS"]);
            Assert.Equal(new[] { catalogo("TIPCNTRB", "ESP"), "ESP" }, new[] { datos["TIPOCONTRIBUYENTEID"], datos["TIPOCONTRIBUYENTENEMONICO"] });
            Assert.Equal("COMERCIAL ANDINA S.A.", datos["NOMBRECOMERCIAL"]);
            // A company has no civil status or birth date, so the id is "0" and the date is empty.
            Assert.Equal(new[] { "0", "" }, new[] { datos["ESTADOCIVILID"], datos["FECHANACIMIENTO"] });
        }

        [Fact]
        public void ReglasDeLongitudYRespaldoDelPaquete40()
        {
            // Eleven digits is neither length accepted below, so no pairs come back and mensaje is
            // set.
            Assert.Empty(servicio.obtenerInformacionTerceroPorIdentificacion("17123456780"));
            Assert.False(string.IsNullOrEmpty(servicio.mensaje));

            // A nine-digit identification gets a leading zero: 912345678 becomes 0912345678, as
            // CODIGO shows.
            var datos = valores(servicio.obtenerInformacionTerceroPorIdentificacion("912345678"));
            Assert.Equal(new[] { "40", "0912345678", "CARLOS" }, new[] { datos["CODIGOPAQUETEFINAL"], datos["CODIGO"], datos["NOMBRES"] });

            // This RUC ends with package 40, and CODIGO is its first ten digits, 0912345678.
            datos = valores(servicio.obtenerInformacionTerceroPorIdentificacion("0912345678001"));
            Assert.Equal(new[] { "40", "0912345678" }, new[] { datos["CODIGOPAQUETEFINAL"], datos["CODIGO"] });
        }

        [Fact]
        public void LicenciaRechazada()
        {
            // The licence stub answers every POST with the same refusal, so the returned string is
            // compared verbatim.
            Assert.Equal("{\"autorizado\":false,\"mensaje\":\"LICENCIA RECHAZADA\"}", servicio.gestionarLicencia("{\"producto\":\"ClienteServicioWeb\"}"));
        }
    }
}
