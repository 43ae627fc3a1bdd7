/*
 * Tests the role and user administration pages and the connected-users page. The tests work
 * through the rendered Radzen grids and then check what was stored through fresh database
 * contexts. Helpers wait for grid rows, type into inputs, set dropdown values by invoking
 * ValueChanged, and count success toasts to know when a save has finished. Some tests call
 * IUserService directly to check validation messages without the UI. The tracking test connects
 * and disconnects circuits on ICircuitUserService to move a user between the two lists.
 */
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Web.Services;
using Radzen.Blazor;

namespace PritaTec.Web.Tests;

public class PerfilamientoTests : PruebaBase
{
    private IRenderedComponent<App> AbrirComoAdministrador(string url, string esperado)
    {
        IniciarSesion("admin@contoso.edu");
        var cut = Abrir(url);
        // Waits until the expected text is in some grid row, so the grid has loaded before the
        // test clicks anything.
        Esperar(() => Assert.Contains(esperado, Filas(cut)));
        return cut;
    }

    private static void Escribir(IRenderedComponent<App> cut, string selector, string valor)
    {
        Esperar(() => cut.Find(selector));
        cut.Find(selector).Change(valor);
    }

    /// <summary>
    /// The data row texts are joined with newlines, so a single Contains searches every visible
    /// row.
    /// </summary>
    private static string Filas(IRenderedComponent<App> cut) => string.Join("\n", cut.FindAll("tr.rz-data-row").Select(f => f.TextContent));

    /// <summary>
    /// La grilla termina de guardar cuando avisa con el toastr, después de recargar sus datos.
    /// </summary>
    private void EsperarGuardado(int veces) =>
        Esperar(() => Assert.Equal(veces, JSInterop.Invocations.Count(i => i.Identifier == "successToastr")));

    /// <summary>
    /// Edita la primera fila, escribe sin guardar y cancela: la fila vuelve a lo guardado.
    /// </summary>
    private static void EditarYCancelar(IRenderedComponent<App> cut, string selector, string guardado)
    {
        // Boton takes the first button whose text contains the word, so edit and close act on the
        // first matching row.
        Boton(cut, "edit").Click();
        Escribir(cut, selector, "Sin guardar");
        Boton(cut, "close").Click();
        Assert.Contains(guardado, Filas(cut));
        Assert.DoesNotContain("Sin guardar", Filas(cut));
    }

    private static void Elegir<T>(IRenderedComponent<App> cut, T valor)
    {
        var dropDown = cut.FindComponent<RadzenDropDown<T>>();
        // Setting the value through ValueChanged avoids opening the dropdown popup. The call runs
        // on the renderer's dispatcher and is waited on synchronously. T selects the single
        // RadzenDropDown of that type: List<long> for the module picker, long for the role picker.
        cut.InvokeAsync(() => dropDown.Instance.ValueChanged.InvokeAsync(valor)).GetAwaiter().GetResult();
    }

    private Rol RolGuardado(string nombre)
    {
        using var context = Contexto();
        // A new context with AsNoTracking reads what is stored now, and Include loads the modules
        // for comparison. SingleOrDefault returns null once the name no longer exists.
        return context.roles.Include(r => r.modulos).AsNoTracking().SingleOrDefault(r => r.nombre_rol == nombre);
    }

