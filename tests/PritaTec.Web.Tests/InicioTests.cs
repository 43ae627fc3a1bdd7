/*
 * Checks that the root page without a session renders the email field and no loading overlay.
 */
using Bunit;

namespace PritaTec.Web.Tests;

public class InicioTests : PruebaBase
{
    [Fact]
    public void SinSesion_LaRaizMuestraElFormularioDeCorreo()
    {
        var cut = Abrir("/");

        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("input#cedula[type=email]")));
        Assert.Empty(cut.FindAll(".loading-div"));
    }
}
