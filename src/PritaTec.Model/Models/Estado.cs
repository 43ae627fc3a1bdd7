/*
 * Fixed list of user states, 1 Activo and 2 Inactivo; the nullable id matches the nullable estado
 * of Usuario.
 */
namespace PritaTec.Model.Models
{
    /// <summary>
    /// Estados posibles de un usuario.
    /// </summary>
    public class Estado
    {
        public long? id_estado { get; set; }
        public string descripcion { get; set; }

        public static readonly List<Estado> estados = new List<Estado>
        {
            new Estado { id_estado = 1, descripcion = "Activo" },
            new Estado { id_estado = 2, descripcion = "Inactivo" },
        };
    }
}
