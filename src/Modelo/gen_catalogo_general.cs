/*
 * Maps one row of a self-referencing catalogue. An entry may point to a parent entry, reached
 * through gen_catalogo_general_padre_up, which TerceroTests uses to find a nemonico within its
 * parent group.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Modelo
{
    public class gen_catalogo_general
    {
        [Key]
        public long id_catalogo_general { get; set; }
        public long? id_catalogo_general_padre { get; set; }
        public string nemonico { get; set; }
        public string nombre { get; set; }
        public bool borrado { get; set; }

        [ForeignKey("id_catalogo_general_padre")]
        public virtual gen_catalogo_general gen_catalogo_general_padre_up { get; set; }
    }
}
