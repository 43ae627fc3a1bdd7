using Microsoft.EntityFrameworkCore;
using PritaTec.Model;
using PritaTec.Model.Models.Colaboradores;
using PritaTec.Model.Response;
using PritaTec.Services.Interfaces.Colaboradores;

namespace PritaTec.Services.Colaboradores
{
    public class ColaboradorService : IColaboradorService
    {
        private readonly IDbContextFactory<PritaTecContext> _contextFactory;

        public ColaboradorService(IDbContextFactory<PritaTecContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public async Task<ResponseDTO> insertarRegistroAsistencia(RegistroAsistencia registro)
        {
            if (registro.cedula_colaborador == null)
            {
                return ResponseDTO.ERROR("Debes diligenciar tu número de documento");
            }
            if (string.IsNullOrEmpty(registro.tipo_reporte))
            {
                return ResponseDTO.ERROR("Debes seleccionar qué reportas");
            }
            using var context = await _contextFactory.CreateDbContextAsync();
            var colaborador = await context.colaboradores.AsNoTracking().FirstOrDefaultAsync(c => c.cedula == registro.cedula_colaborador);
            if (colaborador == null)
            {
                return ResponseDTO.ERROR($"El documento {registro.cedula_colaborador} no corresponde a ningún colaborador");
            }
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
            return ResponseDTO.OK($"{colaborador.nombres} {colaborador.apellidos}");
        }
    }
}
