using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Model.Response;

namespace PritaTec.Services.Interfaces.Configuracion.Perfilamiento
{
    public interface IRolService
    {
        Task<IEnumerable<Rol>> getRoles();
        /// <summary>
        /// Inserta el rol si es nuevo o actualiza su nombre y sus módulos si ya existe
        /// </summary>
        Task<ResponseDTO> insertarRol(Rol rol, string usuario, string ip);
        ResponseDTO validarInformacionRol(Rol rol);
    }
}
