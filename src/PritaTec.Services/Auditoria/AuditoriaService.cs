/*
 * Writes login audit rows and general audit events, opening a short-lived context from the factory
 * for each call and saving it at once. registrarAuditoriaLogin inserts one row per login attempt
 * and returns that row's id. registrarCierreLogin later uses that id to stamp the closing time, IP
 * and reason on the same row, and falls back to registrarEvento when no row matches. All
 * timestamps are local server time from DateTime.Now.
 */
using Microsoft.EntityFrameworkCore;
using PritaTec.Model;
using PritaTec.Model.Models.Auditoria;
using PritaTec.Services.Interfaces.Auditoria;

namespace PritaTec.Services.Auditoria
{
    public class AuditoriaService : IAuditoriaService
    {
        private readonly IDbContextFactory<PritaTecContext> _contextFactory;

        public AuditoriaService(IDbContextFactory<PritaTecContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public async Task<long> registrarAuditoriaLogin(string usuario, string ip, string resultado)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            var auditoria = new AuditoriaLogin { usuario = usuario, ip_address = ip, resultado = resultado, fecha_ingreso = DateTime.Now };
            context.auditoria_login.Add(auditoria);
            await context.SaveChangesAsync();
            // Read after SaveChangesAsync, so the key assigned on insert is the one returned; the
            // caller keeps it to close the session later.
            return auditoria.id_auditoria_login;
        }

        public async Task registrarCierreLogin(long id_auditoria_login, string usuario, string ip, string motivo)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            // Matching on the user as well as the id means an id that belongs to another user
            // finds nothing and goes down the event path below.
            var auditoria = await context.auditoria_login.FirstOrDefaultAsync(a => a.id_auditoria_login == id_auditoria_login && a.usuario == usuario);
            // Sin fila abierta (sesión de otra base o ya eliminada) el cierre queda como evento
            if (auditoria == null)
            {
                await registrarEvento(usuario, ip, "Cierre de sesión", motivo);
                return;
            }
            // The row was loaded with tracking, so SaveChangesAsync writes these three closing
            // fields onto the existing login row instead of inserting a new one.
            auditoria.fecha_cierre = DateTime.Now;
            auditoria.ip_cierre = ip;
            auditoria.motivo_cierre = motivo;
            await context.SaveChangesAsync();
        }

        public async Task registrarEvento(string usuario, string ip, string accion, string descripcion)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            context.auditoria_eventos.Add(new AuditoriaEvento { usuario = usuario, ip_address = ip, accion = accion, descripcion = descripcion, fecha = DateTime.Now });
            await context.SaveChangesAsync();
        }
    }
}
