using System.ComponentModel.DataAnnotations;

namespace PritaTec.Model.Models.Auditoria
{
    /// <summary>
    /// Acción registrada en auditoría: ingresos y cambios sobre usuarios, roles y colaboradores.
    /// </summary>
    public class AuditoriaEvento
    {
        [Key]
        public long id_auditoria { get; set; }
        public string usuario { get; set; }
        public string ip_address { get; set; }
        public string accion { get; set; }
        public string descripcion { get; set; }
        public DateTime fecha { get; set; }
    }
}
