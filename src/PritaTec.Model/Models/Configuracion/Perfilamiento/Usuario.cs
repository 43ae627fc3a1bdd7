using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PritaTec.Model.Models.Configuracion.Perfilamiento
{
    /// <summary>
    /// Usuario del sistema. El usuario de ingreso es el mismo correo electrónico.
    /// </summary>
    public class Usuario
    {
        [Key]
        public long id_usuario { get; set; }
        public string usuario { get; set; }
        public string email { get; set; }
        public string nombres { get; set; }
        public string apellidos { get; set; }
        public string area { get; set; }
        public string cargo { get; set; }
        /// <summary>
        /// 1 Activo, 2 Inactivo (ver Estado.estados)
        /// </summary>
        public long? estado { get; set; }
        public long id_rol { get; set; }
        [ForeignKey(nameof(id_rol))]
        public Rol rol { get; set; }
        public DateTime fecha_adicion { get; set; }
    }
}
