using System.ComponentModel.DataAnnotations;

namespace PritaTec.Model.Models.Configuracion.Perfilamiento
{
    /// <summary>
    /// Módulo perfilable; su id es el id_modulo de PageInfo y de ModuleAuthorizationView.
    /// </summary>
    public class Modulo
    {
        [Key]
        public long id_modulo { get; set; }
        public string nombre_modulo { get; set; }
    }
}
