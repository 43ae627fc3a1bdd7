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
        Task<IEnumerable<Colaborador>> getColaboradores();
        /// <summary>
        /// Inserta el colaborador si es nuevo o lo actualiza si ya existe; el documento no se repite
        /// </summary>
        Task<ResponseDTO> insertarColaborador(Colaborador colaborador, string usuario, string ip);
        ResponseDTO validarInfoColaborador(Colaborador colaborador);
        /// <summary>
        /// Registros de asistencia con el nombre del colaborador
        /// </summary>
        Task<IEnumerable<RegistroAsistencia>> getRegistrosAsistencia();
    }
}
