/*
 * Checks separaNombres without any server. With six words, the particles DE LA stay with the
 * paternal surname and the last two words are the names. With three words, "MORA VELEZ JUAN" gives
 * an empty second name. A single word yields no pairs at all.
 */
using System.Linq;
using ClienteServicioWeb.PorHttpWebRequest;
using Xunit;

namespace Tests
{
    public class SeparaNombresTests
    {
        [Fact]
        public void SeparaApellidosYNombresConservandoParticulas()
        {
            InformacionSriRegistroCivilWS servicio = new InformacionSriRegistroCivilWS();

            var partes = servicio.separaNombres("DE LA TORRE PEREZ MARIA JOSE");
            Assert.Equal(new[] { "apellidos", "nombres", "apellidoPaterno", "apellidoMaterno", "primerNombre", "segundoNombre" }, partes.Select(a => a.Texto));
            Assert.Equal(new[] { "DE LA TORRE PEREZ", "MARIA JOSE", "DE LA TORRE", "PEREZ", "MARIA", "JOSE" }, partes.Select(a => a.Valor));

            partes = servicio.separaNombres("MORA VELEZ JUAN");
            Assert.Equal(new[] { "MORA VELEZ", "JUAN", "MORA", "VELEZ", "JUAN", "" }, partes.Select(a => a.Valor));

            Assert.Empty(servicio.separaNombres("MADONNA"));
        }
    }
}
