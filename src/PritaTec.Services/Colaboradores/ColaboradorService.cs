/*
 * Handles attendance reports and the collaborator catalogue, opening its own context from the
 * factory in every method. insertarRegistroAsistencia checks its input, confirms that the document
 * belongs to a known collaborator, stores a new record stamped with server time and returns that
 * collaborator's full name as the OK description. insertarColaborador is an upsert keyed by id: it
 * rejects a document already held by another id, copies the editable fields and, only after a
 * successful save, records an audit event through IAuditoriaService. validarInfoColaborador only
 * checks fields and is not called by insertarColaborador, so the caller runs it first.
 * getRegistrosAsistencia adds names to the records in memory.
 */
using Microsoft.EntityFrameworkCore;
using PritaTec.Model;
using PritaTec.Model.Models.Colaboradores;
using PritaTec.Model.Response;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Colaboradores;

namespace PritaTec.Services.Colaboradores
{
    public class ColaboradorService : IColaboradorService
    {
        private readonly IDbContextFactory<PritaTecContext> _contextFactory;
        private readonly IAuditoriaService _auditoriaService;

        public ColaboradorService(IDbContextFactory<PritaTecContext> contextFactory, IAuditoriaService auditoriaService)
        {
            _contextFactory = contextFactory;
            _auditoriaService = auditoriaService;
        }

        public async Task<ResponseDTO> insertarRegistroAsistencia(RegistroAsistencia registro)
        {
            // Only null is rejected here; the document is used as given in the lookup below.
            if (registro.cedula_colaborador == null)
            {
                return ResponseDTO.ERROR("Debes diligenciar tu número de documento");
            }
            // An empty report type is rejected, but a value made only of spaces passes this check.
            if (string.IsNullOrEmpty(registro.tipo_reporte))
            {
                return ResponseDTO.ERROR("Debes seleccionar qué reportas");
            }
            using var context = await _contextFactory.CreateDbContextAsync();
            // Read untracked because it is used only to confirm the document exists and to build
            // the returned name.
            var colaborador = await context.colaboradores.AsNoTracking().FirstOrDefaultAsync(c => c.cedula == registro.cedula_colaborador);
            if (colaborador == null)
            {
                return ResponseDTO.ERROR($"El documento {registro.cedula_colaborador} no corresponde a ningún colaborador");
            }
            // The stored record is built from selected fields only, so any id or date sent by the
            // caller is ignored and fecha_registro is always the server's current time.
            context.registros_asistencia.Add(new RegistroAsistencia
            {
                cedula_colaborador = registro.cedula_colaborador,
                tipo_reporte = registro.tipo_reporte,
                sede = registro.sede,
                ip_address = registro.ip_address,
                latitud = registro.latitud,
                longitud = registro.longitud,
                fecha_registro = DateTime.Now
            });
            await context.SaveChangesAsync();
            // On success the description carries the name rather than a message, e.g. nombres
            // "Ana" and apellidos "Gómez" give "Ana Gómez".
            return ResponseDTO.OK($"{colaborador.nombres} {colaborador.apellidos}");
        }
    

        public async Task<IEnumerable<Colaborador>> getColaboradores()
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            return await context.colaboradores.AsNoTracking().ToListAsync();
        }

        public async Task<ResponseDTO> insertarColaborador(Colaborador colaborador, string usuario, string ip)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            // Rows with the same id are excluded so an update that keeps its own document passes:
            // editing id 5 with its current document succeeds, while giving it the document of id
            // 8 returns this error.
            if (await context.colaboradores.AnyAsync(c => c.cedula == colaborador.cedula && c.id_colaborador != colaborador.id_colaborador))
            {
                return ResponseDTO.ERROR($"Ya existe un colaborador con el documento {colaborador.cedula}");
            }

            // Loaded with tracking so that, on the update path, SaveChangesAsync writes the
            // changed fields; null sends the call down the insert path.
            var colaboradorBD = await context.colaboradores.FirstOrDefaultAsync(c => c.id_colaborador == colaborador.id_colaborador);
            string accion = "Actualización de colaborador";
            if (colaboradorBD == null)
            {
                // fecha_adicion is set only here, so updates keep the original creation date.
                colaboradorBD = new Colaborador { fecha_adicion = DateTime.Now };
                context.colaboradores.Add(colaboradorBD);
                accion = "Creación de colaborador";
            }
            // The caller's id is used only for the lookup above and is never copied onto the
            // stored entity.
            colaboradorBD.cedula = colaborador.cedula;
            colaboradorBD.nombres = colaborador.nombres;
            colaboradorBD.apellidos = colaborador.apellidos;
            await context.SaveChangesAsync();

            // The audit event is written only after the save succeeds, so a failed save leaves no
            // event; a failing audit call, though, leaves the saved change in place and surfaces
            // the exception.
            await _auditoriaService.registrarEvento(usuario, ip, accion, $"Colaborador {colaboradorBD.cedula} {colaboradorBD.nombres} {colaboradorBD.apellidos}");
            return ResponseDTO.OK("Información guardada correctamente");
        }

        /// <summary>
        /// Presence checks only, with no database access; duplicates are caught in
        /// insertarColaborador.
        /// </summary>
        public ResponseDTO validarInfoColaborador(Colaborador colaborador)
        {
            if (colaborador.cedula == null)
            {
                return ResponseDTO.ERROR("Debes diligenciar el documento");
            }
            if (string.IsNullOrWhiteSpace(colaborador.nombres) || string.IsNullOrWhiteSpace(colaborador.apellidos))
            {
                return ResponseDTO.ERROR("Debes diligenciar los nombres y apellidos");
            }
            return ResponseDTO.OK("");
        }

        public async Task<IEnumerable<RegistroAsistencia>> getRegistrosAsistencia()
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            var registros = await context.registros_asistencia.AsNoTracking().ToListAsync();
            // ToDictionaryAsync throws if two collaborators share a document, which the duplicate
            // check in insertarColaborador prevents for rows saved through it.
            var nombres = await context.colaboradores.AsNoTracking().ToDictionaryAsync(c => c.cedula, c => c.nombres + " " + c.apellidos);
            // A record whose document matches no current collaborator gets a null name instead of
            // failing.
            registros.ForEach(r => r.nombre_colaborador = nombres.GetValueOrDefault(r.cedula_colaborador));
            return registros;
        }
    }
}
