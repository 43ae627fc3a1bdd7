namespace PritaTec.Model.Response
{
    /// <summary>
    /// Respuesta de los servicios: estado "OK" o "ERROR" y su descripción.
    /// </summary>
    public class ResponseDTO
    {
        public string estado { get; set; }
        public string descripcion { get; set; }

        public static ResponseDTO OK(string descripcion) => new ResponseDTO { estado = "OK", descripcion = descripcion };
        public static ResponseDTO ERROR(string descripcion) => new ResponseDTO { estado = "ERROR", descripcion = descripcion };
    }
}
