using System.ComponentModel.DataAnnotations;

namespace PritaTec.Model.Models.Configuracion.Perfilamiento
{
    /// <summary>
    /// Dirección IP de la red de la institución desde la que se permite registrar asistencia.
    /// </summary>
    public class IpAutorizado
    {
        [Key]
        public long id_ip { get; set; }
        public string ip_address { get; set; }
        public string descripcion { get; set; }
    }
}
