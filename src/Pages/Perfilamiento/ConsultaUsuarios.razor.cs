/*
 * Renders a Blazor page that lists system users in a Radzen grid, with inline adding, inline
 * editing, and filtering by state and role. The render tree is built by hand in BuildRenderTree.
 * After the first render, LoadData fetches roles and users in parallel, collects the area
 * suggestions and sorts users by addition date. The usuarioToInsert and usuarioToUpdate fields
 * mark the row being worked on and disable the add button. InsertRow or EditRow open a row,
 * SaveRow validates it and hands it to the grid, and the grid's RowCreate or RowUpdate handlers
 * persist it through the user service and reload. CancelEdit clears both markers and restores an
 * edited row from the JSON snapshot taken by EditRow.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Radzen;
using Radzen.Blazor;
using PritaTec.Model.Models;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Model.Response;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;
using PritaTec.Web.Helpers;
using PritaTec.Web.Shared;
using PritaTec.Web.Utilidades;
using System.Linq.Expressions;
using static PritaTec.Web.Helpers.IJSRuntimeExtension;

namespace PritaTec.Web.Pages.Perfilamiento
{
    /// <summary>
    /// The page answers at /Perfilamiento/Usuarios. The header's back link and the User Tracking
    /// button point to other routes under /Perfilamiento.
    /// </summary>
    [PageInfo("", true, id_modulo = "3")]
    [Route("/Perfilamiento/Usuarios")]
    public class ConsultaUsuarios : ComponentBase
    {
        #region ViewModelVariables
        /// <summary>
        /// objeto de tipo RadzenDataGrid para controlar la grilla de datos y obtener datos de la misma
        /// </summary>
        RadzenDataGrid<Usuario>? usuariosGrid;
        /// <summary>
        /// Objeto que contendrá la información de los roles parametrizados en el sistema
        /// </summary>
        IEnumerable<Rol> roles;
        /// <summary>
        /// Objeto que contendrá la lista de los usuarios del sistema
        /// </summary>
        IEnumerable<Usuario> usuarios;

        /// <summary>
        /// Objeto que será asignado con la información para insertar un nuevo usuario
        /// </summary>
        private Usuario? usuarioToInsert;

        /// <summary>
        /// Objeto que será asignado con la información para actualizar el usuario en cuestión
        /// </summary>
        private Usuario? usuarioToUpdate;

        /// <summary>
        /// Fila en edición y sus valores al entrar en edición, que CancelEdit le devuelve
        /// </summary>
        private (Usuario fila, string valores) usuarioOriginal;

        /// <summary>
        /// Objeto con las áreas registradas en los usuarios del sistema
        /// </summary>
        List<string> areas = new List<string>();
        #endregion

        #region MainVariables
        /// <summary>
        /// Selected state ids for the Estado column filter; null means the column has no filter
        /// value. The element type is long? to match Usuario.estado, which the edit dropdown binds
        /// as long?.
        /// </summary>
        private IEnumerable<long?>? selectedEstadoIds = null;
        /// <summary>
        /// Shared list of states from Estado.estados, used as data for both the filter dropdown and
        /// the edit dropdown of the Estado column.
        /// </summary>
        IEnumerable<Estado> estados = Estado.estados;
        /// <summary>
        /// Selected role ids for the Rol column filter, non-nullable to match id_rol.
        /// OnselectedRolIdsChange turns an emptied selection back into null.
        /// </summary>
        private IEnumerable<long>? selectedRolIds = null;
        #endregion

        #region InyeccionDependencias
        /// <summary>
        /// Inyección de dependencias para hacer uso de los logs de la aplicación
        /// </summary>
        [Inject]
        ILogger<ConsultaUsuarios> _logger { get; set; }
        /// <summary>
        /// Inyección de dependencias para hacer uso de los servicios concernientes a los usuarios del sistema
        /// </summary>
        [Inject]
        IUserService _userService { get; set; }
        /// <summary>
        /// Inyección de dependencias para hacer uso de los servicios concernientes a los roles del sistema
        /// </summary>
        [Inject]
        IRolService _rolService { get; set; }
        /// <summary>
        /// Inyección de dependencias para hacer uso de los servicios concernientes a encriptación e integridad
        /// </summary>
        [Inject]
        IEncryptService _encryptService { get; set; }
        /// <summary>
        /// Inyección de dependencias para hacer uso de la configuración del sistema
        /// </summary>
        [Inject]
        IConfiguration _config { get; set; }
        /// <summary>
        /// Inyección de dependencias para hacer uso de los servicios de auditoria
        /// </summary>
        [Inject]
        IAuditoriaService _auditoriaService { get; set; }
        /// <summary>
        /// Inyección de dependencias para hacer uso de los servicios de autenticación
        /// </summary>
        [Inject]
        AuthenticationService _authenticationService { get; set; }
        /// <summary>
        /// Inyección de dependencias para hacer uso de los servicios de autenticación
        /// </summary>
        [Inject]
        AuthenticationStateProvider _authStateProvider { get; set; }
        /// <summary>
        /// Inyección de dependencias para permitir la navegación del navegador
        /// </summary>
        [Inject]
        NavigationManager _navigationManager { get; set; }
        /// <summary>
        /// Inyección de dependencias para permitir el uso de funcionalidades. ver la documentación de microsoft: https://learn.microsoft.com/en-us/dotnet/api/microsoft.jsinterop.ijsruntime?view=aspnetcore-5.0
        /// </summary>
        [Inject] IJSRuntime _jsRuntime { get; set; }
        /// <summary>
        /// Permite verificar las sesiones abiertas
        /// </summary>
        [CascadingParameter] protected UserSession session { get; set; }
        /// <summary>
        /// parámetro que indica si el contenido de la página está cargando su información
        /// </summary>
        private bool _isLoading = true;
        #endregion
        #region MethodViews
        /// <summary>
        /// Construye el contenido de la página: encabezado, botones y grilla de usuarios
        /// </summary>
        /// <param name="builder">Constructor del árbol de renderizado</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literal constants because Blazor's diff matches frames by them
            // between renders, so each position keeps its own number. Gaps in the numbering are
            // harmless. The structure is a row div holding a card div, which holds the header and
            // the card body with the buttons and the grid.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card");

            // HeaderFirma gets the back route and the page title as parameters.
            builder.OpenComponent<HeaderFirma>(4);
            builder.AddAttribute(5, "ruta_volver", "/Perfilamiento");
            builder.AddAttribute(6, "titulo", "Usuarios");
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-body");

            // Button that starts inserting a new row through InsertRow.
            builder.OpenComponent<RadzenButton>(10);
            builder.AddAttribute(11, "ButtonStyle", ButtonStyle.Success);
            builder.AddAttribute(12, "Icon", "add_circle_outline");
            builder.AddAttribute(13, "class", "mt-2 mb-4");
            builder.AddAttribute(14, "Text", "Agregar nuevo usuario");
            builder.AddAttribute(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, InsertRow));
            // Disabled while either marker is set, so only one row at a time can be inserted or
            // edited. This matches the grid's Single edit mode.
            builder.AddAttribute(16, "Disabled", usuarioToInsert != null || usuarioToUpdate != null);
            builder.CloseComponent();

            // Plain HTML button, not a Radzen one, that only navigates to the user tracking route.
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "btn btn-info float-right");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigationManager.NavigateTo("/Perfilamiento/Usuario/UserTracking")));
            builder.AddContent(21, "User Tracking");
            builder.CloseElement();

            // The grid is a RadzenDataGridApp<Usuario>. Its reference is captured at the end of
            // this block into usuariosGrid, which EditRow, SaveRow, CancelEdit and InsertRow call
            // into.
            builder.OpenComponent<RadzenDataGridApp<Usuario>>(23);
            builder.AddAttribute(24, "AllowVirtualization", false);
            // usuarios stays null until LoadData finishes. Until then IsLoading is true, so the
            // grid shows its loading state.
            builder.AddAttribute(25, "Data", usuarios);
            builder.AddAttribute(26, "IsLoading", _isLoading);
            builder.AddAttribute(27, "EditMode", DataGridEditMode.Single);
            // After SaveRow calls usuariosGrid.UpdateRow, Radzen raises RowCreate for a row added
            // with InsertRow and RowUpdate for an existing row.
            builder.AddAttribute(28, "RowUpdate", EventCallback.Factory.Create<Usuario>(this, OnUpdateRow));
            builder.AddAttribute(29, "RowCreate", EventCallback.Factory.Create<Usuario>(this, OnCreateRow));
            // Sorting, paging and filtering all run Reset, which clears both markers so the add
            // button is enabled again.
            builder.AddAttribute(30, "Sort", EventCallback.Factory.Create<DataGridColumnSortEventArgs<Usuario>>(this, Reset));
            builder.AddAttribute(31, "Page", EventCallback.Factory.Create<PagerEventArgs>(this, Reset));
            builder.AddAttribute(32, "Filter", EventCallback.Factory.Create<DataGridColumnFilterEventArgs<Usuario>>(this, Reset));
            builder.AddAttribute(33, "Columns", (RenderFragment)(columnas =>
            {
                //COLUMNA DE ACCIONES
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(34);
                // The actions column stays frozen at the left and has no sort or filter.
                columnas.AddAttribute(35, "Frozen", true);
                columnas.AddAttribute(36, "Filterable", false);
                columnas.AddAttribute(37, "Sortable", false);
                columnas.AddAttribute(38, "TextAlign", TextAlign.Center);
                columnas.AddAttribute(39, "Width", "90px");
                columnas.AddAttribute(40, "Template", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.OpenComponent<RadzenButton>(41);
                    celda.AddAttribute(42, "Icon", "edit");
                    celda.AddAttribute(43, "ButtonStyle", ButtonStyle.Light);
                    celda.AddAttribute(44, "Variant", Variant.Flat);
                    celda.AddAttribute(45, "Size", ButtonSize.Medium);
                    // The edit button passes its own row to EditRow, which snapshots the row
                    // before the grid opens it for editing.
                    celda.AddAttribute(46, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => EditRow(usuario)));
                    // Stops the click from bubbling up to the row element, so only the button
                    // reacts to it.
                    celda.AddEventStopPropagationAttribute(47, "onclick", true);
                    celda.CloseComponent();
                }));
                // While a row is in edit mode, this cell shows save (check) and cancel (close)
                // buttons instead of the edit button.
                columnas.AddAttribute(48, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.OpenComponent<RadzenButton>(49);
                    celda.AddAttribute(50, "Icon", "check");
                    celda.AddAttribute(51, "ButtonStyle", ButtonStyle.Success);
                    celda.AddAttribute(52, "Variant", Variant.Flat);
                    celda.AddAttribute(53, "Size", ButtonSize.Medium);
                    // Save goes through SaveRow, which validates first and only then lets the grid
                    // commit the row.
                    celda.AddAttribute(54, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => SaveRow(usuario)));
                    celda.CloseComponent();
                    celda.AddMarkupContent(55, " ");
                    celda.OpenComponent<RadzenButton>(56);
                    celda.AddAttribute(57, "Icon", "close");
                    celda.AddAttribute(58, "ButtonStyle", ButtonStyle.Light);
                    celda.AddAttribute(59, "Variant", Variant.Flat);
                    celda.AddAttribute(60, "Size", ButtonSize.Medium);
                    celda.AddAttribute(61, "class", "my-1 ms-1");
                    // Cancel goes through CancelEdit, which also restores the row's values from
                    // the snapshot.
                    celda.AddAttribute(62, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => CancelEdit(usuario)));
                    celda.CloseComponent();
                }));
                columnas.CloseComponent();

                //FECHA DE ADICIÓN
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(64);
                // The addition date is shown but not editable; in edit mode the cell only shows a
                // dash.
                columnas.AddAttribute(65, "Property", "fecha_adicion");
                columnas.AddAttribute(66, "Title", "Fecha de Adición");
                columnas.AddAttribute(67, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.OpenElement(68, "div");
                    celda.AddAttribute(69, "style", "text-align:center");
                    celda.AddContent(70, "-");
                    celda.CloseElement();
                }));
                columnas.CloseComponent();

                //ESTADO
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(72);
                columnas.AddAttribute(73, "Property", "estado");
                columnas.AddAttribute(74, "Title", "Estado");
                // With a collection type, a collection FilterValue and the Contains operator, the
                // grid keeps rows whose estado is one of the selected ids, OR-combined. For
                // example, a selection of {1, 2} keeps rows whose estado is 1 or 2.
                columnas.AddAttribute(75, "Type", typeof(IEnumerable<long?>));
                columnas.AddAttribute(76, "FilterValue", selectedEstadoIds);
                columnas.AddAttribute(77, "FilterOperator", FilterOperator.Contains);
                columnas.AddAttribute(78, "LogicalFilterOperator", LogicalFilterOperator.Or);
                columnas.AddAttribute(79, "FilterTemplate", new RenderFragment<RadzenDataGridColumn<Usuario>>(context => celda =>
                {
                    // Multi-select dropdown whose values are id_estado and whose labels are
                    // descripcion from the shared state list.
                    celda.OpenComponent<RadzenDropDown<IEnumerable<long?>>>(80);
                    celda.AddAttribute(81, "SelectedItemsText", "item(s) selecionado(s)");
                    celda.AddAttribute(82, "SelectAllText", "Seleccionar todos");
                    celda.AddAttribute(83, "Style", "width:100%;");
                    // The Change handler turns an emptied selection into null, so clearing every
                    // option removes the filter instead of matching nothing.
                    celda.AddAttribute(84, "Change", EventCallback.Factory.Create<object>(this, OnselectedEstadoIdsChange));
                    celda.AddAttribute(85, "Data", estados);
                    celda.AddAttribute(86, "AllowClear", true);
                    celda.AddAttribute(87, "ValueProperty", "id_estado");
                    celda.AddAttribute(88, "TextProperty", "descripcion");
                    celda.AddAttribute(89, "Multiple", true);
                    celda.AddAttribute(90, "Value", selectedEstadoIds);
                    celda.AddAttribute(91, "ValueChanged", EventCallback.Factory.Create<IEnumerable<long?>>(this, (IEnumerable<long?> valor) => selectedEstadoIds = valor));
                    // ValueExpression gives the dropdown the expression for the bound field, which
                    // bound Radzen inputs use alongside Value and ValueChanged.
                    celda.AddAttribute(92, "ValueExpression", (Expression<Func<IEnumerable<long?>>>)(() => selectedEstadoIds));
                    celda.CloseComponent();
                }));
                columnas.AddAttribute(93, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    // Single-select edit dropdown that writes straight into usuario.estado. The
                    // row object itself is changed, which is why CancelEdit has to restore it from
                    // the snapshot.
                    celda.OpenComponent<RadzenDropDown<long?>>(94);
                    celda.AddAttribute(95, "AllowClear", false);
                    celda.AddAttribute(96, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
                    celda.AddAttribute(97, "AllowFiltering", true);
                    celda.AddAttribute(98, "Class", "form-control");
                    celda.AddAttribute(99, "Placeholder", "[Seleccionar]");
                    celda.AddAttribute(100, "Data", estados);
                    celda.AddAttribute(101, "TextProperty", "descripcion");
                    celda.AddAttribute(102, "ValueProperty", "id_estado");
                    // Blazor matches component parameter names without regard to case, so the
                    // lowercase value and valueChanged reach the dropdown's Value and
                    // ValueChanged.
                    celda.AddAttribute(103, "value", usuario.estado);
                    celda.AddAttribute(104, "valueChanged", EventCallback.Factory.Create<long?>(this, (long? valor) => usuario.estado = valor));
                    celda.CloseComponent();
                }));
                columnas.AddAttribute(105, "Template", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.OpenElement(106, "center");
                    celda.OpenElement(107, "div");
                    // Display cell: a 30px circle whose background color comes from GetColor for
                    // the row's estado.
                    celda.AddAttribute(108, "style", "width: 30px; height: 30px; -moz-border-radius: 50%; -webkit-border-radius: 50%; border-radius: 50%; background: " + GetColor(usuario) + ";");
                    celda.CloseElement();
                    celda.CloseElement();
                }));
                columnas.CloseComponent();

                //CORREO ELECTRÓNICO
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(110);
                columnas.AddAttribute(111, "Property", "email");
                columnas.AddAttribute(112, "Title", "Correo electrónico");
                columnas.AddAttribute(113, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    // With no row under update, the row being edited is a newly inserted one, so
                    // the email is editable. Rows opened through EditRow show the email as plain
                    // text. This matters because SaveRow and the save handlers copy email into
                    // usuario.usuario.
                    if (usuarioToUpdate == null)
                    {
                        celda.OpenElement(114, "input");
                        celda.AddAttribute(115, "type", "email");
                        celda.AddAttribute(116, "class", "form-control");
                        celda.AddAttribute(117, "placeholder", "Correo electrónico");
                        celda.AddAttribute(118, "value", BindConverter.FormatValue(usuario.email));
                        // CreateBinder writes the typed text into usuario.email on the change
                        // event. SetUpdatesAttributeName tells Blazor that this binder updates the
                        // value attribute.
                        celda.AddAttribute(119, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => usuario.email = valor, usuario.email));
                        celda.SetUpdatesAttributeName("value");
                        celda.CloseElement();
                        return;
                    }
                    celda.AddContent(120, usuario.email);
                }));
                columnas.AddAttribute(121, "Template", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.AddContent(122, usuario.email);
                }));
                columnas.CloseComponent();

                //ROL
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(124);
                // The Rol column filters on id_rol in the same way the Estado column filters on
                // estado, using ids of long type.
                columnas.AddAttribute(125, "Property", "id_rol");
                columnas.AddAttribute(126, "Title", "Rol");
                columnas.AddAttribute(127, "Type", typeof(IEnumerable<long>));
                columnas.AddAttribute(128, "FilterValue", selectedRolIds);
                columnas.AddAttribute(129, "FilterOperator", FilterOperator.Contains);
                columnas.AddAttribute(130, "LogicalFilterOperator", LogicalFilterOperator.Or);
                columnas.AddAttribute(131, "FilterTemplate", new RenderFragment<RadzenDataGridColumn<Usuario>>(context => celda =>
                {
                    celda.OpenComponent<RadzenDropDown<IEnumerable<long>>>(132);
                    celda.AddAttribute(133, "SelectedItemsText", "item(s) selecionado(s)");
                    celda.AddAttribute(134, "SelectAllText", "Seleccionar todos");
                    celda.AddAttribute(135, "Style", "width:100%;");
                    celda.AddAttribute(136, "Change", EventCallback.Factory.Create<object>(this, OnselectedRolIdsChange));
                    // Filter options come from roles, which is null until LoadData has run.
                    celda.AddAttribute(137, "Data", roles);
                    celda.AddAttribute(138, "AllowClear", true);
                    celda.AddAttribute(139, "ValueProperty", "id_rol");
                    celda.AddAttribute(140, "TextProperty", "nombre_rol");
                    celda.AddAttribute(141, "Multiple", true);
                    celda.AddAttribute(142, "Value", selectedRolIds);
                    celda.AddAttribute(143, "ValueChanged", EventCallback.Factory.Create<IEnumerable<long>>(this, (IEnumerable<long> valor) => selectedRolIds = valor));
                    celda.AddAttribute(144, "ValueExpression", (Expression<Func<IEnumerable<long>>>)(() => selectedRolIds));
                    celda.CloseComponent();
                }));
                columnas.AddAttribute(145, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    // Edit dropdown bound to usuario.id_rol, showing nombre_rol for each role.
                    celda.OpenComponent<RadzenDropDown<long>>(146);
                    celda.AddAttribute(147, "AllowClear", false);
                    celda.AddAttribute(148, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
                    celda.AddAttribute(149, "AllowFiltering", true);
                    celda.AddAttribute(150, "Class", "form-control");
                    celda.AddAttribute(151, "Placeholder", "[Seleccionar]");
                    celda.AddAttribute(152, "Data", roles);
                    celda.AddAttribute(153, "TextProperty", "nombre_rol");
                    celda.AddAttribute(154, "ValueProperty", "id_rol");
                    celda.AddAttribute(155, "value", usuario.id_rol);
                    celda.AddAttribute(156, "valueChanged", EventCallback.Factory.Create<long>(this, (long valor) => usuario.id_rol = valor));
                    celda.CloseComponent();
                }));
                columnas.AddAttribute(157, "Template", new RenderFragment<Usuario>(usuario => celda =>
                {
                    // The display uses the row's rol object, not id_rol, so it shows nothing when
                    // rol is null. A changed id_rol appears only after LoadData fetches the rows
                    // again.
                    celda.AddContent(158, usuario.rol?.nombre_rol);
                }));
                columnas.CloseComponent();

                //NOMBRES
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(160);
                columnas.AddAttribute(161, "Property", "nombres");
                columnas.AddAttribute(162, "Title", "Nombres");
                // Free-text input for first names, bound through the same binder pattern as the
                // email field.
                columnas.AddAttribute(163, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.OpenElement(164, "input");
                    celda.AddAttribute(165, "type", "text");
                    celda.AddAttribute(166, "class", "form-control");
                    celda.AddAttribute(167, "placeholder", "Nombres");
                    celda.AddAttribute(168, "value", BindConverter.FormatValue(usuario.nombres));
                    celda.AddAttribute(169, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => usuario.nombres = valor, usuario.nombres));
                    celda.SetUpdatesAttributeName("value");
                    celda.CloseElement();
                }));
                columnas.AddAttribute(170, "Template", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.AddContent(171, usuario.nombres);
                }));
                columnas.CloseComponent();

                //APELLIDOS
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(173);
                columnas.AddAttribute(174, "Property", "apellidos");
                columnas.AddAttribute(175, "Title", "Apellidos");
                // Free-text input for last names, bound like the other text fields.
                columnas.AddAttribute(176, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.OpenElement(177, "input");
                    celda.AddAttribute(178, "type", "text");
                    celda.AddAttribute(179, "class", "form-control");
                    celda.AddAttribute(180, "placeholder", "Apellidos");
                    celda.AddAttribute(181, "value", BindConverter.FormatValue(usuario.apellidos));
                    celda.AddAttribute(182, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => usuario.apellidos = valor, usuario.apellidos));
                    celda.SetUpdatesAttributeName("value");
                    celda.CloseElement();
                }));
                columnas.AddAttribute(183, "Template", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.AddContent(184, usuario.apellidos);
                }));
                columnas.CloseComponent();

                //ÁREA
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(186);
                columnas.AddAttribute(187, "Property", "area");
                columnas.AddAttribute(188, "Title", "Área");
                columnas.AddAttribute(189, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    // The autocomplete suggests areas already in use, matched case-insensitively
                    // by substring after a 30 ms delay. It still accepts typed text, so a new area
                    // can be entered.
                    celda.OpenComponent<RadzenAutoComplete>(190);
                    celda.AddAttribute(191, "FilterDelay", 30);
                    celda.AddAttribute(192, "FilterOperator", StringFilterOperator.Contains);
                    celda.AddAttribute(193, "Placeholder", "Área");
                    celda.AddAttribute(194, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
                    // areas is rebuilt on every LoadData call, so an area saved by one row is
                    // suggested afterwards.
                    celda.AddAttribute(195, "Data", areas);
                    celda.AddAttribute(196, "Value", usuario.area);
                    celda.AddAttribute(197, "ValueChanged", EventCallback.Factory.Create<string>(this, (string valor) => usuario.area = valor));
                    celda.AddAttribute(198, "ValueExpression", (Expression<Func<string>>)(() => usuario.area));
                    celda.CloseComponent();
                }));
                columnas.AddAttribute(199, "Template", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.AddContent(200, usuario.area);
                }));
                columnas.CloseComponent();

                //CARGO
                columnas.OpenComponent<RadzenDataGridColumn<Usuario>>(202);
                columnas.AddAttribute(203, "Property", "cargo");
                columnas.AddAttribute(204, "Title", "Cargo");
                // Free-text input for the job title, bound like the other text fields.
                columnas.AddAttribute(205, "EditTemplate", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.OpenElement(206, "input");
                    celda.AddAttribute(207, "type", "text");
                    celda.AddAttribute(208, "class", "form-control");
                    celda.AddAttribute(209, "placeholder", "Cargo");
                    celda.AddAttribute(210, "value", BindConverter.FormatValue(usuario.cargo));
                    celda.AddAttribute(211, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => usuario.cargo = valor, usuario.cargo));
                    celda.SetUpdatesAttributeName("value");
                    celda.CloseElement();
                }));
                columnas.AddAttribute(212, "Template", new RenderFragment<Usuario>(usuario => celda =>
                {
                    celda.AddContent(213, usuario.cargo);
                }));
                columnas.CloseComponent();
            }));
            // The reference is captured once the grid component exists. usuariosGrid is null
            // before that, and the row-operation methods are only reachable from buttons rendered
            // after it is set.
            builder.AddComponentReferenceCapture(214, referencia => usuariosGrid = (RadzenDataGridApp<Usuario>)referencia);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Método ejecutado después de completarse el renderizado del componente que define el contenido de la página web
        /// </summary>
        /// <param name="firstRender">Indica si es la primera renderización en el componente</param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

            try
            {
                // Data is loaded only on the first render. Later renders, including those from
                // StateHasChanged in LoadData, do not reload.
                if (firstRender)
                {
                    await LoadData();
                }
            }
            catch (Exception ex)
            {
                // Any failure during the first load is logged and shown as a generic server error,
                // and the grid keeps whatever state it had.
                _logger.LogError(ex, "Error al consultar usuarios");
                await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", TipoMensajeSweetAlert.error);
            }

        }
        #endregion
        #region methods


        /// <summary>
        /// método asíncrono utilizado para cargar la información de la página y consultar datos en la bd
        /// </summary>
        /// <returns></returns>
        private async Task LoadData()
        {
            // Raising the flag and rendering shows the grid's loading state before the service
            // calls run.
            _isLoading = true;

            StateHasChanged();

            // Task.Yield lets that render reach the browser before the service calls start.
            await Task.Yield();
            // Both calls are started before either is awaited, so roles and users are fetched
            // concurrently and WhenAll waits for both.
            var tRoles = _rolService.getRoles();
            var tUsuarios = _userService.getUsuarios();


            await Task.WhenAll(tRoles, tUsuarios);

            // These awaits are on tasks that have already finished, so they only unwrap the
            // results, or rethrow a failure.
            roles = await tRoles;
            usuarios = await tUsuarios;
            // Distinct areas across every fetched user, taken before the role-based filter below.
            // A null area would be kept as a single null entry.
            areas = usuarios.Select(u => u.area).Distinct().ToList();

            // Newest first. The LINQ query is deferred, so it is evaluated each time the grid
            // enumerates usuarios.
            usuarios = usuarios.OrderByDescending(u => u.fecha_adicion);

            _isLoading = false;


            // For a session whose Role is anything other than "1", the signed-in user's own row is
            // removed by matching usuario against session.UserName.
            if (!session.Role.Equals("1"))
            {
                usuarios = usuarios.Where(u => !u.usuario.Equals(session.UserName));
            }

            // Second render that swaps the loading state for the data.
            StateHasChanged();
        }

        /// <summary>
        /// vuelve sensible los objetos de usuarioToInsert y usuario a null
        /// </summary>
        private void Reset()
        {
            // Clearing both markers re-enables the add button and puts the email column back into
            // the behavior it has for inserted rows.
            usuarioToInsert = null;
            usuarioToUpdate = null;
        }

        /// <summary>
        /// realiza la edición de los registro actuales de usuario
        /// </summary>
        /// <param name="usuario">Objeto de tipo Usuario que se usará para realizar la operación</param>
        /// <returns></returns>
        private async Task EditRow(Usuario usuario)
        {
            // Marking the row as under update makes the email column read-only for this row.
            usuarioToUpdate = usuario;
            // The JSON snapshot is paired with the row reference, so CancelEdit restores values
            // only to this same object.
            usuarioOriginal = (usuario, JsonConvert.SerializeObject(usuario));
            // The grid edits the same Usuario instance that is in usuarios; no copy is made.
            await usuariosGrid.EditRow(usuario);
        }

        /// <summary>
        /// actualiza un registro en específico de usuario
        /// </summary>
        /// <param name="usuario">Objeto de tipo Usuario que se usará para actualizar la información de un usuario en específico</param>
        /// <returns></returns>
        private async Task OnUpdateRow(Usuario usuario)
        {

            try
            {

                // Clearing the insert marker for the row being saved keeps the add button's
                // disabled state in step with the grid.
                if (usuario == usuarioToInsert)
                {

                    usuarioToInsert = null;

                }



                usuarioToUpdate = null;

                // The client IP from the JS helper is sent to the service together with the
                // session user name.
                var ip = await _jsRuntime.GetIpAddress();

                // The login name is always set to the email before the row is sent.
                usuario.usuario = usuario.email;

                // The row is sent through insertarUsuario, the same call OnCreateRow uses. Only a
                // response estado of "OK" counts as success.
                ResponseDTO response = await _userService.insertarUsuario(usuario, ip, session.UserName);

                if (!response.estado.Equals("OK"))
                {
                    // On a rejected save, the service's description is shown and nothing is
                    // reloaded, so the grid keeps the locally edited values.
                    await _jsRuntime.SweetAlertUsual("Error", response.descripcion, TipoMensajeSweetAlert.error);
                    return;
                }

                // The reload replaces usuarios with fresh server data, which also brings back rol
                // objects that match any changed id_rol.
                await LoadData();



                //TOASTR
                await _jsRuntime.InvokeVoidAsync("successToastr", "Información guardada correctamente");
            }
            catch (Exception ex)
            {
                // On an exception, the row is put back to its snapshot (if it was an edited row)
                // and edit mode is left before the error is reported.
                CancelEdit(usuario);
                _logger.LogError(ex, "Error al guardar información de usuario");
                await _jsRuntime.SweetAlertUsual("Error", "Error al realizar esta operación", TipoMensajeSweetAlert.error);
            }
        }

        /// <summary>
        /// evento desencadenado cuando se guarda un cambio en la información de un usuario
        /// </summary>
        /// <param name="usuario"></param>
        /// <returns></returns>
        private async Task SaveRow(Usuario usuario)
        {
            // The email is copied into usuario first, so the validation sees the same login name
            // that will be saved.
            usuario.usuario = usuario.email;

            // The validation is synchronous. Only an estado of exactly "ERROR" blocks the save;
            // any other value goes ahead.
            ResponseDTO response = _userService.validarInfoUsuario(usuario);

            if (response.estado.Equals("ERROR"))
            {
                await _jsRuntime.SweetAlertUsual("Error", response.descripcion, TipoMensajeSweetAlert.error);
                return;
            }

            // UpdateRow makes the grid leave edit mode and raise RowCreate or RowUpdate, whose
            // handlers do the actual persistence.
            await usuariosGrid.UpdateRow(usuario);
        }

        /// <summary>
        /// cancelar y dejar vacía la edición de un row de la tabla en específico
        /// </summary>
        /// <param name="usuario"></param>
        private void CancelEdit(Usuario usuario)
        {
            // Both markers are cleared so the add button is enabled again and the email column
            // returns to insert-mode behavior. An edited row gets back its values from EditRow.
            usuarioToInsert = null;
            usuarioToUpdate= null;
            // The check is by reference. For a row opened by InsertRow the snapshot belongs to
            // another row, or is empty, so nothing is restored.
            if (usuarioOriginal.fila == usuario)
            {
                // Replace makes nested objects and collections in the row be rebuilt from the
                // snapshot instead of being merged into the edited ones.
                JsonConvert.PopulateObject(usuarioOriginal.valores, usuario, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            // The grid leaves edit mode for the row. For an inserted row, this is how the unsaved
            // row leaves the grid.
            usuariosGrid.CancelEditRow(usuario);
        }

        /// <summary>
        /// inserta un nuevo registro
        /// </summary>
        /// <returns></returns>
        private async Task InsertRow()
        {

            // A new row starts with estado 1, so GetColor shows it green from the start.
            usuarioToInsert = new Usuario();
            usuarioToInsert.estado = 1;

            // The grid adds the row in edit mode. Since usuarioToUpdate is null, the email field
            // is editable for it.
            await usuariosGrid.InsertRow(usuarioToInsert);
        }

        /// <summary>
        /// crea un registro nuevo de usuario
        /// </summary>
        /// <param name="usuario">Usuario que se desea crear</param>
        /// <returns></returns>
        private async Task OnCreateRow(Usuario usuario)
        {

            try
            {
                // Reached through SaveRow for a row added by InsertRow. The flow matches
                // OnUpdateRow: clear markers, get the IP, copy email to usuario, call
                // insertarUsuario.
                if (usuario == usuarioToInsert)
                {
                    usuarioToInsert = null;
                }



                usuarioToUpdate = null;

                var ip = await _jsRuntime.GetIpAddress();

                usuario.usuario = usuario.email;

                ResponseDTO response = await _userService.insertarUsuario(usuario, ip, session.UserName);

                if (!response.estado.Equals("OK"))
                {
                    // A non-OK result shows the service's description and leaves the row as typed,
                    // without a reload.
                    await _jsRuntime.SweetAlertUsual("Error", response.descripcion, TipoMensajeSweetAlert.error);
                    return;
                }

                // The reload replaces the local row with server data and sorts it into place by
                // addition date.
                await LoadData();


                //TOASTR
                await _jsRuntime.InvokeVoidAsync("successToastr", "Información guardada correctamente");
            }
            catch (Exception ex)
            {
                // On an exception the same recovery as OnUpdateRow applies. CancelEdit clears the
                // markers and drops the unsaved row from the grid.
                CancelEdit(usuario);
                _logger.LogError(ex, "Error al guardar información de usuario");
                await _jsRuntime.SweetAlertUsual("Error", "Error al realizar esta operación", TipoMensajeSweetAlert.error);
            }
        }

        /// <summary>
        /// obtiene el color correspondiente al efecto visual del estado en el que se encuentra el usuario
        /// </summary>
        /// <param name="usuario"></param>
        /// <returns></returns>
        private string GetColor(Usuario usuario)
        {

            // The mapping is fixed: estado 1 gives "green", 2 gives "red", and anything else,
            // including null, gives "gray". For example, a row with estado 2 draws a red circle.
            if (usuario.estado == 1)
            {
                return "green";
            }
            else if (usuario.estado == 2)
            {
                return "red";
            }
            else
            {
                return "gray";
            }


        }

        /// <summary>
        /// The argument is ignored and the field is read instead. For example, unchecking the last
        /// selected state leaves an empty sequence, which becomes null so the Estado filter is
        /// dropped.
        /// </summary>
        void OnselectedEstadoIdsChange(object value)
        {
            if (selectedEstadoIds != null && !selectedEstadoIds.Any())
            {
                selectedEstadoIds = null;
            }
        }

        /// <summary>
        /// Same normalization for roles: an emptied role selection becomes null, so the Rol column
        /// stops filtering.
        /// </summary>
        void OnselectedRolIdsChange(object value)
        {
            if (selectedRolIds != null && !selectedRolIds.Any())
            {
                selectedRolIds = null;
            }
        }
        #endregion
    }

}
