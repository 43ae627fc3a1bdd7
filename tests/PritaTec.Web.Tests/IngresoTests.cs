/*
 * Tests the email and one-time-code sign-in flow on the rendered App. IngresarCorreo submits the
 * root form. AbrirCodigo skips that step by writing a login audit row and encrypting the OtpLogin
 * parameters itself. CodigoEnviado reads the six-digit code from the newest mail file in this
 * instance's pickup folder, and EscribirCodigo types that code into the six digit boxes. The other
 * tests cover rejected addresses, inactive users, wrong or replaced codes, unreadable links, and
 * whether a remembered session in local storage is kept or dropped.
 */
using System.Text.RegularExpressions;
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;

namespace PritaTec.Web.Tests;

public class IngresoTests : PruebaBase
{
    private IRenderedComponent<App> IngresarCorreo(string correo)
    {
        var cut = Abrir("/");
        Esperar(() => cut.Find("#cedula"));
        // A null address leaves the field untouched, so the form is submitted empty.
        if (correo != null)
        {
            cut.Find("#cedula").Change(correo);
        }
        cut.Find("form").Submit();
        return cut;
    }

    private IRenderedComponent<App> AbrirCodigo(string usuario)
    {
        long id_auditoria;
        using (var context = Contexto())
        {
            // The verification page is reached with the id of an existing login audit row among
            // its parameters.
            var auditoria = new Model.Models.Auditoria.AuditoriaLogin { usuario = usuario, ip_address = "127.0.0.1", resultado = "Exitoso", fecha_ingreso = DateTime.Now };
            context.auditoria_login.Add(auditoria);
            context.SaveChanges();
            id_auditoria = auditoria.id_auditoria_login;
        }
        // The parameters are encrypted with the registered IEncryptService into a single route
        // segment for the OtpLogin page.
        string parametros = Services.GetRequiredService<IEncryptService>().encriptarParametros(new Dictionary<string, string>
        {
            { "usuario", usuario }, { "rememberme", "False" }, { "idauditorialogin", id_auditoria.ToString() }
        });
        return Abrir($"/OtpLogin/{parametros}");
    }

    private string CodigoEnviado(IRenderedComponent<App> cut)
    {
        string codigo = null;
        Esperar(() =>
        {
            // The most recently written .eml file is used, so after a resend the new code is read.
            // While the folder is still empty, Last throws and Esperar retries.
            var correo = Directory.GetFiles(carpetaCorreos, "*.eml").OrderBy(File.GetLastWriteTimeUtc).Last();
            // The code is the six digits inside a bold tag. With no match, Value is empty, the
            // Matches assertion fails and the wait goes on.
            codigo = Regex.Match(File.ReadAllText(correo), @"<b>(\d{6})</b>").Groups[1].Value;
            Assert.Matches(@"^\d{6}$", codigo);
        });
        // Returns only after the verify button loses its disabled attribute, so the typing that
        // follows finds the page ready.
        Esperar(() => Assert.Null(cut.Find(".verify-btn").GetAttribute("disabled")));
        return codigo;
    }

    private static void EscribirCodigo(IRenderedComponent<App> cut, string codigo)
    {
        // Digit i goes to the box with id digit-(i+1). For example, code 482913 puts 4 in digit-1
        // and 3 in digit-6. The code therefore needs at least six characters.
        for (int i = 0; i < 6; i++)
        {
            cut.Find($"#digit-{i + 1}").Change(codigo[i].ToString());
        }
        cut.Find(".verify-btn").Click();
    }

    [Fact]
    public async Task CorreoYCodigoDelCorreo_GuardanLaSesionYLlevanAHome()
    {
        var cut = IngresarCorreo("admin@contoso.edu");
        Esperar(() => Assert.Contains("/OtpLogin/", UrlActual));

        EscribirCodigo(cut, CodigoEnviado(cut));

                Esperar(() => Assert.EndsWith("/Home", UrlActual));
        // The session is read back through AuthenticationService from the mocked local storage
        // dictionary.
        var session = await Services.GetRequiredService<AuthenticationService>().getActualSession();
        Assert.Equal("admin@contoso.edu", session.UserName);
        Assert.Equal("1", session.Role);
        using var context = Contexto();
        var auditoria = await context.auditoria_login.SingleAsync(a => a.id_auditoria_login == session.id_auditoria_login);
        Assert.Equal("Exitoso", auditoria.resultado);
        Assert.True(await context.auditoria_eventos.AnyAsync(e => e.usuario == "admin@contoso.edu" && e.accion == "Ingreso"));

        cut = Abrir("/Home");
        Esperar(() => Assert.Contains("Bienvenido/a Administrador Contoso", cut.Markup));
    }

