/*
 * Exercises the attendance registration page end to end through bUnit: each test opens a route via
 * the base class, drives the form, and checks the markup, alerts, current URL or database
 * afterwards. The Registrar helper stubs the browser position call, fills the document number and
 * optional report type for site Norte, and submits. Saved rows are read back through a fresh
 * context and compared with what the form sent.
 */
using Bunit;
using Microsoft.EntityFrameworkCore;

namespace PritaTec.Web.Tests;

public class RegistroTests : PruebaBase
{
    /// <summary>
    /// A single granted reading at 4.65, -74.05; the success test expects exactly these coordinates
    /// on the stored row.
    /// </summary>
    private const string PosicionConcedida = "[{\"latitud\":4.65,\"longitud\":-74.05,\"permitida\":true}]";

    private IRenderedComponent<App> Registrar(string cedula, string reporte, string posicion = PosicionConcedida)
    {
        // The position stub is registered before the page is opened.
        JSInterop.Setup<string>("getPosition").SetResult(posicion);
        var cut = Abrir("/Registro/Norte");
        Esperar(() => cut.Find("button#boton"));
        cut.Find("#cedula").Change(cedula);
        // A null report leaves the selector untouched, which the 1002 case relies on to get the
        // missing-report message.
        if (reporte != null)
        {
            cut.Find("#reporta").Change(reporte);
        }
        cut.Find("button#boton").Click();
        return cut;
    }

    [Fact]
    public async Task ColaboradorSembrado_GuardaSuRegistroYVeSuNombre()
    {
        var cut = Registrar("1001", "Entrada");

        Esperar(() => Assert.Contains("Tu registro ha sido exitoso", cut.Markup));
        Assert.Contains("Ana Gómez", cut.Markup);
        using var context = Contexto();
        var registro = await context.registros_asistencia.SingleAsync(r => r.cedula_colaborador == 1001);
        Assert.Equal(("Entrada", "Norte", "127.0.0.1", 4.65, -74.05), (registro.tipo_reporte, registro.sede, registro.ip_address, registro.latitud.Value, registro.longitud.Value));
    }

    [Theory]
    [InlineData("999", "Entrada", "El documento 999 no corresponde a ningún colaborador")]
    [InlineData("1002", null, "Debes seleccionar qué reportas")]
    [InlineData("", "Salida", "Debes diligenciar tu número de documento")]
    public void DatosQueNoSirven_MuestranElMensajeDelServicio(string cedula, string reporte, string mensaje)
    {
        var cut = Registrar(cedula, reporte);

        // These messages are checked in Alertas rather than in the page markup.
        Esperar(() => Assert.Contains(mensaje, Alertas));
        Assert.DoesNotContain("Tu registro ha sido exitoso", cut.Markup);
    }

    [Theory]
    [InlineData("[{\"latitud\":null,\"longitud\":null,\"permitida\":false}]")]
    [InlineData("[]")]
    public void PosicionNegadaOSinPosicion_PideLosPermisosYNoGuarda(string posicion)
    {
        // Both an explicitly refused reading and an empty array must block saving for document
        // 1002.
        Registrar("1002", "Salida", posicion);

        Esperar(() => Assert.Contains("Debes conceder permisos de ubicación para poder realizar el registro", Alertas));
        using var context = Contexto();
        Assert.False(context.registros_asistencia.Any(r => r.cedula_colaborador == 1002));
    }

    [Fact]
    public void IpNoAutorizada_VaANoAutorizadoAunqueElNavegadorInformeUnaAutorizada()
    {
        JSInterop.Setup<string>("getIpAddress").SetResult("127.0.0.1");

        var cut = Abrir("/Registro/Norte", "203.0.113.5");

        Esperar(() => Assert.EndsWith("/NoAutorizado", UrlActual));
        Esperar(() => Assert.Contains("No estás dentro de la red", cut.Markup));
    }

    [Fact]
    public void DireccionDesconocida_MuestraEl404EnRegistroLayout()
    {
        var cut = Abrir("/no-existe");

        Assert.Contains("Algo no salió bien", cut.Markup);
        // The error page is also expected to call agregarClase on the loader overlay.
        Esperar(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "agregarClase" && (string)i.Arguments[0] == ".loaderOverlay"));
    }
}
