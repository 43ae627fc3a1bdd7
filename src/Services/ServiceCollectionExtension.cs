/*
 * Registers every service the web app needs in one place, for both Program.cs and the tests. It
 * sets up the PostgreSQL context factory, data protection for EncryptService, browser storage and
 * Radzen. It also sets up the user-tracking pieces and the business services. Business services
 * are scoped and keep only the factory, so each of their calls opens its own context.
 */
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using PritaTec.Model;
using PritaTec.Services.Auditoria;
using PritaTec.Services.Colaboradores;
using PritaTec.Services.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Colaboradores;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Services.Interfaces.Utilidades.NotificacionesMsgs;
using PritaTec.Services.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;
using Radzen;

namespace PritaTec.Web.Services
{
    /// <summary>
    /// Registro de los servicios de la aplicación; lo usan Program.cs y las pruebas.
    /// </summary>
    public static class ServiceCollectionExtension
    {
        public static IServiceCollection AgregarServiciosPritaTec(this IServiceCollection services, IConfiguration config)
        {
            // Una instancia del contexto por llamada a servicio: hay páginas que hacen dos consultas a la vez
            services.AddDbContextFactory<PritaTecContext>(options => options.UseNpgsql(config.GetConnectionString("PritaTec")));
            // EncryptService builds its protector from the IDataProtectionProvider registered
            // here.
            services.AddDataProtection();
            // TryAdd leaves any earlier ProtectedLocalStorage registration in place instead of
            // adding a second one.
            services.TryAddScoped<ProtectedLocalStorage>();
            services.AddRadzenComponents();

            #region Sesión y seguimiento de usuarios
            // A single tracker is shared by every circuit, which is why its dictionary is
            // concurrent.
            services.AddSingleton<ICircuitUserService, CircuitUserService>();
            services.AddScoped<CircuitHandlerService>();
            // The factory resolves the same scoped CircuitHandlerService that Blazor calls for
            // this circuit, so components that inject it read the CircuitId that was set on open;
            // registering the type twice would create a separate instance.
            services.AddScoped<CircuitHandler>(provider => provider.GetRequiredService<CircuitHandlerService>());
            services.AddScoped<AuthenticationService>();
            services.AddScoped<AuthorizationService>();
            #endregion

            #region Servicios de negocio
            services.AddScoped<IAuditoriaService, AuditoriaService>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IRolService, RolService>();
            services.AddScoped<IModuloService, ModuloService>();
            services.AddScoped<IColaboradorService, ColaboradorService>();
            services.AddScoped<IEncryptService, EncryptService>();
            services.AddScoped<IEmailService, EmailService>();
            #endregion

            // Returned so the call can be chained with further registrations.
            return services;
        }
    }
}