    [Fact]
    public void Roles_CrearYEditarConModulos()
    {
        var cut = AbrirComoAdministrador("/Perfilamiento/Roles", "Administrador");

        Boton(cut, "Agregar nuevo rol").Click();
        Escribir(cut, ".rz-data-grid input.form-control", "Coordinación");
        // Modules 1 and 3 are then listed in the grid as Perfilamiento, Usuarios.
        Elegir(cut, new List<long> { 1, 3 });
        Boton(cut, "check").Click();

        // Module ids are sorted, so the comparison does not depend on the order they are stored
        // in.
        Esperar(() => Assert.Equal(new long[] { 1, 3 }, RolGuardado("Coordinación").modulos.Select(m => m.id_modulo).OrderBy(id => id)));
        EsperarGuardado(1);
        Assert.Contains("Perfilamiento, Usuarios", Filas(cut));

        Boton(cut, "edit").Click();
        Escribir(cut, ".rz-data-grid input.form-control", "Coordinación académica");
        Elegir(cut, new List<long> { 2, 5 });
        Boton(cut, "check").Click();

        // The lookup stays null until the rename is saved, which fails the assertion and keeps the
        // wait going.
        Esperar(() => Assert.Equal(new long[] { 2, 5 }, RolGuardado("Coordinación académica")?.modulos.Select(m => m.id_modulo).OrderBy(id => id)));
        // The edit renames the same role, so no role with the old name remains.
        Assert.Null(RolGuardado("Coordinación"));
        EsperarGuardado(2);

        EditarYCancelar(cut, ".rz-data-grid input.form-control", "Coordinación académica");
        using var context = Contexto();
        // Two audit events are expected, one for the create and one for the edit. The cancelled
        // edit adds none.
        Assert.Equal(2, context.auditoria_eventos.Count(e => e.usuario == "admin@contoso.edu" && e.descripcion.StartsWith("Rol Coordinación")));
    }

    [Theory]
    [InlineData("", "Debes diligenciar el nombre del rol")]
    [InlineData("Administrador", "Ya existe un rol con el nombre Administrador")]
    public void Roles_SinNombreORepetido_SeRechazaConSuMensaje(string nombre, string mensaje)
    {
        var cut = AbrirComoAdministrador("/Perfilamiento/Roles", "Administrador");
        // Roles are counted before the attempt, so the final check shows that no row was added.
        int roles = Contexto().roles.Count();

        Boton(cut, "Agregar nuevo rol").Click();
        Escribir(cut, ".rz-data-grid input.form-control", nombre);
        Boton(cut, "check").Click();

        Esperar(() => Assert.Contains(mensaje, Alertas));
        Assert.Equal(roles, Contexto().roles.Count());
    }

    [Fact]
    public void Usuarios_CrearYEditar()
    {
        var cut = AbrirComoAdministrador("/Perfilamiento/Usuarios", "admin@contoso.edu");

        Boton(cut, "Agregar nuevo usuario").Click();
        Escribir(cut, "input[placeholder='Correo electrónico']", "docente@contoso.edu");
        cut.Find("input[placeholder='Nombres']").Change("Marta");
        cut.Find("input[placeholder='Apellidos']").Change("Ríos");
        cut.Find("input[placeholder='Cargo']").Change("Docente");
        Elegir(cut, 1L);
        Boton(cut, "check").Click();

        // Opens a new context on each call, so every read sees the latest stored row.
        Usuario Guardado()
        {
            using var context = Contexto();
            return context.usuarios.AsNoTracking().SingleOrDefault(u => u.email == "docente@contoso.edu");
        }
        // The tuple checks the login name, role 1, state 1 and first names together. The stored
        // login name is expected to equal the email typed into the form.
        Esperar(() => Assert.Equal(("docente@contoso.edu", 1L, 1L, "Marta"), (Guardado().usuario, Guardado().id_rol, Guardado().estado.Value, Guardado().nombres)));
        EsperarGuardado(1);
        Assert.Contains("Marta", Filas(cut));

        Boton(cut, "edit").Click();
        Escribir(cut, "input[placeholder='Nombres']", "Marta Lucía");
        Boton(cut, "check").Click();

        Esperar(() => Assert.Equal("Marta Lucía", Guardado().nombres));
        EsperarGuardado(2);

        EditarYCancelar(cut, "input[placeholder='Nombres']", "Marta Lucía");
        using var auditoria = Contexto();
        Assert.Equal(2, auditoria.auditoria_eventos.Count(e => e.usuario == "admin@contoso.edu" && e.descripcion.StartsWith("Usuario docente@contoso.edu")));
    }