    [Theory]
    [InlineData(null, "Debes diligenciar el usuario")]
    [InlineData("nadie@contoso.edu", "El usuario no se encuentra registrado")]
    public void CorreoVacioODesconocido_MuestraSuMensajeYNoSigue(string correo, string mensaje)
    {
        var cut = IngresarCorreo(correo);

        Esperar(() => Assert.Contains(mensaje, Alertas));
        Assert.DoesNotContain("/OtpLogin/", UrlActual);
    }

    [Fact]
    public async Task UsuarioInactivo_NoRecibeCodigo()
    {
        using (var context = Contexto())
        {
            context.usuarios.Add(new Model.Models.Configuracion.Perfilamiento.Usuario { usuario = "inactivo@contoso.edu", email = "inactivo@contoso.edu", nombres = "I", apellidos = "N", estado = 2, id_rol = 1, fecha_adicion = DateTime.Now });
            await context.SaveChangesAsync();
        }

        var cut = IngresarCorreo("inactivo@contoso.edu");

        Esperar(() => Assert.Contains("El usuario se encuentra inactivo", Alertas));
        Assert.DoesNotContain("/OtpLogin/", UrlActual);
    }

    [Fact]
    public async Task CodigoErrado_MuestraErrorYNoGuardaSesion()
    {
        var cut = AbrirCodigo("admin@contoso.edu");
        string codigo = CodigoEnviado(cut);

        // Chooses a code that cannot match the real one: 111111 when the mail carried 000000, and
        // 000000 otherwise.
        EscribirCodigo(cut, codigo == "000000" ? "111111" : "000000");

        Esperar(() => Assert.Contains("El código ingresado no es válido", Alertas));
        Assert.Contains("/OtpLogin/", UrlActual);
        Assert.Null(await Services.GetRequiredService<AuthenticationService>().getActualSession());
    }

    [Fact]
    public void Reenviar_ReemplazaElCodigoAnterior()
    {
        var cut = AbrirCodigo("admin@contoso.edu");
        string primero = CodigoEnviado(cut);
        // The pause gives the second mail a later write time than the first, so the newest-file
        // lookup picks it.
        Thread.Sleep(20);

        cut.Find("a.text-decoration-none").Click();
        // The mail folder belongs to this test instance, so exactly two files means the resend
        // went out.
        Esperar(() => Assert.Equal(2, Directory.GetFiles(carpetaCorreos, "*.eml").Length));
        string segundo = CodigoEnviado(cut);
        // Both codes may be equal by chance. The old code is tried and expected to fail only when
        // they differ.
        if (primero != segundo)
        {
            EscribirCodigo(cut, primero);
            Esperar(() => Assert.Contains("El código ingresado no es válido", Alertas));
        }

        EscribirCodigo(cut, segundo);
        Esperar(() => Assert.EndsWith("/Home", UrlActual));
    }

    [Fact]
    public void ParametrosIlegibles_VuelvenAlInicio()
    {
        var cut = Abrir("/OtpLogin/no-es-valido");

        Esperar(() => Assert.Contains("El enlace de verificación no es válido", Alertas));
        // An unreadable parameter segment sends the user back to the root URL.
        Assert.Equal("http://localhost/", UrlActual);
    }

    [Fact]
    public async Task SesionRecordadaDeMasDeDosDias_SeCierraYSeLimpia()
    {
        // Three days back with RememberMe true is over the two-day limit, so opening the root
        // closes this session.
        var session = IniciarSesion("admin@contoso.edu", last_login: DateTime.Now.AddDays(-3));

        var cut = Abrir("/");

        Esperar(() => cut.Find("#cedula"));
        // An empty dictionary means the stored session entry was removed through
        // localStorage.removeItem.
        Assert.Empty(localStorage);
        using var context = Contexto();
        var auditoria = await context.auditoria_login.SingleAsync(a => a.id_auditoria_login == session.id_auditoria_login);
        Assert.Contains("más de 2 días", auditoria.motivo_cierre);
    }

    [Fact]
    public void SesionRecordadaDeUsuarioQueYaNoExiste_SeLimpiaYMuestraElFormulario()
    {
        IniciarSesion("ya-no-existe@contoso.edu");

        var cut = Abrir("/");

        Esperar(() => cut.Find("#cedula"));
        Assert.Empty(localStorage);
    }

    [Fact]
    public void SesionRecordadaVigente_EntraAHome()
    {
        IniciarSesion("admin@contoso.edu", last_login: DateTime.Now.AddDays(-1));

        Abrir("/");

        Esperar(() => Assert.EndsWith("/Home", UrlActual));
        // The one remaining entry is the remembered session, kept because one day is within the
        // limit.
        Assert.Single(localStorage);
    }
}
