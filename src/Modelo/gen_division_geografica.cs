/*
 * Maps a geographic division row whose nullable parent id nests places, such as country, province
 * and city in TerceroTests.
 */
using System.ComponentModel.DataAnnotations;

namespace Modelo
{
    public class gen_division_geografica
    {
        [Key]
        public long id_division_geografica { get; set; }
        public long? id_division_geografica_padre { get; set; }
        public string nombre { get; set; }
        public bool borrado { get; set; }
    }
}
