using Radzen;
using Radzen.Blazor;

namespace PritaTec.Web.Utilidades
{
    /// <summary>
    /// Grilla de la aplicación: filtrado, ordenamiento y paginación activos por defecto.
    /// </summary>
    public class RadzenDataGridApp<TItem> : RadzenDataGrid<TItem>
    {
        public RadzenDataGridApp()
        {
            AllowFiltering = true;
            AllowSorting = true;
            AllowPaging = true;
            PageSize = 10;
            FilterMode = FilterMode.Simple;
            FilterCaseSensitivity = FilterCaseSensitivity.CaseInsensitive;
        }
    }
}
