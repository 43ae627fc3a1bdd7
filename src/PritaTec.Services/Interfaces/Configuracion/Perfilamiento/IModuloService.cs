/*
 * Contract for listing modules; implemented by ModuloService.
 */
using PritaTec.Model.Models.Configuracion.Perfilamiento;

namespace PritaTec.Services.Interfaces.Configuracion.Perfilamiento
{
    public interface IModuloService
    {
        Task<IEnumerable<Modulo>> getModulos();
    }
}
