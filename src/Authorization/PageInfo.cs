namespace PritaTec.Web.Authorization
{
    /// <summary>
    /// Describe una página: con perfilable, solo la ven los roles que tienen el módulo id_modulo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PageInfo : Attribute
    {
        public string descripcion { get; }
        public bool requiere_sesion { get; }
        public string id_modulo { get; set; }
        public bool perfilable { get; set; } = true;

        public PageInfo(string descripcion, bool requiere_sesion)
        {
            this.descripcion = descripcion;
            this.requiere_sesion = requiere_sesion;
        }
    }
}
