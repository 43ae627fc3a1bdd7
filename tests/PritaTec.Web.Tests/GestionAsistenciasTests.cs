/*
 * Drives the attendance management page on the rendered App. A helper signs in with the default
 * role, opens the page and fills the add form with a document and names. One test registers
 * attendance for the new collaborator at a site page with a mocked position, then finds the row on
 * the management page. The other checks that an empty or already used document is refused and
 * nothing is stored.
 */
using Bunit;

namespace PritaTec.Web.Tests;

public class GestionAsistenciasTests : PruebaBase
{
    private IRenderedComponent<App> AgregarColaborador(string cedula, string nombres, string apellidos)
    {
        IniciarSesion("admin@contoso.edu");
        var cut = Abrir("/GestionAsistencias");
        // The add button is pressed only once the grid shows the row with 1001, so the form opens
        // over loaded data.
        Esperar(() => Assert.Contains(cut.FindAll("tr.rz-data-row"), fila => fila.TextContent.Contains("1001")));
        Boton(cut, "Agregar").Click();
        Esperar(() => cut.Find("input[placeholder='Documento']"));
        cut.Find("input[placeholder='Documento']").Change(cedula);
        cut.Find("input[placeholder='Nombres']").Change(nombres);
        cut.Find("input[placeholder='Apellidos']").Change(apellidos);
        Boton(cut, "check").Click();
        return cut;
    }

    [Fact]
    public void ColaboradorAgregado_RegistraAsistenciaYElRegistroApareceEnLaPagina()
    {
        var cut = AgregarColaborador("2002", "Carla", "Soto");
        Esperar(() => Assert.Single(JSInterop.Invocations, i => i.Identifier == "successToastr"));

        // getPosition returns a JSON list with one point flagged as allowed, which the
        // registration page needs to accept the location.
        JSInterop.Setup<string>("getPosition").SetResult("[{\"latitud\":4.6,\"longitud\":-74.1,\"permitida\":true}]");
        cut = Abrir("/Registro/Sur");
        Esperar(() => cut.Find("button#boton"));
        cut.Find("#cedula").Change("2002");
        cut.Find("#reporta").Change("Traslado Salida");
        cut.Find("button#boton").Click();
        Esperar(() => Assert.Contains("Carla Soto", cut.Markup));

        cut = Abrir("/GestionAsistencias");
        Esperar(() => Assert.Contains(cut.FindAll("tr.rz-data-row"), fila => fila.TextContent.Contains("Carla Soto")
            && fila.TextContent.Contains("Traslado Salida") && fila.TextContent.Contains("Sur")));
    }

    [Theory]
    [InlineData("", "Debes diligenciar el documento")]
    [InlineData("1001", "Ya existe un colaborador con el documento 1001")]
    public void DocumentoFaltanteORepetido_SeRechazaConSuMensaje(string cedula, string mensaje)
    {
        AgregarColaborador(cedula, "Pedro", "Mora");

        Esperar(() => Assert.Contains(mensaje, Alertas));
        using var context = Contexto();
        // The database is queried directly, because a shown alert alone does not prove that no row
        // was inserted.
        Assert.False(context.colaboradores.Any(c => c.nombres == "Pedro"));
    }
}
