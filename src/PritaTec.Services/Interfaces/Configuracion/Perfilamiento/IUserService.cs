using PritaTec.Model.DTO.Configuracion.Perfilamiento;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Model.Response;

namespace PritaTec.Services.Interfaces.Configuracion.Perfilamiento
{
    public interface IUserService
    {
        /// <summary>
        /// Usuario con su rol, o null si no existe
        /// </summary>
        Task<Usuario> getUsuarioByUser(string usuario);
        /// <summary>
        /// "OK" con el id de la auditoría de login en descripcion para un usuario activo; si no, "ERROR" con el mensaje a mostrar
        /// </summary>
        Task<ResponseDTO> loginUsuario(UserDTO usuario, string ip);
        Task registrarAuditoriaCierreSesion(long id_auditoria_login, string usuario, string ip, string motivo);
        Task procesarIngreso(string usuario, string ip, string descripcion);
        IEnumerable<IpAutorizado> consultarIpsAutorizados();
        Task<IEnumerable<Usuario>> getUsuarios();
        /// <summary>
        /// Inserta el usuario si es nuevo o lo actualiza si ya existe
        /// </summary>
        Task<ResponseDTO> insertarUsuario(Usuario usuario, string ip, string usuarioAccion);
        ResponseDTO validarInfoUsuario(Usuario usuario);
    }
}
