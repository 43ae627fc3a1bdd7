using PritaTec.Model.Models.Colaboradores;
using PritaTec.Model.Response;

namespace PritaTec.Services.Interfaces.Colaboradores
{
    public interface IColaboradorService
    {
        /// <summary>
        /// "OK" con el nombre del colaborador, o "ERROR" con el mensaje a mostrar
        /// </summary>
        Task<ResponseDTO> insertarRegistroAsistencia(RegistroAsistencia registro);
    }
}
