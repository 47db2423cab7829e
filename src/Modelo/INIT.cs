using System;
using Microsoft.EntityFrameworkCore;

namespace Modelo
{
    /// <summary>
    /// Contexto de la base init (PostgreSQL). La cadena de conexión se toma de la variable de
    /// entorno INIT_CONEXION; sin ella, la base init del servidor local.
    /// </summary>
    public class INIT : DbContext
    {
        public virtual DbSet<gen_catalogo_general> gen_catalogo_general { get; set; }
        public virtual DbSet<gen_division_geografica> gen_division_geografica { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string conexion = Environment.GetEnvironmentVariable("INIT_CONEXION") ??
                "Host=localhost;Port=5432;Database=init;Username=postgres;Password=postgres";
            optionsBuilder.UseLazyLoadingProxies().UseNpgsql(conexion);
        }
    }
}
