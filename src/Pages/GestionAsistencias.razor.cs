/*
 * Renders a page without a Razor template that holds two Radzen grids: collaborators, edited one
 * row at a time, and attendance records, which are read only. After the first render, LoadData
 * fetches both lists and renders again. The check button runs SaveRow, which validates the row
 * locally and then hands it back to the grid. The grid's RowUpdate and RowCreate callbacks both
 * lead to OnSaveRow, which stores the row and reloads everything. colaboradorToInsert and
 * colaboradorToUpdate mark a pending row and disable Add, and CancelEdit restores an edited row
 * from the JSON snapshot that EditRow takes.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Radzen;
using Radzen.Blazor;
using PritaTec.Model.Models.Colaboradores;
using PritaTec.Model.Response;
using PritaTec.Services.Interfaces.Colaboradores;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;
using PritaTec.Web.Helpers;
using PritaTec.Web.Shared;
using PritaTec.Web.Utilidades;

namespace PritaTec.Web.Pages
{
	/// <summary>
	/// Colaboradores (lista, alta y edición) y sus registros de asistencia (solo lectura).
	/// </summary>
	[PageInfo("", true, id_modulo = "5")]
	[Route("/GestionAsistencias")]
	public class GestionAsistencias : ComponentBase
	{
		#region Variables

		/// <summary>
		/// Starts true so that both grids show their loading state on the first render, before
		/// anything has been fetched.
		/// </summary>
		bool _isLoading = true;
		/// <summary>
		/// Set by the reference capture in BuildRenderTree, and all edit-mode calls go through it.
		/// It is therefore null until the first render has finished.
		/// </summary>
		RadzenDataGrid<Colaborador> colaboradoresGrid;
		/// <summary>
		/// Both lists stay null until LoadData replaces them with lists sorted newest first.
		/// </summary>
		IEnumerable<Colaborador> colaboradores;
		IEnumerable<RegistroAsistencia> registros;
		/// <summary>
		/// Non-null while a new row is being inserted; together with colaboradorToUpdate it
		/// disables the Add button until Reset clears both.
		/// </summary>
		Colaborador colaboradorToInsert;
		Colaborador colaboradorToUpdate;
		// Fila en edición y sus valores al entrar en edición, que CancelEdit le devuelve
		(Colaborador fila, string valores) colaboradorOriginal;

		#endregion Variables

		#region Inyecciones

		[Inject]
		private ILogger<GestionAsistencias> _logger { get; set; }

		/// <summary>
		/// Supplies both lists, the local validation and the one save call used for new and for
		/// edited rows.
		/// </summary>
		[Inject]
		private IColaboradorService _colaboradorService { get; set; }

		[Inject]
		private IJSRuntime _jsRuntime { get; set; }

		#endregion Inyecciones

		#region Cascading

		/// <summary>
		/// Its UserName is sent as the user who saved a collaborator; OnSaveRow reads it without a
		/// null check.
		/// </summary>
		[CascadingParameter]
		protected UserSession session { get; set; }

		#endregion Cascading

		#region Vista

		/// <summary>
		/// Sequence numbers identify fixed places in the tree for diffing, so each call site keeps
		/// its own constant number and the numbers are not computed from data.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "row");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "card");

			builder.OpenComponent<HeaderFirma>(4);
			builder.AddAttribute(5, "ruta_volver", "/Home");
			builder.AddAttribute(6, "titulo", "Gestión de Asistencias");
			builder.CloseComponent();

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "card-body");

			// Colaboradores
			builder.AddMarkupContent(9, "<h5>Colaboradores</h5>");
			builder.OpenComponent<RadzenButton>(10);
			builder.AddAttribute(11, "ButtonStyle", ButtonStyle.Success);
			builder.AddAttribute(12, "Icon", "add_circle_outline");
			builder.AddAttribute(13, "class", "mt-2 mb-4");
			builder.AddAttribute(14, "Text", "Agregar");
			builder.AddAttribute(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, InsertRow));
			// Disabled while any row is pending, which keeps a single row in edit at a time and
			// matches the Single edit mode.
			builder.AddAttribute(16, "Disabled", colaboradorToInsert != null || colaboradorToUpdate != null);
			builder.CloseComponent();

			builder.OpenComponent<RadzenDataGridApp<Colaborador>>(17);
			builder.AddAttribute(18, "AllowVirtualization", false);
			builder.AddAttribute(19, "Data", colaboradores);
			builder.AddAttribute(20, "IsLoading", _isLoading);
			builder.AddAttribute(21, "EditMode", DataGridEditMode.Single);
			// Saving an existing row raises RowUpdate and saving an inserted row raises RowCreate.
			// Both go to OnSaveRow, which uses one service call for both cases.
			builder.AddAttribute(22, "RowUpdate", EventCallback.Factory.Create<Colaborador>(this, OnSaveRow));
			builder.AddAttribute(23, "RowCreate", EventCallback.Factory.Create<Colaborador>(this, OnSaveRow));
			// Sorting, paging or filtering drop the pending markers through Reset, so the Add
			// button becomes enabled again.
			builder.AddAttribute(24, "Sort", EventCallback.Factory.Create<DataGridColumnSortEventArgs<Colaborador>>(this, Reset));
			builder.AddAttribute(25, "Page", EventCallback.Factory.Create<PagerEventArgs>(this, Reset));
			builder.AddAttribute(26, "Filter", EventCallback.Factory.Create<DataGridColumnFilterEventArgs<Colaborador>>(this, Reset));
			builder.AddAttribute(27, "Columns", (RenderFragment)(columns =>
			{
				// Columna de acciones
				columns.OpenComponent<RadzenDataGridColumn<Colaborador>>(28);
				// Frozen so the action buttons stay visible when the grid scrolls sideways.
				columns.AddAttribute(29, "Frozen", true);
				columns.AddAttribute(30, "Filterable", false);
				columns.AddAttribute(31, "Sortable", false);
				columns.AddAttribute(32, "TextAlign", TextAlign.Center);
				columns.AddAttribute(33, "Width", "90px");
				columns.AddAttribute(34, "Template", (RenderFragment<Colaborador>)(colaborador => content =>
				{
					content.OpenComponent<RadzenButton>(35);
					content.AddAttribute(36, "Icon", "edit");
					content.AddAttribute(37, "ButtonStyle", ButtonStyle.Light);
					content.AddAttribute(38, "Variant", Variant.Flat);
					// Each row's button captures its own colaborador, so EditRow receives the row
					// that was clicked.
					content.AddAttribute(39, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => EditRow(colaborador)));
					// Keeps the click from bubbling up to the row's own click handling.
					content.AddEventStopPropagationAttribute(40, "onclick", true);
					content.CloseComponent();
				}));
				columns.AddAttribute(41, "EditTemplate", (RenderFragment<Colaborador>)(colaborador => content =>
				{
					content.OpenComponent<RadzenButton>(42);
					content.AddAttribute(43, "Icon", "check");
					content.AddAttribute(44, "ButtonStyle", ButtonStyle.Success);
					content.AddAttribute(45, "Variant", Variant.Flat);
					content.AddAttribute(46, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => SaveRow(colaborador)));
					content.CloseComponent();

					content.OpenComponent<RadzenButton>(47);
					content.AddAttribute(48, "Icon", "close");
					content.AddAttribute(49, "ButtonStyle", ButtonStyle.Light);
					content.AddAttribute(50, "Variant", Variant.Flat);
					content.AddAttribute(51, "class", "my-1 ms-1");
					content.AddAttribute(52, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => CancelEdit(colaborador)));
					content.CloseComponent();
				}));
				columns.CloseComponent();

				// Documento
				columns.OpenComponent<RadzenDataGridColumn<Colaborador>>(53);
				columns.AddAttribute(54, "Property", "cedula");
				columns.AddAttribute(55, "Title", "Documento");
				columns.AddAttribute(56, "EditTemplate", (RenderFragment<Colaborador>)(colaborador => content =>
				{
					content.OpenElement(57, "input");
					content.AddAttribute(58, "type", "number");
					content.AddAttribute(59, "class", "form-control");
					content.AddAttribute(60, "placeholder", "Documento");
					// The value is formatted and parsed with the invariant culture, so the number
					// input never gets separators that depend on the culture. An empty field binds
					// back as null.
					content.AddAttribute(61, "value", BindConverter.FormatValue(colaborador.cedula, CultureInfo.InvariantCulture));
					content.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, (long? value) => colaborador.cedula = value, colaborador.cedula, CultureInfo.InvariantCulture));
					// Tells the renderer that the onchange binder updates value, so the attribute
					// keeps in step with what the user typed.
					content.SetUpdatesAttributeName("value");
					content.CloseElement();
				}));
				columns.CloseComponent();

				// Nombres uses sequences 63 to 72 and Apellidos uses 73 to 82, which is why the
				// next column starts at 83.
				AddTextColumn(columns, 63, "nombres", "Nombres", colaborador => colaborador.nombres, (colaborador, value) => colaborador.nombres = value);
				AddTextColumn(columns, 73, "apellidos", "Apellidos", colaborador => colaborador.apellidos, (colaborador, value) => colaborador.apellidos = value);

				// Fecha de adición
				columns.OpenComponent<RadzenDataGridColumn<Colaborador>>(83);
				columns.AddAttribute(84, "Property", "fecha_adicion");
				columns.AddAttribute(85, "Title", "Fecha de Adición");
				// The date cannot be edited: the edit row shows a dash, and a new row keeps the
				// default DateTime on the client.
				columns.AddAttribute(86, "EditTemplate", (RenderFragment<Colaborador>)(colaborador => content => content.AddContent(87, "-")));
				columns.CloseComponent();
			}));
			// The component is created as RadzenDataGridApp and stored in the field, which is
			// typed as its RadzenDataGrid base.
			builder.AddComponentReferenceCapture(88, value => colaboradoresGrid = (RadzenDataGridApp<Colaborador>)value);
			builder.CloseComponent();

			// Registros de asistencia
			builder.AddMarkupContent(89, "<h5 class=\"mt-4\">Registros de asistencia</h5>");
			builder.OpenComponent<RadzenDataGridApp<RegistroAsistencia>>(90);
			builder.AddAttribute(91, "AllowVirtualization", false);
			builder.AddAttribute(92, "Data", registros);
			builder.AddAttribute(93, "IsLoading", _isLoading);
			builder.AddAttribute(94, "Columns", (RenderFragment)(columns =>
			{
				// Pairs of property name and column title, one row per column in display order.
				string[,] columnas =
				{
					{ "fecha_registro", "Fecha" }, { "cedula_colaborador", "Documento" }, { "nombre_colaborador", "Colaborador" },
					{ "tipo_reporte", "Reporte" }, { "sede", "Sede" }, { "ip_address", "IP" }, { "latitud", "Latitud" }, { "longitud", "Longitud" }
				};
				for (int i = 0; i < columnas.GetLength(0); i++)
				{
					columns.OpenComponent<RadzenDataGridColumn<RegistroAsistencia>>(95);
					// Every column made in this loop reuses sequences 95 to 97, so the property
					// name used as the key is what lets the diff tell the columns apart.
					columns.SetKey(columnas[i, 0]);
					columns.AddAttribute(96, "Property", columnas[i, 0]);
					columns.AddAttribute(97, "Title", columnas[i, 1]);
					columns.CloseComponent();
				}
			}));
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Cada columna de texto usa diez números de secuencia a partir de sequence.
		/// </summary>
		private void AddTextColumn(RenderTreeBuilder columns, int sequence, string property, string title, Func<Colaborador, string> getValue, Action<Colaborador, string> setValue)
		{
			columns.OpenComponent<RadzenDataGridColumn<Colaborador>>(sequence);
			columns.AddAttribute(sequence + 1, "Property", property);
			columns.AddAttribute(sequence + 2, "Title", title);
			columns.AddAttribute(sequence + 3, "EditTemplate", (RenderFragment<Colaborador>)(colaborador => content =>
			{
				// Sequence numbers restart at 0 because this fragment builds its own separate
				// tree.
				content.OpenElement(0, "input");
				content.AddAttribute(1, "type", "text");
				content.AddAttribute(2, "class", "form-control");
				content.AddAttribute(3, "placeholder", title);
				content.AddAttribute(4, "value", getValue(colaborador));
				// The binder writes the typed text back into the row through setValue, and
				// getValue supplies the current value.
				content.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => setValue(colaborador, value), getValue(colaborador)));
				content.SetUpdatesAttributeName("value");
				content.CloseElement();
			}));
			columns.CloseComponent();
		}

		#endregion Vista

		#region Carga Información

		/// <summary>
		/// Data are loaded only after the first render, once the grid reference is set and JS
		/// interop can show the error alert.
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
				_logger.LogError(ex, "Error al consultar colaboradores y asistencias");
				await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
			}
		}

		private async Task LoadData()
		{
			// Shows the loading state and yields, so that the render happens before the queries
			// start.
			_isLoading = true;
			StateHasChanged();
			await Task.Yield();

			// Both queries are started before either one is awaited, so they run side by side.
			var tColaboradores = _colaboradorService.getColaboradores();
			var tRegistros = _colaboradorService.getRegistrosAsistencia();
			await Task.WhenAll(tColaboradores, tRegistros);

			// Newest first, so a collaborator added now appears above the seeded ones.
			colaboradores = (await tColaboradores).OrderByDescending(c => c.fecha_adicion).ToList();
			registros = (await tRegistros).OrderByDescending(r => r.fecha_registro).ToList();

			_isLoading = false;
			StateHasChanged();
		}

		#endregion Carga Información

		#region Acciones

		/// <summary>
		/// Clears only the pending markers, which re-enables Add; it does not take the grid out of
		/// edit mode.
		/// </summary>
		private void Reset()
		{
			colaboradorToInsert = null;
			colaboradorToUpdate = null;
		}

		private async Task EditRow(Colaborador colaborador)
		{
			colaboradorToUpdate = colaborador;
			// Snapshot of the row as JSON, paired with the row reference, taken before the
			// bindings change the row in place.
			colaboradorOriginal = (colaborador, JsonConvert.SerializeObject(colaborador));
			await colaboradoresGrid.EditRow(colaborador);
		}

		private async Task InsertRow()
		{
			// A blank row: cedula and both names start as null, and fecha_adicion starts at its
			// default.
			colaboradorToInsert = new Colaborador();
			await colaboradoresGrid.InsertRow(colaboradorToInsert);
		}

		private void CancelEdit(Colaborador colaborador)
		{
			Reset();
			// Compares references, so only the row that was snapshotted gets restored. Cancelling
			// an inserted row finds no match and leaves that row as it is.
			if (colaboradorOriginal.fila == colaborador)
			{
				// For example, if nombres was changed from "Ana" to "Anna" and then cancelled, the
				// snapshot writes "Ana" back into the same object the grid shows.
				JsonConvert.PopulateObject(colaboradorOriginal.valores, colaborador, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
			}
			colaboradoresGrid.CancelEditRow(colaborador);
		}

		/// <summary>
		/// On ERROR, the row stays in edit and an alert is shown. Otherwise UpdateRow hands the row
		/// to the grid, which calls back into OnSaveRow.
		/// </summary>
		private async Task SaveRow(Colaborador colaborador)
		{
			ResponseDTO responseDTO = _colaboradorService.validarInfoColaborador(colaborador);
			if (responseDTO.estado.Equals("ERROR"))
			{
				await _jsRuntime.SweetAlertUsual("Error", responseDTO.descripcion, IJSRuntimeExtension.TipoMensajeSweetAlert.error);
				return;
			}
			await colaboradoresGrid.UpdateRow(colaborador);
		}

		/// <summary>
		/// Guarda el colaborador nuevo o editado; con error la fila sigue en edición.
		/// </summary>
		private async Task OnSaveRow(Colaborador colaborador)
		{
			try
			{
				// Runs before any await, so Add is enabled again whatever the result turns out to
				// be.
				Reset();
				string ip = await _jsRuntime.GetIpAddress();
				// One call stores both new and edited rows, along with the session's user and the
				// browser's IP.
				ResponseDTO responseDTO = await _colaboradorService.insertarColaborador(colaborador, session.UserName, ip);
				if (!responseDTO.estado.Equals("OK"))
				{
					await _jsRuntime.SweetAlertUsual("Error", responseDTO.descripcion, IJSRuntimeExtension.TipoMensajeSweetAlert.error);
					return;
				}
				// Reloading replaces both lists, so the grid shows the stored rows, including
				// their ids and dates.
				await LoadData();
				await _jsRuntime.InvokeVoidAsync("successToastr", "Información guardada correctamente");
			}
			catch (Exception ex)
			{
				// Restores an edited row from its snapshot before the error is reported.
				CancelEdit(colaborador);
				_logger.LogError(ex, "Error al guardar información de colaborador");
				await _jsRuntime.SweetAlertUsual("Error", "Error al realizar esta operación", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
			}
		}

		#endregion Acciones
	}
}
