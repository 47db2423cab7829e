using System.Collections.Generic;

namespace ClienteServicioWeb
{
    /// <summary>
    /// Forma del XML &lt;instituciones&gt; que devuelve la pasarela de datos personales.
    /// </summary>
    public class DtoDatosPersonales
    {
        public class instituciones
        {
            public List<registros> datosPrincipales { get; set; }
            public List<items> detalle { get; set; }
        }

        public class registros
        {
            public string codigo { get; set; }
            public string valor { get; set; }
        }

        public class items
        {
            public string nombre { get; set; }
            public List<registros> registros { get; set; }
        }
    }
}
