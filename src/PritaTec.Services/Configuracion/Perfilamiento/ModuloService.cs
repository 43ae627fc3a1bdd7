/*
 * Lists the modules in ascending id order, reading them untracked from a new context on each call,
 * so the result is a detached snapshot that callers can use after the context is disposed.
 */
using Microsoft.EntityFrameworkCore;
using PritaTec.Model;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;

namespace PritaTec.Services.Configuracion.Perfilamiento
{
    public class ModuloService : IModuloService
    {
        private readonly IDbContextFactory<PritaTecContext> _contextFactory;

        public ModuloService(IDbContextFactory<PritaTecContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public async Task<IEnumerable<Modulo>> getModulos()
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            return await context.modulos.AsNoTracking().OrderBy(m => m.id_modulo).ToListAsync();
        }
    }
}
