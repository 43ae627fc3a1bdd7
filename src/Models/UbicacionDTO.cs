namespace PritaTec.Web.Models
{
    /// <summary>
    /// Posición que devuelve getPosition en el navegador; permitida es false si se negó el permiso.
    /// </summary>
    public class UbicacionDTO
    {
        public double? latitud { get; set; }
        public double? longitud { get; set; }
        public bool permitida { get; set; }
    }
}
