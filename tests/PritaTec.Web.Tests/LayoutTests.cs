/*
 * Tests the main layout around signed-in pages. It covers what the default role sees on Home,
 * redirects to the root without a usable session, and how expired, inactivated, missing or
 * logged-out sessions are closed. Sessions are planted with IniciarSesion, and local storage is
 * the mocked dictionary from the base class. MotivoCierre reads the close reason stored on the
 * login audit row, so each test can check why the session ended.
 */
using Bunit;
using Microsoft.EntityFrameworkCore;
using PritaTec.Web.Shared;

namespace PritaTec.Web.Tests;

public class LayoutTests : PruebaBase
{
    private string MotivoCierre(long id_auditoria_login)
    {
        using var context = Contexto();
        return context.auditoria_login.Single(a => a.id_auditoria_login == id_auditoria_login).motivo_cierre;
    }

    [Fact]
    public void SesionDeRolAdministrador_VeHomeConSuNombreYLasTarjetas()
    {
        IniciarSesion("admin@contoso.edu");

        var cut = Abrir("/Home");

        Esperar(() => Assert.Contains("Bienvenido/a Administrador Contoso", cut.Markup));
        Esperar(() =>
        {
            Assert.Contains("Gestión de Asistencias", cut.Markup);
            Assert.Contains("Roles y usuarios", cut.Markup);
            Assert.Contains("Cerrar sesión", cut.Markup);
        });
        Esperar(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "agregarClase" && (string)i.Arguments[0] == ".loaderOverlay"));
        // Exactly five loadScript calls are expected for one Home render.
        Assert.Equal(5, JSInterop.Invocations.Count(i => i.Identifier == "loadScript"));
    }

    [Fact]
    public void SinSesion_VaAlInicio()
    {
        Abrir("/Home");

        Esperar(() => Assert.Equal("http://localhost/", UrlActual));
    }

    /// <summary>
    /// Each row gives the user state, RememberMe and how many minutes ago the last login was. -4320
    /// minutes (three days) with remember-me exceeds the two-day limit. State 2 is an inactivated
    /// user even at zero minutes. -31 minutes without remember-me exceeds the thirty-minute limit.
    /// </summary>
    [Theory]
    [InlineData(1, true, -3 * 24 * 60, "más de 2 días")]
    [InlineData(2, true, 0, "se ha inactivado el usuario")]
    [InlineData(1, false, -31, "más de 30 minutos")]
    public void SesionVencida_SeCierraEnAuditoriaSeLimpiaYVaAlInicio(long estado, bool rememberMe, int minutos, string motivo)
    {
        // The address is built from the row values, so each case gets its own user and its own
        // role.
        string usuario = $"vencida{estado}{rememberMe}{minutos}@contoso.edu";
        string rol = CrearUsuarioConRol(usuario, new long[] { 1 }, estado).ToString();
        var session = IniciarSesion(usuario, rol, rememberMe, DateTime.Now.AddMinutes(minutos));

        Abrir("/Home");

        Esperar(() => Assert.Equal("http://localhost/", UrlActual));
        Assert.Empty(localStorage);
        Assert.Contains(motivo, MotivoCierre(session.id_auditoria_login));
    }

    [Fact]
    public void SesionDeUsuarioQueYaNoExiste_SeLimpiaYVaAlInicio()
    {
        IniciarSesion("ya-no-existe@contoso.edu");

        Abrir("/Home");

        Esperar(() => Assert.Equal("http://localhost/", UrlActual));
        Assert.Empty(localStorage);
    }

    [Fact]
    public void RolSinModuloRoles_Ve403EnRolesYSoloLaTarjetaDeUsuarios()
    {
        // Modules 1 and 3 give a role without the roles module. The roles page then shows the 403
        // text, while the profiling page still offers only the users card.
        string rol = CrearUsuarioConRol("sinroles@contoso.edu", new long[] { 1, 3 }).ToString();
        IniciarSesion("sinroles@contoso.edu", rol);

        var cut = Abrir("/Perfilamiento/Roles");
        Esperar(() => Assert.Contains("403 - ACCESO DENEGADO", cut.Markup));

        cut = Abrir("/Perfilamiento");
        Esperar(() => Assert.Contains("Consulta, agrega o edita usuarios", cut.Markup));
        Assert.DoesNotContain("Consulta, agrega o edita roles", cut.Markup);
        Assert.DoesNotContain("403 - ACCESO DENEGADO", cut.Markup);
    }

    [Fact]
    public void CerrarSesionDelMenu_CierraAuditoriaYLimpiaLaSesion()
    {
        var session = IniciarSesion("admin@contoso.edu");
        var cut = Abrir("/Home");
        Esperar(() => cut.Find("button.dropdown-item"));

        cut.Find("button.dropdown-item").Click();

        Esperar(() => Assert.Equal("http://localhost/", UrlActual));
        Assert.Empty(localStorage);
        Assert.Equal("Cierre de sesión manual", MotivoCierre(session.id_auditoria_login));
    }

    [Fact]
    public async Task LogoutPorInactividad_CierraAuditoriaYLimpiaLaSesion()
    {
        var session = IniciarSesion("admin@contoso.edu");
        var cut = Abrir("/Home");
        Esperar(() => Assert.Contains("Cerrar sesión", cut.Markup));
        var layout = cut.FindComponent<MainLayout>().Instance;

        // Logout is invoked on the layout instance through the renderer's dispatcher, as the
        // inactivity path would call it.
        await cut.InvokeAsync(layout.Logout);

        Assert.Equal("http://localhost/", UrlActual);
        Assert.Empty(localStorage);
        Assert.Equal("Cierre de la sesión por inactividad", MotivoCierre(session.id_auditoria_login));
        // After logout the layout reports an empty user name.
        Assert.Equal("", await cut.InvokeAsync(layout.GetActualUserName));
    }
}
