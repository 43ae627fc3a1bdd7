/*
 * Shows a grid of roles in which a user can add a role or edit one, setting its name and the
 * modules it grants. After the first render, LoadData fetches roles and modules at the same time
 * and sorts the roles newest first. The add or edit button puts a row into grid edit mode. The
 * check button validates the row, then asks the grid to commit it, which raises RowCreate or
 * RowUpdate. Those handlers turn the chosen module ids into module objects, send the role with the
 * user name and client IP, and reload on success. The fields rolToInsert, rolToUpdate, rolOriginal
 * and ids_selected_modules carry the edit state between these steps.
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
using PritaTec.Model.Response;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;
using PritaTec.Web.Helpers;
using PritaTec.Web.Shared;
using PritaTec.Web.Utilidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PritaTec.Web.Pages.Perfilamiento
{
	[Authorization.PageInfo("", true, id_modulo = "2")]
	[Route("/Perfilamiento/Roles")]
	public class ConsultaRoles : ComponentBase
	{
		#region Variables

		/// <summary>
		/// Starts true so that the first render shows the grid loading before OnAfterRenderAsync
		/// runs LoadData.
		/// </summary>
		bool _isLoading = true;
		/// <summary>
		/// Assigned by the component reference capture at the end of BuildRenderTree, so it stays
		/// null until the grid has rendered once; EditRow, SaveRow, CancelEdit and InsertRow all
		/// call through it.
		/// </summary>
		RadzenDataGrid<Rol> rolesGrid;
		IEnumerable<Rol> roles;
		IEnumerable<Modulo> modulos;
		/// <summary>
		/// Non-null while a row is being added or edited; while either is set the add button is
		/// disabled, and Reset clears both on sort, page or filter.
		/// </summary>
		Rol rolToInsert;
		Rol rolToUpdate;
		// Fila en edición y sus valores al entrar en edición, que CancelEdit le devuelve
		(Rol fila, string valores) rolOriginal;
		/// <summary>
		/// A single list bound to the module dropdown of every row in edit mode; EditRow fills it
		/// from the row, InsertRow empties it, and the create and update handlers turn it into the
		/// row's modules.
		/// </summary>
		List<long> ids_selected_modules;

		#endregion Variables

		#region Inyecciones

		[Inject]
		private ILogger<ConsultaRoles> _logger { get; set; }

		[Inject]
		private IModuloService _moduloService { get; set; }

		[Inject]
		private IRolService _rolService { get; set; }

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

		#endregion Inyecciones

		#region Cascading

		/// <summary>
		/// Cascaded from an ancestor; its UserName is sent with every save.
		/// </summary>
		[CascadingParameter]
		protected UserSession session { get; set; }

		#endregion Cascading

		#region Vista

		/// <summary>
		/// The integer arguments are the renderer's sequence numbers, which it uses to match frames
		/// between renders when diffing.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "row");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "card");

			builder.OpenComponent<HeaderFirma>(4);
			builder.AddAttribute(5, "ruta_volver", "/Perfilamiento");
			builder.AddAttribute(6, "titulo", "Roles");
			builder.CloseComponent();

			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "card-body");

			builder.OpenComponent<RadzenButton>(10);
			builder.AddAttribute(11, "ButtonStyle", ButtonStyle.Success);
			builder.AddAttribute(12, "Icon", "add_circle_outline");
			builder.AddAttribute(13, "class", "mt-2 mb-4");
			builder.AddAttribute(14, "Text", "Agregar nuevo rol");
			builder.AddAttribute(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, InsertRow));
			// Stops a second insert from starting while a row is already being added or edited.
			builder.AddAttribute(16, "Disabled", rolToInsert != null || rolToUpdate != null);
			builder.CloseComponent();

			builder.OpenComponent<RadzenDataGridApp<Rol>>(18);
			builder.AddAttribute(19, "AllowVirtualization", false);
			builder.AddAttribute(20, "Data", roles);
			builder.AddAttribute(21, "IsLoading", _isLoading);
			// Multiple lets several rows be in edit at once; the grid raises RowCreate or
			// RowUpdate when UpdateRow commits a new or an existing row.
			builder.AddAttribute(22, "EditMode", DataGridEditMode.Multiple);
			builder.AddAttribute(23, "RowUpdate", EventCallback.Factory.Create<Rol>(this, OnUpdateRow));
			builder.AddAttribute(24, "RowCreate", EventCallback.Factory.Create<Rol>(this, OnCreateRow));
			// Sort, page and filter only clear the two tracking fields through Reset and do not
			// end the grid's edits.
			builder.AddAttribute(25, "Sort", EventCallback.Factory.Create<DataGridColumnSortEventArgs<Rol>>(this, Reset));
			builder.AddAttribute(26, "Page", EventCallback.Factory.Create<PagerEventArgs>(this, Reset));
			builder.AddAttribute(27, "Filter", EventCallback.Factory.Create<DataGridColumnFilterEventArgs<Rol>>(this, Reset));
			builder.AddAttribute(28, "Columns", (RenderFragment)(columns =>
			{
				// Columna de acciones
				columns.OpenComponent<RadzenDataGridColumn<Rol>>(29);
				columns.AddAttribute(30, "Frozen", true);
				columns.AddAttribute(31, "Filterable", false);
				columns.AddAttribute(32, "Sortable", false);
				columns.AddAttribute(33, "TextAlign", TextAlign.Center);
				columns.AddAttribute(34, "Width", "90px");
				columns.AddAttribute(35, "Template", (RenderFragment<Rol>)(rol => content =>
				{
					content.OpenComponent<RadzenButton>(36);
					content.AddAttribute(37, "Icon", "edit");
					content.AddAttribute(38, "ButtonStyle", ButtonStyle.Light);
					content.AddAttribute(39, "Variant", Variant.Flat);
					content.AddAttribute(40, "Size", ButtonSize.Medium);
					// The lambda captures this row, and stopping propagation keeps the click from
					// also reaching the grid row.
					content.AddAttribute(41, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => EditRow(rol)));
					content.AddEventStopPropagationAttribute(42, "onclick", true);
					content.CloseComponent();
				}));
				columns.AddAttribute(43, "EditTemplate", (RenderFragment<Rol>)(rol => content =>
				{
					content.OpenComponent<RadzenButton>(44);
					content.AddAttribute(45, "Icon", "check");
					content.AddAttribute(46, "ButtonStyle", ButtonStyle.Success);
					content.AddAttribute(47, "Variant", Variant.Flat);
					content.AddAttribute(48, "Size", ButtonSize.Medium);
					// Runs validation before the grid commits the row.
					content.AddAttribute(49, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => SaveRow(rol)));
					content.CloseComponent();

					content.OpenComponent<RadzenButton>(51);
					content.AddAttribute(52, "Icon", "close");
					content.AddAttribute(53, "ButtonStyle", ButtonStyle.Light);
					content.AddAttribute(54, "Variant", Variant.Flat);
					content.AddAttribute(55, "Size", ButtonSize.Medium);
					content.AddAttribute(56, "class", "my-1 ms-1");
					content.AddAttribute(57, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => CancelEdit(rol)));
					content.CloseComponent();
				}));
				columns.CloseComponent();

				// Fecha de adición
				columns.OpenComponent<RadzenDataGridColumn<Rol>>(59);
				columns.AddAttribute(60, "Property", "fecha_adicion");
				columns.AddAttribute(61, "Title", "Fecha de Adición");
				// The date is not entered by hand, so edit mode shows only a dash.
				columns.AddAttribute(62, "EditTemplate", (RenderFragment<Rol>)(rol => content =>
				{
					content.OpenElement(63, "div");
					content.AddAttribute(64, "style", "text-align:center");
					content.AddContent(65, "-");
					content.CloseElement();
				}));
				columns.CloseComponent();

				// Nombre del rol
				columns.OpenComponent<RadzenDataGridColumn<Rol>>(67);
				columns.AddAttribute(68, "Property", "nombre_rol");
				columns.AddAttribute(69, "Title", "Nombre");
				columns.AddAttribute(70, "EditTemplate", (RenderFragment<Rol>)(rol => content =>
				{
					content.OpenElement(71, "input");
					content.AddAttribute(72, "type", "text");
					content.AddAttribute(73, "class", "form-control");
					content.AddAttribute(74, "value", BindConverter.FormatValue(rol.nombre_rol));
					// The binder writes the typed text straight into the row object on change,
					// which is why CancelEdit must restore the saved values.
					content.AddAttribute(75, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => rol.nombre_rol = value, rol.nombre_rol));
					content.SetUpdatesAttributeName("value");
					content.CloseElement();
				}));
				columns.AddAttribute(76, "Template", (RenderFragment<Rol>)(rol => content =>
				{
					content.AddContent(77, rol.nombre_rol);
				}));
				columns.CloseComponent();

				// Módulos del rol
				columns.OpenComponent<RadzenDataGridColumn<Rol>>(79);
				columns.AddAttribute(80, "Title", "Módulos");
				columns.AddAttribute(81, "EditTemplate", (RenderFragment<Rol>)(rol => content =>
				{
					content.OpenComponent<RadzenDropDown<List<long>>>(82);
					content.AddAttribute(83, "SelectedItemsText", "item(s) selecionado(s)");
					content.AddAttribute(84, "SelectAllText", "Seleccionar todos");
					content.AddAttribute(85, "Style", "width:100%;");
					// ValueProperty makes the selection a list of id_modulo values, not Modulo
					// objects.
					content.AddAttribute(86, "Data", modulos);
					content.AddAttribute(87, "ValueProperty", "id_modulo");
					content.AddAttribute(88, "TextProperty", "nombre_modulo");
					content.AddAttribute(89, "Multiple", true);
					content.AddAttribute(90, "AllowClear", true);
					content.AddAttribute(91, "Value", ids_selected_modules);
					content.AddAttribute(92, "ValueChanged", EventCallback.Factory.Create<List<long>>(this, value => ids_selected_modules = value));
					content.AddAttribute(93, "ValueExpression", (Expression<Func<List<long>>>)(() => ids_selected_modules));
					content.CloseComponent();
				}));
				columns.AddAttribute(94, "Template", (RenderFragment<Rol>)(rol => content =>
				{
					// Joins module names, so a role with modules named A and B shows "A, B".
					content.AddContent(95, string.Join(", ", rol.modulos.Select(m => m.nombre_modulo)));
				}));
				columns.CloseComponent();
			}));
			// Runs on each render and keeps rolesGrid pointing at the current grid instance.
			builder.AddComponentReferenceCapture(96, value => rolesGrid = (RadzenDataGridApp<Rol>)value);
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		#endregion Vista

		#region Carga Información

		/// <summary>
		/// Loads only once, after the first render; any failure is logged and shown in an alert.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			try
			{
				if (firstRender)
				{
					await LoadData();
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error al consultar roles");
				await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
			}
		}

		/// <summary>
		/// Carga información
		/// </summary>
		private async Task LoadData()
		{
			// StateHasChanged plus Task.Yield lets the loading state render before the service
			// calls begin.
			_isLoading = true;
			StateHasChanged();
			await Task.Yield();

			// Both tasks start before any await so the two calls run at the same time; the awaits
			// after WhenAll only read results that are already complete.
			var tRoles = _rolService.getRoles();
			var tModulos = _moduloService.getModulos();

			await Task.WhenAll(tRoles, tModulos);

			roles = await tRoles;
			modulos = await tModulos;
			// OrderByDescending is lazy, so roles becomes a query over the fetched list that is
			// re-sorted each time the grid enumerates it.
			roles = roles.OrderByDescending(r => r.fecha_adicion);

			_isLoading = false;
			StateHasChanged();
		}

		#endregion Carga Información

		#region Acciones

		/// <summary>
		/// Clears only the tracking fields; the grid's own edit state is left as it is.
		/// </summary>
		private void Reset()
		{
			rolToInsert = null;
			rolToUpdate = null;
		}

		private async Task EditRow(Rol rol)
		{
			// Takes the selection and a JSON snapshot before the grid enters edit mode, so
			// CancelEdit can put back the name and modules the user changes.
			ids_selected_modules = rol.modulos.Select(m => m.id_modulo).ToList();
			rolToUpdate = rol;
			rolOriginal = (rol, JsonConvert.SerializeObject(rol));
			await rolesGrid.EditRow(rol);
		}

		/// <summary>
		/// Commits an edited row; it sends the role through the same insertarRol call that
		/// OnCreateRow uses.
		/// </summary>
		private async Task OnUpdateRow(Rol rol)
		{
			try
			{
				if (rol == rolToInsert)
				{
					rolToInsert = null;
				}

				rolToUpdate = null;

				string ip = await _jsRuntime.GetIpAddress();

				// Keeps modules whose id is in the selection, in the order of modulos: with
				// modules 1, 2, 3 and selection [3, 1] the role gets modules 1 and 3.
				var modulosSelected = modulos.Where(m => ids_selected_modules.Contains(m.id_modulo));
				rol.modulos = modulosSelected.ToList();

				ResponseDTO responseDTO = await _rolService.insertarRol(rol, session.UserName, ip);
				// Any estado other than "OK" shows the service's descripcion, and the row keeps
				// the module list just assigned.
				if (!responseDTO.estado.Equals("OK"))
				{
					await _jsRuntime.SweetAlertUsual("Error", responseDTO.descripcion, IJSRuntimeExtension.TipoMensajeSweetAlert.error);
				}
				else
				{
					// Clears the selection and reloads, so the grid shows what the service stored.
					ids_selected_modules = new List<long>();
					await LoadData();
					await _jsRuntime.InvokeVoidAsync("successToastr", "Información guardada correctamente");
				}
			}
			catch (Exception ex)
			{
				// On an exception the row is restored and taken out of edit before the error is
				// logged and shown.
				CancelEdit(rol);
				_logger.LogError(ex, "Error al guardar información de rol");
				await _jsRuntime.SweetAlertUsual("Error", "Error al realizar esta operación", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
			}
		}

		private async Task SaveRow(Rol rol)
		{
			// Validation runs synchronously; only an estado of "ERROR" stops the save, and any
			// other value goes on to the commit.
			ResponseDTO responseDTO = _rolService.validarInformacionRol(rol);

			if (responseDTO.estado.Equals("ERROR"))
			{
				await _jsRuntime.SweetAlertUsual("Error", responseDTO.descripcion, IJSRuntimeExtension.TipoMensajeSweetAlert.error);
				return;
			}

			// Raises RowCreate for a row added by InsertRow or RowUpdate for an existing one.
			await rolesGrid.UpdateRow(rol);
		}

		private void CancelEdit(Rol rol)
		{
			rolToInsert = null;
			rolToUpdate = null;
			// Only the row captured by EditRow has a snapshot to restore. Replace makes Json.NET
			// swap in new collections, such as modulos, instead of adding the saved items to the
			// current lists.
			if (rolOriginal.fila == rol)
			{
				JsonConvert.PopulateObject(rolOriginal.valores, rol, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
			}
			// Ends editing, which drops a row that was never saved.
			rolesGrid.CancelEditRow(rol);
		}

		private async Task InsertRow()
		{
			ids_selected_modules = new List<long>();
			// OnCreateRow compares the committed row with this instance by reference.
			rolToInsert = new Rol();
			await rolesGrid.InsertRow(rolToInsert);
		}

		/// <summary>
		/// Handles the commit of a row added by InsertRow and follows the same steps as
		/// OnUpdateRow.
		/// </summary>
		private async Task OnCreateRow(Rol rol)
		{
			try
			{
				if (rol == rolToInsert)
				{
					rolToInsert = null;
				}

				rolToUpdate = null;

				string ip = await _jsRuntime.GetIpAddress();

				var modulosSelected = modulos.Where(m => ids_selected_modules.Contains(m.id_modulo));
				rol.modulos = modulosSelected.ToList();

				ResponseDTO responseDTO = await _rolService.insertarRol(rol, session.UserName, ip);
				if (!responseDTO.estado.Equals("OK"))
				{
					await _jsRuntime.SweetAlertUsual("Error", responseDTO.descripcion, IJSRuntimeExtension.TipoMensajeSweetAlert.error);
				}
				else
				{
					ids_selected_modules = new List<long>();
					await LoadData();
					await _jsRuntime.InvokeVoidAsync("successToastr", "Información guardada correctamente");
				}
			}
			catch (Exception ex)
			{
				CancelEdit(rol);
				_logger.LogError(ex, "Error al guardar información de rol");
				await _jsRuntime.SweetAlertUsual("Error", "Error al realizar esta operación", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
			}
		}

		#endregion Acciones
	}
}
