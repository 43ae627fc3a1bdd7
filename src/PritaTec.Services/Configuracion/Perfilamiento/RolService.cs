/*
 * Lists roles with their modules, validates role input and upserts roles. insertarRol rejects a
 * name already used by another id, then loads the stored role with its modules. It replaces that
 * role's module set with the modules found in the database for the ids the caller sent, saves, and
 * records an audit event. validarInformacionRol does no database work and is not called by
 * insertarRol.
 */
using Microsoft.EntityFrameworkCore;
using PritaTec.Model;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Model.Response;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;

namespace PritaTec.Services.Configuracion.Perfilamiento
{
    public class RolService : IRolService
    {
        private readonly IDbContextFactory<PritaTecContext> _contextFactory;
        private readonly IAuditoriaService _auditoriaService;

        public RolService(IDbContextFactory<PritaTecContext> contextFactory, IAuditoriaService auditoriaService)
        {
            _contextFactory = contextFactory;
            _auditoriaService = auditoriaService;
        }

        public async Task<IEnumerable<Rol>> getRoles()
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            // Modules are included so callers get each role's assigned modules; the result is
            // untracked.
            return await context.roles.Include(r => r.modulos).AsNoTracking().ToListAsync();
        }

        public async Task<ResponseDTO> insertarRol(Rol rol, string usuario, string ip)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            // Rows with the same id are excluded, so renaming a role to its current name passes;
            // the comparison is done by the database's equality rules.
            if (await context.roles.AnyAsync(r => r.nombre_rol == rol.nombre_rol && r.id_rol != rol.id_rol))
            {
                return ResponseDTO.ERROR($"Ya existe un rol con el nombre {rol.nombre_rol}");
            }

            // Modules are loaded with the role so EF knows the current links and can delete the
            // ones left out when the collection is replaced below.
            var rolBD = await context.roles.Include(r => r.modulos).FirstOrDefaultAsync(r => r.id_rol == rol.id_rol);
            string accion = "Actualización de rol";
            if (rolBD == null)
            {
                rolBD = new Rol { fecha_adicion = DateTime.Now };
                context.roles.Add(rolBD);
                accion = "Creación de rol";
            }
            // Only the module ids from the caller are used. Ids with no module are dropped from
            // the links but still appear in the audit text: ids 1,2,99 with no module 99 link
            // modules 1 and 2 and log "módulos 1,2,99".
            var ids_modulos = rol.modulos.Select(m => m.id_modulo).ToList();
            rolBD.nombre_rol = rol.nombre_rol;
            // Modules are fetched tracked from this same context, so EF links the existing module
            // rows instead of inserting new ones.
            rolBD.modulos = await context.modulos.Where(m => ids_modulos.Contains(m.id_modulo)).ToListAsync();
            await context.SaveChangesAsync();

            await _auditoriaService.registrarEvento(usuario, ip, accion, $"Rol {rolBD.nombre_rol}, módulos {string.Join(",", ids_modulos)}");
            return ResponseDTO.OK("Información guardada correctamente");
        }

        public ResponseDTO validarInformacionRol(Rol rol)
        {
            if (string.IsNullOrWhiteSpace(rol.nombre_rol))
            {
                return ResponseDTO.ERROR("Debes diligenciar el nombre del rol");
            }
            return ResponseDTO.OK("");
        }
    }
}
