using System.ComponentModel.DataAnnotations;

namespace PritaTec.Model.Models.Colaboradores
{
    /// <summary>
    /// Colaborador que registra su asistencia con su número de documento.
    /// </summary>
    public class Colaborador
    {
        [Key]
        public long id_colaborador { get; set; }
        public long? cedula { get; set; }
        public string nombres { get; set; }
        public string apellidos { get; set; }
        public DateTime fecha_adicion { get; set; }
    }
}
