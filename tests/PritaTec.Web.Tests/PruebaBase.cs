#nullable enable
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Npgsql;
using PritaTec.Model;
using PritaTec.Web.Authentication;
using PritaTec.Web.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PritaTec.Web.Tests;

/// <summary>
/// Contexto de bUnit con los servicios registrados como en Program.cs, sobre la base de pruebas
/// (creada de nuevo una vez por ejecución). El navegador se simula con JSInterop: la IP, el
/// localStorage que usa ProtectedLocalStorage y la posición.
/// </summary>
public abstract class PruebaBase : BunitContext
{
    private static readonly Lazy<IConfiguration> configuracion = new(CrearBaseDePruebas);

    protected readonly Dictionary<string, string> localStorage = new();
    protected readonly string carpetaCorreos = Path.Combine(Path.GetTempPath(), "pritatec-correos-" + Guid.NewGuid().ToString("N"));

    protected PruebaBase()
    {
        var config = new ConfigurationBuilder()
            .AddConfiguration(configuracion.Value)
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Correo:PickupDirectory"] = carpetaCorreos })
            .Build();
        Services.AddSingleton<IConfiguration>(config);
        Services.AgregarServiciosPritaTec(config);
        AddAuthorization();

        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.Setup<string>("getIpAddress").SetResult("127.0.0.1");
        JSInterop.AddInvocationHandler(new LocalStorageGet(localStorage));
        JSInterop.AddInvocationHandler(new LocalStorageSet(localStorage));
    }

    private static IConfiguration CrearBaseDePruebas()
    {
        var config = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
        var cadena = new NpgsqlConnectionStringBuilder(config.GetConnectionString("PritaTec")) { Database = "pritatec_pruebas" };
        var pruebas = new ConfigurationBuilder()
            .AddConfiguration(config)
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:PritaTec"] = cadena.ConnectionString })
            .Build();
        using var context = new PritaTecContext(new DbContextOptionsBuilder<PritaTecContext>().UseNpgsql(cadena.ConnectionString).Options);
        context.Database.EnsureDeleted();
        context.Database.EnsureCreated();
        return pruebas;
    }

    protected PritaTecContext Contexto() => Services.GetRequiredService<IDbContextFactory<PritaTecContext>>().CreateDbContext();

    /// <summary>
    /// Abre la aplicación en la URL como lo hace el navegador: un circuito nuevo con App, con la
    /// IP con la que el servidor recibió la página.
    /// </summary>
    protected IRenderedComponent<App> Abrir(string url, string ip_address = "127.0.0.1")
    {
        DisposeComponentsAsync().GetAwaiter().GetResult();
        Services.GetRequiredService<CircuitHandlerService>().CircuitId ??= "circuito-" + Guid.NewGuid().ToString("N");
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return Render<App>(parametros => parametros.Add(app => app.ip_address, ip_address));
    }

    /// <summary>
    /// Guarda una sesión como la deja el ingreso, con su fila de auditoría de login.
    /// </summary>
    protected UserSession IniciarSesion(string usuario, string rol = "1", bool rememberMe = true, DateTime? last_login = null)
    {
        using var context = Contexto();
        var auditoria = new Model.Models.Auditoria.AuditoriaLogin { usuario = usuario, ip_address = "127.0.0.1", resultado = "Exitoso", fecha_ingreso = DateTime.Now };
        context.auditoria_login.Add(auditoria);
        context.SaveChanges();
        var session = new UserSession { UserName = usuario, Role = rol, RememberMe = rememberMe, last_login = last_login ?? DateTime.Now, Ip = "127.0.0.1", id_auditoria_login = auditoria.id_auditoria_login };
        Services.GetRequiredService<AuthenticationService>().updateActualSession(session).GetAwaiter().GetResult();
        return session;
    }

    /// <summary>
    /// Repite la aserción hasta que pasa o vence el plazo: el trabajo de los componentes sigue en
    /// segundo plano (métodos async void, llamadas a la base) sin que siempre haya un nuevo render.
    /// </summary>
    protected static void Esperar(Action asercion, int segundos = 10)
    {
        var limite = DateTime.Now.AddSeconds(segundos);
        while (true)
        {
            try
            {
                asercion();
                return;
            }
            catch (Exception) when (DateTime.Now < limite)
            {
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Crea un usuario con un rol nuevo que tiene los módulos dados; devuelve el id del rol.
    /// </summary>
    protected long CrearUsuarioConRol(string usuario, long[] modulos, long estado = 1)
    {
        using var context = Contexto();
        var rol = new Model.Models.Configuracion.Perfilamiento.Rol
        {
            nombre_rol = "Rol de " + usuario,
            fecha_adicion = DateTime.Now,
            modulos = context.modulos.Where(m => modulos.Contains(m.id_modulo)).ToList()
        };
        context.usuarios.Add(new Model.Models.Configuracion.Perfilamiento.Usuario { usuario = usuario, email = usuario, nombres = "Nombre", apellidos = "Apellido", estado = estado, rol = rol, fecha_adicion = DateTime.Now });
        context.SaveChanges();
        return rol.id_rol;
    }

    protected static AngleSharp.Dom.IElement Boton(IRenderedComponent<App> cut, string texto) =>
        cut.FindAll("button").First(b => b.TextContent.Contains(texto));

    protected string UrlActual => Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>
    /// Mensajes mostrados con SweetAlert (segundo argumento).
    /// </summary>
    protected IEnumerable<string> Alertas => JSInterop.Invocations
        .Where(i => i.Identifier.StartsWith("sweetAlert") && i.Identifier != "sweetAlertLoading")
        .Select(i => i.Arguments[1]?.ToString() ?? "");

    private sealed class LocalStorageGet : JSRuntimeInvocationHandlerBase<string>
    {
        private readonly Dictionary<string, string> datos;
        public LocalStorageGet(Dictionary<string, string> datos) : base(i => i.Identifier == "localStorage.getItem", false) => this.datos = datos;
        protected override Task<string> HandleAsync(JSRuntimeInvocation invocation)
        {
            return Task.FromResult(datos.GetValueOrDefault((string)invocation.Arguments[0]!)!);
        }
    }

    private sealed class LocalStorageSet : JSRuntimeInvocationHandlerBase<Microsoft.JSInterop.Infrastructure.IJSVoidResult>
    {
        private readonly Dictionary<string, string> datos;
        public LocalStorageSet(Dictionary<string, string> datos) : base(i => i.Identifier is "localStorage.setItem" or "localStorage.removeItem", false) => this.datos = datos;
        public override bool IsVoidResultHandler => true;
        protected override Task<Microsoft.JSInterop.Infrastructure.IJSVoidResult> HandleAsync(JSRuntimeInvocation invocation)
        {
            if (invocation.Identifier == "localStorage.setItem")
                datos[(string)invocation.Arguments[0]!] = (string)invocation.Arguments[1]!;
            else
                datos.Remove((string)invocation.Arguments[0]!);
            return Task.FromResult<Microsoft.JSInterop.Infrastructure.IJSVoidResult>(null!);
        }
    }
}
