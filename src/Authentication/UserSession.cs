namespace PritaTec.Web.Authentication
{
    /// <summary>
    /// Sesión del usuario guardada en el almacenamiento local protegido del navegador.
    /// </summary>
    public class UserSession
    {
        public string UserName { get; set; }
        /// <summary>
        /// id_rol del usuario como texto
        /// </summary>
        public string Role { get; set; }
        public string Ip { get; set; }
        public DateTime? last_login { get; set; }
        public bool RememberMe { get; set; }
        public long id_auditoria_login { get; set; }
    }
}
