namespace PritaTec.Model.DTO.Configuracion.Perfilamiento
{
    /// <summary>
    /// Datos del formulario de ingreso.
    /// </summary>
    public class UserDTO
    {
        public string usuario { get; set; }
    }
}
