namespace Dto.General
{
    /// <summary>
    /// Par texto/valor que devuelven los servicios; nemonico es el código corto opcional.
    /// </summary>
    public class GenericoDto
    {
        public string Texto { get; set; }
        public string Valor { get; set; }
        public string Nemonico { get; set; }

        public GenericoDto(string valor)
        {
            Valor = valor;
        }

        public GenericoDto(string texto, string valor)
        {
            Texto = texto;
            Valor = valor;
        }

        public GenericoDto(string texto, string valor, string nemonico)
        {
            Texto = texto;
            Valor = valor;
            Nemonico = nemonico;
        }
    }
}
