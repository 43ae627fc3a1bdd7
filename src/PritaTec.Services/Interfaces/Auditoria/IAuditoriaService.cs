namespace PritaTec.Services.Interfaces.Auditoria
{
    public interface IAuditoriaService
    {
        /// <summary>
        /// Registra un intento de ingreso y devuelve su id
        /// </summary>
        Task<long> registrarAuditoriaLogin(string usuario, string ip, string resultado);
        Task registrarCierreLogin(long id_auditoria_login, string usuario, string ip, string motivo);
        Task registrarEvento(string usuario, string ip, string accion, string descripcion);
    }
}
