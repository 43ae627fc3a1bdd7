using System.ComponentModel.DataAnnotations;

namespace PritaTec.Model.Models.Auditoria
{
    /// <summary>
    /// Intento de ingreso. Un ingreso exitoso queda abierto hasta que se registra su cierre.
    /// </summary>
    public class AuditoriaLogin
    {
        [Key]
        public long id_auditoria_login { get; set; }
        public string usuario { get; set; }
        public string ip_address { get; set; }
        public string resultado { get; set; }
        public DateTime fecha_ingreso { get; set; }
        public DateTime? fecha_cierre { get; set; }
        public string ip_cierre { get; set; }
        public string motivo_cierre { get; set; }
    }
}
