/*
 * Renders a live user-tracking page: users who hold an open Blazor circuit, and registered users
 * who hold none, drawn by hand in BuildRenderTree. OnInitialized casts the injected circuit
 * handler to read this circuit's id and subscribes to the circuit user service's connect and
 * disconnect events; Dispose removes both subscriptions. Data is loaded after the first render by
 * LoadUsuarios, which snapshots the circuits, fetches registered users and roles, then clears
 * _isLoading. Until that happens, the render shows just a loading component. Each connect or
 * disconnect event reruns LoadUsuarios on the component's dispatcher and shows a toast.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;
using PritaTec.Web.Helpers;
using PritaTec.Web.Services;
using PritaTec.Web.Shared;

namespace PritaTec.Web.Pages.Perfilamiento;

[PageInfo("", true, id_modulo = "3")]
[Route("/Perfilamiento/Usuario/UserTracking")]
public class UserTracking : ComponentBase, IDisposable
{
    #region Propiedades, atributos
    [Inject]
    private ILogger<UserTracking> _logger { get; set; }
    [Inject]
    private IRolService _rolService { get; set; }
    [Inject]
    private IUserService _usuarioService { get; set; }
    [Inject]
    private Microsoft.AspNetCore.Components.Server.Circuits.CircuitHandler BlazorCircuitHandler { get; set; }
    [Inject]
    private ICircuitUserService UserService { get; set; }

    [Inject]
    private IEncryptService _encryptService { get; set; }

    [Inject]
    private IConfiguration _config { get; set; }

    [Inject]
    private IAuditoriaService _auditoriaService { get; set; }

    [Inject]
    private AuthenticationService _authenticationService { get; set; }

    [Inject]
    private AuthenticationStateProvider _authStateProvider { get; set; }

    [Inject]
    private NavigationManager _navigationManager { get; set; }

    [Inject]
    private IJSRuntime _jsRuntime { get; set; }

    /// <summary>
    /// BuildRenderTree reads userSession.UserName once loading ends, so an ancestor must cascade a
    /// non-null session or rendering throws NullReferenceException.
    /// </summary>
    [CascadingParameter]
    protected UserSession userSession { get; set; }

    /// <summary>
    /// Starts true so the first render emits only the loading component and never touches the lists
    /// below, which are still null until LoadUsuarios assigns them.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// Set in OnInitialized to "ID : " followed by this component's circuit id, and shown beside
    /// the current user's name.
    /// </summary>
    public string MyCircuitMessage = "";
    public string UserRemovedMessage = "";

    /// <summary>
    /// Snapshot of UserService.Circuits as key/CircuitUser pairs; its Count is the "Conexiones
    /// abiertas" figure and a pair's Key is what the "Id" line shows.
    /// </summary>
    private List<KeyValuePair<string, CircuitUser>> usuarios;
    private IEnumerable<Usuario> usuariosRegistrados;
    /// <summary>
    /// After LoadUsuarios this holds one entry per distinct Ip and UserName pair, sorted by user
    /// name.
    /// </summary>
    private IEnumerable<UserSession> usuariosConectados;
    /// <summary>
    /// Registered users whose login matches no circuit's user name, with the numeric role id kept
    /// as a string so it parses like a connected user's Role.
    /// </summary>
    private IEnumerable<UserSession> usuariosDesconectados;
    private IEnumerable<Rol> roles;
    private CircuitHandlerService handler;
    #endregion

    #region Vista
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Emitted before the loading check, so the style block is present in both the loading and
        // loaded states.
        builder.AddMarkupContent(0, "<style>\r\n    .boxscroll {\r\n        height: auto !important;\r\n        max-height: 510px !important;\r\n        overflow: auto !important;\r\n    }\r\n\r\n    .table tr:nth-of-type(2n) {\r\n        background: #ffffff !important;\r\n    }\r\n</style>");

        if (_isLoading)
        {
            builder.OpenComponent<_Loading>(1);
            builder.CloseComponent();
            return;
        }

        // Sequence numbers are fixed literals per call site, and Blazor's diff relies on them
        // staying constant. Gaps are allowed, but a new call must not reuse a number from another
        // site.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card");

        builder.OpenComponent<HeaderFirma>(6);
        builder.AddAttribute(7, "ruta_volver", "/Perfilamiento/Usuarios");
        builder.AddAttribute(8, "titulo", "User Tracking");
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "row p-3");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col-sm-12");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "page-title-box");
        builder.OpenElement(16, "h4");
        builder.AddAttribute(17, "class", "page-title");
        builder.AddMarkupContent(18, "<b>Usuario actual:</b> ");
        builder.AddContent(19, userSession.UserName);
        builder.AddContent(20, " - ");
        builder.AddContent(21, MyCircuitMessage);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "row p-3");

        // Usuarios conectados
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "col-xl-6");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "card");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "card-body");
        builder.OpenElement(31, "h5");
        builder.AddAttribute(32, "class", "header-title pb-3 mt-0");
        builder.AddContent(33, "Usuarios Conectados: ");
        // Count(), Any() and foreach each re-enumerate this sequence, which re-runs the deferred
        // OrderBy over the grouped list every time.
        builder.AddContent(34, usuariosConectados.Count());
        builder.CloseElement();
        builder.OpenElement(36, "h5");
        builder.AddAttribute(37, "class", "header-title pb-3 mt-0");
        builder.AddContent(38, "Conexiones abiertas: ");
        // Counts every circuit, not every user. A user with two tabs from the same IP adds 1 to
        // "Usuarios Conectados" but 2 here.
        builder.AddContent(39, usuarios.Count);
        builder.CloseElement();
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "table-responsive boxscroll");
        builder.AddAttribute(43, "style", "overflow: hidden; outline: none;");
        builder.AddAttribute(44, "tabindex", "5000");
        builder.OpenElement(45, "table");
        builder.AddAttribute(46, "class", "table mb-0");
        builder.OpenElement(47, "tbody");

        // The empty-list message is placed directly inside tbody as a paragraph rather than as a
        // table row.
        if (!usuariosConectados.Any())
        {
            builder.AddMarkupContent(48, "<p>No hay servidores conectados</p>");
        }

        foreach (var usuario in usuariosConectados)
        {
            builder.OpenElement(49, "tr");
            builder.OpenElement(50, "td");
            builder.AddAttribute(51, "class", "border-top-0");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "media");
            builder.AddMarkupContent(54, "<img src=\"assetsMainSite/images/userIcon.png\" style=\"width:10%\" alt class=\"thumb-md rounded-circle\">");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "media-body ml-2");
            builder.AddAttribute(57, "style", "overflow:auto");

            builder.OpenElement(58, "p");
            builder.AddAttribute(59, "class", "mb-0");
            builder.AddContent(60, usuario.UserName);
            builder.AddMarkupContent(61, "<br>");
            builder.OpenElement(62, "span");
            builder.AddAttribute(63, "class", "font-12 text-muted");
            builder.AddMarkupContent(64, "<b>Id: </b>");
            // Shows the key of the first circuit whose user name matches. A user with several
            // circuits shows one key only, and a user listed under two IPs shows that same key in
            // both rows.
            builder.AddContent(65, usuarios.FirstOrDefault(u => u.Value.usuario.UserName == usuario.UserName).Key);
            builder.CloseElement();
            builder.AddMarkupContent(66, "<br>");
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "font-12 text-muted");
            builder.AddMarkupContent(69, "<b>Ip: </b>");
            builder.AddContent(70, usuario.Ip);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(72, "span");
            builder.AddAttribute(73, "class", "font-12 text-muted");
            builder.AddMarkupContent(74, "<b>Rol: </b>");
            // long.Parse throws FormatException when Role is not numeric. When no role has that
            // id, the null-conditional leaves the text empty.
            builder.AddContent(75, roles.FirstOrDefault(r => r.id_rol == long.Parse(usuario.Role))?.nombre_rol);
            builder.CloseElement();
            builder.AddMarkupContent(76, "<br>");
            builder.OpenElement(77, "span");
            builder.AddAttribute(78, "class", "font-12 text-muted");
            builder.AddMarkupContent(79, "<b>Conexiones: </b>");
            // Counts by user name across all IPs. If a user is connected from IP A and IP B, both
            // of that user's rows show the same total, for example 3.
            builder.AddContent(80, usuarios.Count(u => u.Value.usuario.UserName == usuario.UserName));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Usuarios desconectados
        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "col-xl-6");
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "card");
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "card-body");
        builder.OpenElement(88, "h5");
        builder.AddAttribute(89, "class", "header-title pb-3 mt-0");
        builder.AddContent(90, "Usuarios Desconectados: ");
        // This sequence is an unmaterialized Where/Select, so each Count, Any and foreach
        // re-evaluates it against usuariosRegistrados and the current usuarios field.
        builder.AddContent(91, usuariosDesconectados.Count());
        builder.CloseElement();
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "table-responsive boxscroll");
        builder.AddAttribute(95, "style", "overflow: hidden; outline: none;");
        builder.AddAttribute(96, "tabindex", "5000");
        builder.OpenElement(97, "table");
        builder.AddAttribute(98, "class", "table mb-0");
        builder.OpenElement(99, "tbody");

        if (!usuariosDesconectados.Any())
        {
            builder.AddMarkupContent(100, "<p>No hay servidores desconectados</p>");
        }

        foreach (var usuario in usuariosDesconectados)
        {
            builder.OpenElement(101, "tr");
            builder.OpenElement(102, "td");
            builder.AddAttribute(103, "class", "border-top-0");
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "media");
            builder.AddMarkupContent(106, "<img src=\"assetsMainSite/images/desconecteduser.png\" style=\"width:10%\" alt class=\"thumb-md rounded-circle\">");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "media-body ml-2");
            builder.AddAttribute(109, "style", "overflow:auto");
            builder.OpenElement(110, "p");
            builder.AddAttribute(111, "class", "mb-0");
            builder.AddContent(112, usuario.UserName);
            builder.CloseElement();
            builder.OpenElement(114, "span");
            builder.AddAttribute(115, "class", "font-12 text-muted");
            builder.AddMarkupContent(116, "<b>Rol: </b>");
            // Role here comes from id_rol.ToString() in LoadUsuarios, so the parse round-trips to
            // the same id.
            builder.AddContent(117, roles.FirstOrDefault(r => r.id_rol == long.Parse(usuario.Role))?.nombre_rol);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion

    #region Metodos
    /// <summary>
    /// The subscriptions made here can fire before the first LoadUsuarios has run, and they stay
    /// active until Dispose removes them.
    /// </summary>
    protected override void OnInitialized()
    {
        handler = (CircuitHandlerService)BlazorCircuitHandler;
        MyCircuitMessage = "ID : " + handler.CircuitId;

        UserService.UserDisconnected += UserService_UserDisconnected;
        UserService.UserConnected += UserService_UserConnected;
    }

    /// <summary>
    /// Loading only on the first render means the initial markup is the loading component. Any
    /// failure is logged and reported through a SweetAlert dialog, which uses JS interop available
    /// after render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                await LoadUsuarios();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al consultar información de UserTracking");
            await _jsRuntime.SweetAlertUsual("Error", "Error al consultar información", Helpers.IJSRuntimeExtension.TipoMensajeSweetAlert.error);
        }
    }

    private async Task LoadUsuarios()
    {
        // Clearing and re-rendering here makes the loading component show again during reloads
        // triggered by connect or disconnect events.
        _isLoading = true;
        StateHasChanged();
        // ToList copies the circuits at this moment, so circuits added or removed later do not
        // change the lists built below until the next load.
        usuarios = UserService.Circuits.ToList();
        usuariosRegistrados = await _usuarioService.getUsuarios();   
        usuariosConectados = usuarios.Select(x => x.Value.usuario);
        // Example: registered users ana and luis, with circuits held only by ana, yields a single
        // entry for luis. The lambda reads the usuarios field each time this is enumerated.
        usuariosDesconectados = usuariosRegistrados.Where(ur => !usuarios.Any(uc => uc.Value.usuario.UserName == ur.usuario)).Select(x => new UserSession
        {
            UserName = x.usuario,
            Role = x.id_rol.ToString()
        });
        // Example: ana with two circuits from IP A and one from IP B becomes two rows, one per IP;
        // ToList fixes the grouped result.
        usuariosConectados = usuariosConectados
                            .GroupBy(x => new {
                                                Ip = x.Ip, 
                                                UserName = x.UserName
                                              }).Select(g => g.First()).ToList();

        // OrderBy is deferred, so the sort runs each time the render enumerates this sequence.
        usuariosConectados = usuariosConectados.OrderBy(x => x.UserName);

        // Roles are fetched on every load, before _isLoading is cleared, because both lists look
        // up role names in them.
        roles = await _rolService.getRoles();

        _isLoading = false;
        StateHasChanged();
    }
   
    /// <summary>
    /// async void is required by the event signature. The catch logs and shows an exception
    /// that would otherwise escape a method nobody awaits. InvokeAsync runs the reload on this
    /// component's dispatcher instead of the thread raising the event.
    /// </summary>
    private async void UserService_UserConnected(object sender, UserEventArgs e)
    {
        try
        {
            // InvokeAsync marshals the reload onto the renderer's dispatcher, which
            // StateHasChanged inside LoadUsuarios requires.
            await InvokeAsync(LoadUsuarios);
            // Calls a page-level JS function named successToastr. It runs after the reload, so the
            // toast appears once the lists are already updated.
            await _jsRuntime.InvokeVoidAsync("successToastr", $"El usuario {e.usuario.UserName} se ha conectado");
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al consultar información de UserTracking");
            await _jsRuntime.SweetAlertUsual("Error", "Error al consultar información", Helpers.IJSRuntimeExtension.TipoMensajeSweetAlert.error);
        }
    }
    /// <summary>
    /// Mirrors the connect handler, with the same dispatcher marshaling and error path, but shows a
    /// warningToastr message for the user that left.
    /// </summary>
    private async void UserService_UserDisconnected(object sender, UserEventArgs e)
    {
        try
        {
            await InvokeAsync(LoadUsuarios);
            await _jsRuntime.InvokeVoidAsync("warningToastr", $"El usuario {e.usuario.UserName} se ha desconectado");
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al consultar información de UserTracking");
            await _jsRuntime.SweetAlertUsual("Error", "Error al consultar información", Helpers.IJSRuntimeExtension.TipoMensajeSweetAlert.error);
        }
    }

    /// <summary>
    /// Unsubscribing matters because the service's events hold delegates to this instance. Without
    /// it, a disposed page would stay referenced and keep trying to reload and call JS on every
    /// connect or disconnect.
    /// </summary>
    public void Dispose()
    {
        UserService.UserDisconnected -= UserService_UserDisconnected;
        UserService.UserConnected -= UserService_UserConnected;
    }


    #endregion
}
