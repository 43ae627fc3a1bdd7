/*
 * Provides user lookup, the login flow, session audit, the authorized IP list, and user upsert and
 * validation. loginUsuario finds the user by login name and records every outcome as a login audit
 * row through IAuditoriaService. Only a successful login returns its audit id, as text in the OK
 * description; the caller hands that id back to registrarAuditoriaCierreSesion when the session
 * ends. insertarUsuario is an upsert keyed by id that keeps email unique and always sets the login
 * name to the email, so later logins match on the email. Every method that touches the database
 * opens its own context.
 */
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using PritaTec.Model;
using PritaTec.Model.DTO.Configuracion.Perfilamiento;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Model.Response;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;

namespace PritaTec.Services.Configuracion.Perfilamiento
{
    public class UserService : IUserService
    {
        private readonly IDbContextFactory<PritaTecContext> _contextFactory;
        private readonly IAuditoriaService _auditoriaService;

        public UserService(IDbContextFactory<PritaTecContext> contextFactory, IAuditoriaService auditoriaService)
        {
            _contextFactory = contextFactory;
            _auditoriaService = auditoriaService;
        }

        public async Task<Usuario> getUsuarioByUser(string usuario)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            // Includes the role and returns null when no user has that login name; the result is
            // untracked.
            return await context.usuarios.Include(u => u.rol).AsNoTracking().FirstOrDefaultAsync(u => u.usuario == usuario);
        }

        public async Task<ResponseDTO> loginUsuario(UserDTO usuario, string ip)
        {
            // Runs in its own context through getUsuarioByUser; the auditing calls below open
            // theirs separately.
            var usuarioBD = await getUsuarioByUser(usuario.usuario);
            if (usuarioBD == null)
            {
                await _auditoriaService.registrarAuditoriaLogin(usuario.usuario, ip, "Usuario no registrado");
                return ResponseDTO.ERROR("El usuario no se encuentra registrado");
            }
            // Only estado 1 counts as active; any other value, null included, is logged and
            // rejected as inactive.
            if (usuarioBD.estado != 1)
            {
                await _auditoriaService.registrarAuditoriaLogin(usuario.usuario, ip, "Usuario inactivo");
                return ResponseDTO.ERROR("El usuario se encuentra inactivo");
            }
            // Only the successful attempt's audit id is kept; the ids of the failed attempts above
            // are discarded.
            long id_auditoria_login = await _auditoriaService.registrarAuditoriaLogin(usuario.usuario, ip, "Exitoso");
            // The id travels as decimal text, e.g. 42 becomes "42", so the caller must parse it
            // back to long.
            return ResponseDTO.OK(id_auditoria_login.ToString());
        }

        public Task registrarAuditoriaCierreSesion(long id_auditoria_login, string usuario, string ip, string motivo)
        {
            return _auditoriaService.registrarCierreLogin(id_auditoria_login, usuario, ip, motivo);
        }

        public Task procesarIngreso(string usuario, string ip, string descripcion)
        {
            return _auditoriaService.registrarEvento(usuario, ip, "Ingreso", descripcion);
        }

        /// <summary>
        /// Synchronous, but ToList materializes the rows before the context is disposed, so the
        /// returned list can still be used afterwards.
        /// </summary>
        public IEnumerable<IpAutorizado> consultarIpsAutorizados()
        {
            using var context = _contextFactory.CreateDbContext();
            return context.ips_autorizados.AsNoTracking().ToList();
        }

        public async Task<IEnumerable<Usuario>> getUsuarios()
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            return await context.usuarios.Include(u => u.rol).AsNoTracking().ToListAsync();
        }

        public async Task<ResponseDTO> insertarUsuario(Usuario usuario, string ip, string usuarioAccion)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            // Same-id rows are excluded so an update keeping its own email passes; the email of
            // any other user is rejected.
            if (await context.usuarios.AnyAsync(u => u.email == usuario.email && u.id_usuario != usuario.id_usuario))
            {
                return ResponseDTO.ERROR($"Ya existe un usuario con el correo {usuario.email}");
            }

            var usuarioBD = await context.usuarios.FirstOrDefaultAsync(u => u.id_usuario == usuario.id_usuario);
            string accion = "Actualización de usuario";
            if (usuarioBD == null)
            {
                // fecha_adicion is set only on creation, and the caller's id is used only for the
                // lookup.
                usuarioBD = new Usuario { fecha_adicion = DateTime.Now };
                context.usuarios.Add(usuarioBD);
                accion = "Creación de usuario";
            }
            // The login name is overwritten with the email on every save, so changing a user's
            // email also changes the name they log in with.
            usuarioBD.usuario = usuario.email;
            usuarioBD.email = usuario.email;
            usuarioBD.nombres = usuario.nombres;
            usuarioBD.apellidos = usuario.apellidos;
            usuarioBD.area = usuario.area;
            usuarioBD.cargo = usuario.cargo;
            usuarioBD.estado = usuario.estado;
            usuarioBD.id_rol = usuario.id_rol;
            await context.SaveChangesAsync();

            // Written after the save, so a failed save produces no event; usuarioAccion is the
            // user making the change, not the one changed.
            await _auditoriaService.registrarEvento(usuarioAccion, ip, accion, $"Usuario {usuarioBD.usuario}, rol {usuarioBD.id_rol}, estado {usuarioBD.estado}");
            return ResponseDTO.OK("Información guardada correctamente");
        }

        public ResponseDTO validarInfoUsuario(Usuario usuario)
        {
            if (string.IsNullOrWhiteSpace(usuario.email))
            {
                return ResponseDTO.ERROR("Debes diligenciar el correo electrónico");
            }
            if (!MailAddress.TryCreate(usuario.email, out var correo) || correo.Address != usuario.email)
            {
                return ResponseDTO.ERROR("El correo electrónico no es válido");
            }
            if (string.IsNullOrWhiteSpace(usuario.nombres) || string.IsNullOrWhiteSpace(usuario.apellidos))
            {
                return ResponseDTO.ERROR("Debes diligenciar los nombres y apellidos");
            }
            // A role id of 0 or less counts as no role selected.
            if (usuario.id_rol <= 0)
            {
                return ResponseDTO.ERROR("Debes seleccionar un rol");
            }
            // Null means no state was chosen; any other value is accepted here, though only 1 can
            // log in.
            if (usuario.estado == null)
            {
                return ResponseDTO.ERROR("Debes seleccionar un estado");
            }
            return ResponseDTO.OK("");
        }
    }
}
