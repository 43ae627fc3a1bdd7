/*
 * Renders the page shell around every routed page and checks the stored user session before any of
 * it appears. On first render, ValidarAutenticacionUsuario reads the session, ends it when it is
 * too old or the user is no longer active, and otherwise refreshes and saves it. The same method
 * registers this component with a JavaScript inactivity timer, which later calls back into Logout,
 * AlertaLogout or GetActualUserName. The shared session field feeds the header's user name and is
 * cascaded to NavMenu and the page content. Only after validation succeeds does _isLoading turn
 * false, so the header, body and footer render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Helpers;

namespace PritaTec.Web.Shared
{
    /// <summary>
    /// Page content arrives through LayoutComponentBase.Body and is shown only inside
    /// PageAuthorizationView. The component implements IDisposable so the JS interop reference can
    /// be released.
    /// </summary>
    public class MainLayout : LayoutComponentBase, IDisposable
    {
        [Inject] private ILogger<MainLayout> _logger { get; set; }
        [Inject] private IUserService _userService { get; set; }
        [Inject] private IEncryptService _encryptService { get; set; }
        [Inject] private IConfiguration _config { get; set; }
        [Inject] private IAuditoriaService _auditoriaService { get; set; }
        [Inject] private AuthenticationService _authenticationService { get; set; }
        [Inject] private AuthenticationStateProvider _authStateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }

        /// <summary>
        /// Added as a value-less attribute to every element built in code. The raw markup strings
        /// below carry the same token inline, so a change here must also be made in those strings.
        /// </summary>
        private const string ScopeAttribute = "b-ko73us42d9";

        /// <summary>
        /// Stays true until the session passes validation. While it is true, BuildRenderTree emits
        /// only the stylesheets, the page title and the spinner.
        /// </summary>
        private bool _isLoading = true;
        private string usuario = "";
        /// <summary>
        /// Starts as an empty session so the first render can read UserName before validation.
        /// ValidarAutenticacionUsuario then replaces it with the stored session.
        /// </summary>
        private UserSession session = new UserSession();
        /// <summary>
        /// Created only after a successful validation, so it is still null when validation fails or
        /// the component is disposed early.
        /// </summary>
        private DotNetObjectReference<MainLayout> referenciaComponente;

        /// <summary>
        /// Hand-written render tree. Sequence numbers are fixed literals so the diffing can match
        /// frames between renders. Every OpenElement and OpenComponent needs a matching Close call
        /// in the same branch.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The stylesheet links come first and are emitted on every render, so styling is in
            // place even while only the spinner shows.
            builder.AddMarkupContent(0,
                "<link href=\"assetsMainSite/fonts/inter/inter.css\" rel=\"stylesheet\" type=\"text/css\" b-ko73us42d9>\r\n" +
                "<link href=\"assetsMainSite/icons/phosphor/styles.min.css\" rel=\"stylesheet\" type=\"text/css\" b-ko73us42d9>\r\n" +
                "<link href=\"assetsMainSite/css/ltr/all.min.css\" id=\"stylesheet\" rel=\"stylesheet\" type=\"text/css\" b-ko73us42d9>\r\n" +
                "<link href=\"assetsMainSite/css/site.css\" id=\"stylesheet\" rel=\"stylesheet\" type=\"text/css\" b-ko73us42d9>\r\n");

            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(3, "Registro Asistencias Norvale");
            }));
            builder.CloseComponent();

            // Rendered unconditionally. Its overlay is hidden later from OnAfterRenderAsync
            // through the agregarClase call, not by this method.
            builder.OpenComponent<_LoadingSpinner>(4);
            builder.CloseComponent();

            // The whole visible layout depends on this flag. A render that happens while
            // validation is still pending shows only the spinner.
            if (!_isLoading)
            {
                // Cabecera
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "page-header page-header-dark text-white");
                // The attribute is added with no value so it matches the bare token written into
                // the raw markup.
                builder.AddAttribute(7, ScopeAttribute);

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "page-header-content container-boxed d-lg-flex");
                builder.AddAttribute(10, ScopeAttribute);

                builder.AddMarkupContent(11,
                    "<div class=\"d-flex mb-3 mt-3\" b-ko73us42d9><div class=\"navbar-brand flex-1 flex-lg-0\" b-ko73us42d9>" +
                    "<a href=\"/Home\" class=\"d-inline-flex align-items-center\" b-ko73us42d9>" +
                    "<img src=\"https://i.ibb.co/s9M9xyq/Smart-Logo-redes.png\" style=\"height:90px\" b-ko73us42d9></a></div></div>\r\n");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "collapse d-lg-block my-lg-auto ms-lg-auto show");
                builder.AddAttribute(14, "id", "page_header");
                builder.AddAttribute(15, ScopeAttribute);

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "d-inline-flex align-items-center mb-2 mb-lg-0");
                builder.AddAttribute(18, "id", "menu-top");
                builder.AddAttribute(19, ScopeAttribute);

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "dropdown ms-2");
                builder.AddAttribute(22, ScopeAttribute);

                builder.OpenElement(23, "ul");
                builder.AddAttribute(24, "class", "nav order-3 ms-lg-2");
                builder.AddAttribute(25, ScopeAttribute);

                // Usuario actual
                builder.OpenElement(26, "li");
                builder.AddAttribute(27, "class", "nav-item nav-item-dropdown-lg dropdown ms-lg-2 usuario-pc");
                builder.AddAttribute(28, ScopeAttribute);

                builder.OpenElement(29, "a");
                builder.AddAttribute(30, "href", "#");
                builder.AddAttribute(31, "class", "navbar-nav-link align-items-center rounded-pill p-1");
                builder.AddAttribute(32, "data-bs-toggle", "dropdown");
                builder.AddAttribute(33, ScopeAttribute);

                builder.AddMarkupContent(34,
                    "<div class=\"status-indicator-container\" b-ko73us42d9>" +
                    "<img style=\"height:30px\" src=\"https://i.ibb.co/6gTWzjY/Screenshot-1.png\" b-ko73us42d9></div>\r\n");

                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "style", "color:black");
                builder.AddAttribute(37, "class", "d-none d-lg-inline-block mx-lg-2");
                builder.AddAttribute(38, ScopeAttribute);
                // Before validation finishes this is the empty session's UserName. After
                // validation it is the stored user's name.
                builder.AddContent(39, session.UserName);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                // Menú de navegación
                builder.OpenElement(40, "li");
                builder.AddAttribute(41, "style", "display:flex; align-items: center");
                builder.AddAttribute(42, "class", "nav-item nav-item-dropdown-lg dropdown ms-lg-2");
                builder.AddAttribute(43, ScopeAttribute);

                builder.AddMarkupContent(44,
                    "<a href=\"#\" id=\"menu-drop\" target=\"_top\" style=\"color:black; background-color:white; border-color:white\" " +
                    "class=\"btn btn-light btn-icon w-32px h-32px rounded-pill\" data-bs-toggle=\"dropdown\" data-color-theme=\"dark\" b-ko73us42d9>" +
                    "<i class=\"ph-list\" b-ko73us42d9></i></a>\r\n");

                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "dropdown-menu dropdown-menu-end");
                builder.AddAttribute(47, ScopeAttribute);

                // Cascades the session to NavMenu so the menu can read the current user without
                // its own lookup.
                builder.OpenComponent<CascadingValue<UserSession>>(48);
                builder.AddAttribute(49, "Value", session);
                builder.AddAttribute(50, "ChildContent", (RenderFragment)(menuBuilder =>
                {
                    menuBuilder.OpenComponent<NavMenu>(51);
                    // NavMenu triggers CerrarSesion through this callback. Creating it with this
                    // as receiver means the layout re-renders after the logout handler runs.
                    menuBuilder.AddAttribute(52, "eventoCerrarSession", EventCallback.Factory.Create(this, CerrarSesion));
                    menuBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                // These eight closes unwind, in order, the dropdown-menu div, the navigation li,
                // the ul, the dropdown div, menu-top, page_header, the header content div and the
                // page-header div.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Contenido
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "page-content");
                builder.AddAttribute(55, ScopeAttribute);

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "content-wrapper");
                builder.AddAttribute(58, ScopeAttribute);

                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "content");
                builder.AddAttribute(61, ScopeAttribute);

                // A second cascading value of the same session, wrapping the routed page so pages
                // and the authorization view receive it.
                builder.OpenComponent<CascadingValue<UserSession>>(62);
                builder.AddAttribute(63, "Value", session);
                builder.AddAttribute(64, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    // The page Body goes into the Authorize fragment, and _Page403 goes into
                    // NotAuthorize. PageAuthorizationView picks which one to show.
                    contentBuilder.OpenComponent<PageAuthorizationView>(65);
                    contentBuilder.AddAttribute(66, "Authorize", (RenderFragment)(authorizedBuilder =>
                    {
                        authorizedBuilder.AddContent(67, Body);
                    }));
                    contentBuilder.AddAttribute(68, "NotAuthorize", (RenderFragment)(forbiddenBuilder =>
                    {
                        forbiddenBuilder.OpenComponent<_Page403>(69);
                        forbiddenBuilder.CloseComponent();
                    }));
                    contentBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Pie de página
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "navbar navbar-sm navbar-footer border-top px-lg-0");
                builder.AddAttribute(72, ScopeAttribute);

                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "container-fluid container-boxed");
                builder.AddAttribute(75, ScopeAttribute);

                builder.OpenElement(76, "span");
                builder.AddAttribute(77, ScopeAttribute);
                builder.AddContent(78, "© ");
                // Read at render time, so the year changes only when the layout re-renders.
                builder.AddContent(79, DateTime.Now.Year);
                builder.AddContent(80, " Norvale");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// All session checks and script loading run once, on the first render, because JS interop
        /// is available only after render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

            try
            {
                if (firstRender)
                {
                    var sesionValida = await ValidarAutenticacionUsuario();
                    if (!sesionValida)
                    {
                        // A failed check has already started a full reload to "/". _isLoading
                        // stays true and no scripts are loaded.
                        return;
                    }

                    _isLoading = false;
                    // Forces a re-render so the header, body and footer markup exists before the
                    // scripts below run against it.
                    StateHasChanged();

                    // The scripts load one after another, each awaited, so a later script can rely
                    // on the ones before it. app.js is last.
                    await _jsRuntime.InvokeVoidAsync("loadScript", "../assetsMainSite/js/bootstrap/bootstrap.bundle.min.js");
                    await _jsRuntime.InvokeVoidAsync("loadScript", "../assetsMainSite/js/vendor/ui/fab.min.js");
                    await _jsRuntime.InvokeVoidAsync("loadScript", "../assetsMainSite/js/vendor/visualization/d3/d3.min.js");
                    await _jsRuntime.InvokeVoidAsync("loadScript", "../assetsMainSite/js/vendor/visualization/d3/d3_tooltip.js");
                    await _jsRuntime.InvokeVoidAsync("loadScript", "../assetsMainSite/js/app.js");
                    // Runs only after every script has loaded. A failure in any earlier await
                    // skips this step and jumps to the catch block.
                    await _jsRuntime.InvokeVoidAsync("agregarClase", ".loaderOverlay", "inactive");
                }

            }
            catch (Exception ex)
            {
                // Covers failures from validation, from the re-render and from any script load.
                // The user sees a generic error alert instead of the exception.
                _logger.LogError(ex, "Error al cargar Site Template");
                await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
            }

        }

        /// <summary>
        /// Returns true only when a session exists, is not expired and belongs to an active user.
        /// Each failure path writes a logout audit record (except when there is no session), clears
        /// the session, and reloads "/".
        /// </summary>
        private async Task<bool> ValidarAutenticacionUsuario()
        {


            session = await _authenticationService.getActualSession();

            if (session == null)
            {
                // forceLoad true makes the browser reload the page instead of routing inside the
                // app. The pending check is abandoned.
                _navigationManager.NavigateTo("/", true);
                return false;
            }

            // Fetched once and reused for every audit record below and for the refreshed session.
            var ipAddress = await _jsRuntime.GetIpAddress();


            //VALIDA EXPIRACIÓN POR MAS DE DOS DIAS SIN INGRESAR
   
            if ((DateTime.Now - session.last_login.GetValueOrDefault()).TotalDays > 2)
            {
                // Example: a last login 2.5 days ago gives 2.5 > 2 and ends the session. Exactly
                // 48 hours does not. A missing last_login becomes DateTime.MinValue, so it always
                // ends the session. This check runs whether or not RememberMe is set.
                await _userService.registrarAuditoriaCierreSesion(session.id_auditoria_login, session.UserName, ipAddress, "La sesión se vence ya que han han pasado más de 2 días desde último login " +   session.last_login.GetValueOrDefault().ToString());
                await _authenticationService.LimpiarSesion();

                _navigationManager.NavigateTo("/", true);
                return false;
            }

            //SE VALIDA EL ESTADO DEL USUARIO INACTIVO
            var usuario = await _userService.getUsuarioByUser(session.UserName);
            // Any estado other than 1, or a user name with no matching row, ends the session.
            if (usuario?.estado != 1)
            {
                // Reached when the lookup returns null or estado is not 1. In both cases usuario
                // is unusable, which keeps the later read of id_rol from running on a null user.
                await _userService.registrarAuditoriaCierreSesion(session.id_auditoria_login, session.UserName, ipAddress, "La sesión se vence ya se ha inactivado el usuario");
                await _authenticationService.LimpiarSesion();

                _navigationManager.NavigateTo("/", true);
                return false;
            }



            // VALIDA EXPIRACIÓN DE 30 MINUTOS
            if (session.RememberMe == false)
            {
                // Only sessions that are not remembered get this window. Example: a last login 31
                // minutes ago gives 31 > 30 and ends the session. A last login 20 minutes ago
                // passes and is refreshed below.
                if ((DateTime.Now - session.last_login.GetValueOrDefault()).TotalMinutes > 30)
                {
                    await _userService.registrarAuditoriaCierreSesion(session.id_auditoria_login, session.UserName, ipAddress, "La sesión se vence ya que han han pasado más de 30 minutos y no se tenía activiado el RememberMe desde último login " + session.last_login.GetValueOrDefault().ToString());
                    await _authenticationService.LimpiarSesion();
                    _navigationManager.NavigateTo("/", true);
                    return false;
                }
            }

            //SE ACTUALIZA LA SESIÓN

            session.Ip = ipAddress;
            // The timestamp is reset on each successful validation. Both expiry windows are
            // therefore measured from the last time the layout first rendered, not from the
            // original sign-in.
            session.last_login = DateTime.Now;
            // The role is copied from the database user on each validation, so a role change takes
            // effect the next time the layout loads.
            session.Role = usuario.id_rol.ToString();
            // Saves the refreshed IP, timestamp and role so later getActualSession calls see them.
            await _authenticationService.updateActualSession(session);

            //SE ACTIVA EL CONTROL DE SESIÓN
            _authenticationService.conectarCircuito(session);

            // Assigns the field, not the local usuario declared above in this method.
            this.usuario = session.UserName;

            referenciaComponente = DotNetObjectReference.Create(this);
            // Hands the JS timer a reference to this component. This lets the script call the
            // JSInvokable methods below; the reference stays alive until Dispose.
            await _jsRuntime.InitializeInactivityTimer(referenciaComponente);

            return true;
        }
        /// <summary>
        /// Errors are logged. If the IP lookup or the audit write fails, the session is still
        /// cleared and the user is sent to the start page.
        /// </summary>
        private async Task CerrarSesion()
        {
            try
            {
                string ipAddress = await _jsRuntime.GetIpAddress();
                // Uses the audit login id kept in the session, so the close record is tied to the
                // matching login record.
                await _userService.registrarAuditoriaCierreSesion(session.id_auditoria_login, session.UserName, ipAddress, "Cierre de sesión manual");
                await _authenticationService.LimpiarSesion();

                _navigationManager.NavigateTo("/", true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error al cerrar sesión");
                await _authenticationService.LimpiarSesion();
                _navigationManager.NavigateTo("/", true);
            }
        }


        /// <summary>
        /// Called from JavaScript through referenciaComponente. It re-reads the stored session, and
        /// if the session is already gone it does nothing.
        /// </summary>
        [JSInvokable]
        public async Task Logout()
        {
            // Reads the current stored session instead of the field, so a session already cleared
            // elsewhere stops the logout here.
            var session = await _authenticationService.getActualSession();
            if (session == null)
            {
                return;
            }
            string ipAddress = await _jsRuntime.GetIpAddress();
            await _userService.registrarAuditoriaCierreSesion(session.id_auditoria_login, session.UserName, ipAddress, "Cierre de la sesión por inactividad");

            await _authenticationService.LimpiarSesion();
            _navigationManager.NavigateTo("/", true);
            // The inactivity toast is requested after the navigation call has been issued.
            await _jsRuntime.InvokeVoidAsync("warningToastr", "Tu sesión ha sido cerrada debido a inactividad");
        }

        /// <summary>
        /// Called from JavaScript to warn the user before the inactivity logout. It shows nothing
        /// when no session is stored.
        /// </summary>
        [JSInvokable]
        public async Task AlertaLogout()
        {
            var session = await _authenticationService.getActualSession();
            if (session == null)
            {
                return;
            }

            await _jsRuntime.InvokeVoidAsync("warningToastr", "Tu sesión caducará en 3 minutos por inactividad");
        }


        /// <summary>
        /// Lets JavaScript ask for the current user name. The result is an empty string when no
        /// session is stored.
        /// </summary>
        [JSInvokable]
        public async Task<string> GetActualUserName()
        {
            var session = await _authenticationService.getActualSession();
            if (session == null)
            {
                return "";

            }
            return session.UserName;

        }

        /// <summary>
        /// Releases the reference that the JS inactivity timer holds to this component.
        /// </summary>
        public void Dispose()
        {
            // The null-conditional handles layouts whose validation failed before the reference
            // was created.
            referenciaComponente?.Dispose();
        }
    }
}
