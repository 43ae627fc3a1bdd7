using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PritaTec.Model.Models.Colaboradores
{
    /// <summary>
    /// Registro de entrada, salida o traslado hecho desde /Registro/{sede}.
    /// </summary>
    public class RegistroAsistencia
    {
        [Key]
        public long id_registro { get; set; }
        public long? cedula_colaborador { get; set; }
        public string tipo_reporte { get; set; }
        public string sede { get; set; }
        public string ip_address { get; set; }
        public double? latitud { get; set; }
        public double? longitud { get; set; }
        public DateTime fecha_registro { get; set; }
        /// <summary>
        /// Nombre del colaborador, para mostrar; no se guarda
        /// </summary>
        [NotMapped]
        public string nombre_colaborador { get; set; }
    }
}