    [Theory]
    [InlineData(null, "A", "B", 1L, 1L, "Debes diligenciar el correo electrónico")]
    [InlineData("no-es-correo", "A", "B", 1L, 1L, "El correo electrónico no es válido")]
    [InlineData("a@contoso.edu", "", "B", 1L, 1L, "Debes diligenciar los nombres y apellidos")]
    [InlineData("a@contoso.edu", "A", "B", 0L, 1L, "Debes seleccionar un rol")]
    [InlineData("a@contoso.edu", "A", "B", 1L, null, "Debes seleccionar un estado")]
    public void ValidarInfoUsuario_RechazaLoQueFaltaOEstaMal(string email, string nombres, string apellidos, long id_rol, long? estado, string mensaje)
    {
        // The user is built in memory only, so validarInfoUsuario is checked without the database
        // or the page. Each row leaves one field empty or wrong.
        var usuario = new Usuario { email = email, usuario = email, nombres = nombres, apellidos = apellidos, id_rol = id_rol, estado = estado };

        var respuesta = Services.GetRequiredService<IUserService>().validarInfoUsuario(usuario);

        Assert.Equal(("ERROR", mensaje), (respuesta.estado, respuesta.descripcion));
    }

    [Fact]
    public void Usuarios_CorreoRepetido_SeRechaza()
    {
        // insertarUsuario is called directly with an email already in use, blocking on its task.
        var respuesta = Services.GetRequiredService<IUserService>()
            .insertarUsuario(new Usuario { email = "admin@contoso.edu", nombres = "Otro", apellidos = "Admin", id_rol = 1, estado = 1 }, "127.0.0.1", "admin@contoso.edu").GetAwaiter().GetResult();

        Assert.Equal(("ERROR", "Ya existe un usuario con el correo admin@contoso.edu"), (respuesta.estado, respuesta.descripcion));
    }

    [Fact]
    public void Usuarios_RolDistintoDe1_NoVeSuPropiaFila()
    {
        // A role other than 1 is created, so the session does not have the default role.
        string rol = CrearUsuarioConRol("gestor@contoso.edu", new long[] { 1, 3 }).ToString();
        IniciarSesion("gestor@contoso.edu", rol);

        var cut = Abrir("/Perfilamiento/Usuarios");

        Esperar(() => Assert.Contains("admin@contoso.edu", Filas(cut)));
        // Other users are listed, but the signed-in user's own row is hidden for this role.
        Assert.DoesNotContain("gestor@contoso.edu", Filas(cut));
    }

    [Fact]
    public void UserTracking_ListaConectadosYPasaADesconectadosAlCerrarseElCircuito()
    {
        CrearUsuarioConRol("seguido@contoso.edu", new long[] { 1 });
        IniciarSesion("admin@contoso.edu");
        var cut = Abrir("/Perfilamiento/Usuario/UserTracking");
        // The first .col-xl-6 column lists connected users and the second lists disconnected ones.
        string Conectados() => cut.FindAll(".col-xl-6")[0].TextContent;
        string Desconectados() => cut.FindAll(".col-xl-6")[1].TextContent;
        Esperar(() => Assert.Contains("admin@contoso.edu", Conectados()));
        // A user with no circuit starts in the disconnected list.
        Assert.Contains("seguido@contoso.edu", Desconectados());

        var circuitos = Services.GetRequiredService<ICircuitUserService>();
        // Registering a session under another circuit id acts as a second browser. The open page
        // updates without being reopened.
        circuitos.ConectarUsuario("otro-circuito", new Authentication.UserSession { UserName = "seguido@contoso.edu", Role = "1", Ip = "::1" });
        Esperar(() => Assert.Contains("seguido@contoso.edu", Conectados()));
        Assert.DoesNotContain("seguido@contoso.edu", Desconectados());

        // Dropping that circuit moves the user back to the disconnected list.
        circuitos.DesconectarCircuito("otro-circuito");
        Esperar(() => Assert.Contains("seguido@contoso.edu", Desconectados()));
        Assert.DoesNotContain("seguido@contoso.edu", Conectados());
    }
}
