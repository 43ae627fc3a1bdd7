using System.ComponentModel.DataAnnotations;

namespace PritaTec.Model.Models.Configuracion.Perfilamiento
{
    /// <summary>
    /// Rol del sistema con los módulos a los que da acceso (relación muchos a muchos).
    /// </summary>
    public class Rol
    {
        [Key]
        public long id_rol { get; set; }
        public string nombre_rol { get; set; }
        public DateTime fecha_adicion { get; set; }
        public List<Modulo> modulos { get; set; } = new List<Modulo>();
    }
}
