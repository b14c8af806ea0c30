using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ExcelDataReader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Product list for the point of sale. It filters DataManager.Instance.productosVenta by code, free
/// text, category and subcategory, sorts the result, and shows one page of rows under
/// ProductosTransform.
/// </summary>
public class POSProductosHandler : MonoBehaviour
{
    // Events
    public GameEventSO OnCargaScreen, OffCargaScreen;
    public Color oddColor;
    public Color evenColor;
    public FilaProductoVenta filaProducto;

    // UI
    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;
    public Transform ProductosTransform;

    // Configuración de paginación
    [Header("Paginacion Productos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    // Datos
    [SerializeField] public List<Categoria> categorias = new();
    private List<Subcategoria> currentSubcategorias = new();
    [SerializeField] private int elementosPorPagina = 10;
    private Paginacion paginacion;

    // Listas de productos: 'Actuales' = los que se muestran en pantalla según filtros y paginación
    [Header("Campos de Busqueda")]
    [Space]
    private List<ProductoResultado> productosActuales = new List<ProductoResultado>();
    private List<ProductoResultado> productosRegistrados = new List<ProductoResultado>();
    private DescuentoActivoProductoViewModel DescuentoSeleccionado = new();

    public GameEventStringSO Modal;

    /// <summary>
    /// The loading screen is raised before the request. ActualizarDropdowns runs last, after the
    /// listeners exist, and its AplicarFiltros works on whatever productosRegistrados holds at that
    /// moment, which on a first enable is still empty.
    /// </summary>
    private void OnEnable()
    {
        SolicitarListaProductos();

        searchInputField.onValueChanged.AddListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.AddListener(OnCambioBusquedaCodigo);

        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

        FiltroCategorias.onValueChanged.AddListener(OnCambioCategoria);

        ActualizarDropdowns();
    }

    /// <summary>
    /// Each listener added in OnEnable is removed here, so re-enabling does not register it twice.
    /// </summary>
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        searchInputField.onValueChanged.RemoveListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.RemoveListener(OnCambioBusquedaCodigo);
        FiltroCategorias.onValueChanged.RemoveListener(OnCambioCategoria);
    }

    private void OnCambioBusquedaGeneral(string texto)
    {
        AplicarFiltros();
    }

    private void OnCambioBusquedaCodigo(string texto)
    {
        AplicarFiltros();
    }

    private void OnCambioCategoria(int valor)
    {
        OnCategoriaChanged();
    }

    /// <summary>
    /// Rellena los dropdowns (Categorías y Subcategorías) usando DataManager.Instance.categorias.
    /// </summary>
    public void ActualizarDropdowns()
    {
        // categorias must stay in the same order as the dropdown options. Option i maps to
        // categorias[i - 1] because index 0 is "Todas", so reassigning it without rebuilding the
        // dropdown breaks that mapping.
        categorias = DataManager.Instance.categorias;

        // Primero las categorías:
        List<string> categoriasDropdown = new List<string> { "Todas" };
        foreach (var cat in categorias)
        {
            categoriasDropdown.Add(cat.Nombre);
        }
        // Setting value to 0 raises onValueChanged only when the selection was not already 0.
        // OnCategoriaChanged is also called directly, so it can run twice here.
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(categoriasDropdown);
        // Se deja como valor 0 (en este caso, "Todas")
        FiltroCategorias.value = 0;

        // Ajustar las subcategorias de la categoría actual
        OnCategoriaChanged();
    }

    /// <summary>
    /// Cuando la selección de la categoría cambia, se actualizan las subcategorias.
    /// </summary>
    public void OnCategoriaChanged()
    {
        // Si el dropdown está en la opción "Todas"
        if (FiltroCategorias.value == 0)
        {
            // The subcategory dropdown is reduced to its single "Todas" option and
            // currentSubcategorias is emptied, so no subcategory index from a previous category
            // survives.
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
            FiltroSubcategorias.value = 0;
            currentSubcategorias = new List<Subcategoria>();
        }
        else
        {
            // El valor - 1 para acceder a la categoría actual
            Categoria categoriaSeleccionada = categorias[FiltroCategorias.value - 1];
            // Option j of FiltroSubcategorias maps to currentSubcategorias[j - 1]. Resetting value
            // to 0 keeps an index chosen under the previous category from being applied to this
            // one.
            currentSubcategorias = categoriaSeleccionada.Subcategorias;
            List<string> subcategoriasDropdown = new List<string> { "Todas" };
            foreach (var subcat in currentSubcategorias)
            {
                subcategoriasDropdown.Add(subcat.Nombre);
            }
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(subcategoriasDropdown);
            FiltroSubcategorias.value = 0;
        }

        // Una vez actualizados los dropdowns, aplicar los filtros actuales.
        AplicarFiltros();
    }

    /// <summary>
    /// Aplica los filtros de código, búsqueda general, categoría y subcategoría (con soporte de comodines).
    /// Luego ordena los productos por el valor numérico de su descripción y por la descripción.
    /// </summary>
    public void AplicarFiltros()
    {
        // Both fields are trimmed, and an empty field disables its filter. Matching ignores case
        // anyway, and the code filter is passed as typed.
        string codigoFiltro = searchCodigo.text.Trim();
        string busquedaGeneral = searchInputField.text.Trim().ToLower();

        // The result is a new list, so productosRegistrados is never reordered. Sorting is by the
        // first number in the description, then by the description text, e.g. "Perno 8", "Perno
        // 12", "Tuerca".
        productosActuales = productosRegistrados
            .Where(p =>
            {
                // Filtrado por código: si se ingresa algo en searchCodigo se compara con los campos de código del producto.
                if (!string.IsNullOrEmpty(codigoFiltro))
                {
                    // A code filter passes if any of the three code fields matches. Empty fields
                    // never match, so a product with no codes is excluded whenever a code is
                    // typed.
                    if (!FiltrarPorCriterio(p.CodigoInterno, codigoFiltro) &&
                        !FiltrarPorCriterio(p.CodigoProveedor, codigoFiltro) &&
                        !FiltrarPorCriterio(p.CodigoReferencia, codigoFiltro))
                        return false;
                }

                // Filtrado global en searchInputField.
                if (!string.IsNullOrEmpty(busquedaGeneral))
                {
                    if (!FiltrarBusquedaGeneral(p, busquedaGeneral))
                        return false;
                }

                // Filtrar por categoría seleccionada (si no es "Todas" en el dropdown)
                if (FiltroCategorias.value != 0)
                {
                    // A product without IdCategoria is excluded as soon as a specific category is
                    // chosen.
                    if (!p.IdCategoria.HasValue || p.IdCategoria.Value != categorias[FiltroCategorias.value - 1].Id)
                        return false;
                }

                // Filtrar por subcategoria seleccionada:
                if (FiltroSubcategorias.value != 0)
                {
                    // The Count check avoids indexing an empty list: a nonzero subcategory
                    // selection with no loaded subcategories excludes every product.
                    if (!p.IdSubcategoria.HasValue || currentSubcategorias.Count == 0 ||
                        p.IdSubcategoria.Value != currentSubcategorias[FiltroSubcategorias.value - 1].Id)
                        return false;
                }
                return true;
            })
            .OrderBy(p => ObtenerValorNumericoDeDescripcion(p.DescripcionProducto))
            .ThenBy(p => p.DescripcionProducto)
            .ToList();

        // Pagination is rebuilt on every filter pass, which returns the view to page 1.
        InicializarPaginacion(productosActuales.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// Limpia ambos campos de búsqueda y restablece productosActuales a la lista original.
    /// </summary>
    public void LimpiarFiltros()
    {
        // Clearing the texts raises their onValueChanged listeners when the text actually changes,
        // which runs AplicarFiltros before the copy below is assigned.
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;

        FiltroCategorias.value = 0;
        FiltroSubcategorias.value = 0;

        // This is a copy, so later changes to productosActuales never touch productosRegistrados.
        // It keeps the received order, not the sorted one.
        productosActuales = new List<ProductoResultado>(productosRegistrados);
        ActualizarPagina();
    }

    /// <summary>
    /// Verifica si el campo 'campo' coincide con 'filtro' usando MatchesWildcard.
    /// Un campo vacío nunca coincide.
    /// </summary>
    private bool FiltrarPorCriterio(string campo, string filtro)
    {
        // Null or empty fields never match, not even the pattern "*".
        if (string.IsNullOrEmpty(campo)) return false;
        return MatchesWildcard(campo, filtro);
    }

    /// <summary>
    /// Para búsqueda general, devuelve true si alguno de los campos de texto, nombres asociados,
    /// Oems o números de parte coincide con 'filtro'.
    /// </summary>
    private bool FiltrarBusquedaGeneral(ProductoResultado p, string filtro)
    {
        // Fields are tried in order and the first match wins. Marca, origen, categoria and
        // subcategoria names are looked up by id through DataManager for every product on every
        // filter pass.
        if (!string.IsNullOrEmpty(p.NombreCorto) && MatchesWildcard(p.NombreCorto, filtro)) return true;
        if (!string.IsNullOrEmpty(p.DescripcionProducto) && MatchesWildcard(p.DescripcionProducto, filtro)) return true;
        if (!string.IsNullOrEmpty(p.Medida) && MatchesWildcard(p.Medida, filtro)) return true;
        if (p.IdMarca.HasValue && MatchesWildcard(DataManager.Instance.GetMarca(p.IdMarca.Value), filtro)) return true;
        if (p.IdOrigen.HasValue && MatchesWildcard(DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value), filtro)) return true;
        if (p.IdCategoria.HasValue && MatchesWildcard(DataManager.Instance.GetCategoria(p.IdCategoria.Value), filtro)) return true;
        // The subcategory name needs both ids, so a product with IdSubcategoria but no IdCategoria
        // is not matched on it.
        if (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue &&
            MatchesWildcard(DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value), filtro)) return true;

        // Para cada uno de los productos, revisar todos los Oems y Numeros parte
        if (p.Oems != null && p.Oems.Any(oem => MatchesWildcard(oem, filtro))) return true;
        // Null Oems or NumerosParte lists are skipped, and one matching entry is enough.
        if (p.NumerosParte != null && p.NumerosParte.Any(np => MatchesWildcard(np, filtro))) return true;

        return false;
    }

    private bool EsCoincidenciaExacta(ProductoResultado p, string filtro)
    {
        if (!string.IsNullOrEmpty(p.NombreCorto) && p.NombreCorto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (!string.IsNullOrEmpty(p.DescripcionProducto) && p.DescripcionProducto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (!string.IsNullOrEmpty(p.Medida) && p.Medida.Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.IdMarca.HasValue && DataManager.Instance.GetMarca(p.IdMarca.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.IdOrigen.HasValue && DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.IdCategoria.HasValue && DataManager.Instance.GetCategoria(p.IdCategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue &&
            DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;

        // Para el numero parte y el Oem, basta con que alguno coincida completamente
        if (p.Oems != null && p.Oems.Any(oem => oem.Equals(filtro, StringComparison.OrdinalIgnoreCase))) return true;
        if (p.NumerosParte != null && p.NumerosParte.Any(np => np.Equals(filtro, StringComparison.OrdinalIgnoreCase))) return true;

        return false;
    }

    /// <summary>
    /// All matching ignores case. Text in double quotes must match the whole input, with '*' inside
    /// still a wildcard: "\"ab*\"" matches "abc" but not "xabc". Otherwise a leading '*' means
    /// ends-with, a trailing '*' means starts-with, both or neither mean contains, and an inner '*'
    /// alone means both parts appear in that order.
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        // Si el patrón está encerrado entre comillas, se espera una coincidencia exacta.
        if (pattern.Length > 1 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            // The Length > 1 check keeps a lone '"' out of this branch, where Substring(1, -1)
            // would throw. Two quotes alone give "^$", which only an empty input matches.
            string exactPattern = pattern.Substring(1, pattern.Length - 2);
            // Regex.Escape turns '*' into "\*", so replacing that pair restores it as ".*" while
            // every other regex character stays literal.
            string regexExacto = "^" + Regex.Escape(exactPattern).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(input, regexExacto, RegexOptions.IgnoreCase);
        }

        // Si no se define exacto, se elimina espacios sobrantes.
        pattern = pattern.Trim();
        // Trimming happens only outside quotes, so spaces inside quotes are significant.
        bool startsWithWildcard = pattern.StartsWith("*");
        bool endsWithWildcard = pattern.EndsWith("*");

        // Si hay un comodín embebido en medio (por ejemplo, "inicio*fin")
        // se trata como búsqueda "contiene".
        if (!startsWithWildcard && !endsWithWildcard && pattern.Contains("*"))
        {
            // Unanchored, so "ab*cd" matches "xxabyycdzz": the parts may sit anywhere as long as
            // they are in order.
            string regexEmbedded = ".*" + Regex.Escape(pattern).Replace("\\*", ".*") + ".*";
            return Regex.IsMatch(input, regexEmbedded, RegexOptions.IgnoreCase);
        }

        // Construir patrón base (sin comodines iniciales o finales)
        string basePattern = pattern;
        if (startsWithWildcard)
            basePattern = basePattern.Substring(1);
        // The length check covers "*", which is already empty after the first cut. Both "*" and
        // "**" end as ".*.*" and match anything.
        if (endsWithWildcard && basePattern.Length > 0)
            basePattern = basePattern.Substring(0, basePattern.Length - 1);

        // An inner '*' left after trimming is still a wildcard, e.g. "*a*b" matches inputs ending
        // in an 'a' followed later by a final 'b'.
        string escapedBase = Regex.Escape(basePattern).Replace("\\*", ".*");

        string finalPattern;
        if (startsWithWildcard && !endsWithWildcard)
        {
            // *base → coincidencia "acaba en" base
            finalPattern = ".*" + escapedBase + "$";
        }
        else if (!startsWithWildcard && endsWithWildcard)
        {
            // base* → coincidencia "comienza por" base
            finalPattern = "^" + escapedBase + ".*";
        }
        else if (startsWithWildcard && endsWithWildcard)
        {
            // *base* → coincidencia "contiene" base
            finalPattern = ".*" + escapedBase + ".*";
        }
        else
        {
            // There is no '*' here, so escaping alone is enough. Plain text is a contains match:
            // "12" matches "A120".
            finalPattern = ".*" + Regex.Escape(pattern) + ".*";
        }

        return Regex.IsMatch(input, finalPattern, RegexOptions.IgnoreCase);
    }


    // Enter o KeypadEnter aplican los filtros; Delete los limpia.
    private void Update()
    {
        // Input.GetKeyDown is read regardless of UI focus, so these keys act even while an input
        // field is being edited.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            LimpiarFiltros();
        }
    }

    public void LimpiarListaProductos()
    {
        // Child 0 is kept and only rows after it are destroyed. Destroy is deferred to the end of
        // the frame, so childCount does not shrink while the loop runs.
        if (ProductosTransform.childCount > 1)
        {
            for (int i = 1; i < ProductosTransform.childCount; i++)
                Destroy(ProductosTransform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Muestra la pantalla de carga y solicita la lista de productos de la sucursal actual a la API.
    /// </summary>
    public void SolicitarListaProductos()
    {
        OnCargaScreen.Raise();
        // Requires DataManager.Instance.sucursalActual to be set.
        ApiController.Instance.ListarProductosNegocio(DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarListaProductos()
    {
        // Suponiendo que la lista se recibe ya completa, se asigna a ambas listas.
        productosRegistrados = DataManager.Instance.productosVenta;
        // Both fields point at the same list instance as DataManager.Instance.productosVenta. It
        // is shown in received order and unfiltered until AplicarFiltros runs.
        productosActuales = productosRegistrados; // Inicialmente, se muestran todos.
        ListarProductos();
    }

    public void ListaResultado(List<ProductoResultado> list)
    {
        // The given list is shown as is, without filters or sorting, and productosRegistrados is
        // left unchanged.
        productosActuales = list;
        ListarProductos();
    }

    /// <summary>
    /// Muestra la lista de productos según la página actual y la paginación.
    /// </summary>
    public void ListarProductos()
    {
        LimpiarListaProductos();

        // An empty list returns before pagination is rebuilt, so paginacion and the total text
        // keep their previous values.
        if (productosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            return;
        }

        InicializarPaginacion(productosActuales.Count);
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, startPage: 1);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Muestra los productos de la página actual, usando productosActuales.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarListaProductos();
        if (productosActuales.Count == 0)
        {
            RespuestaConsulta("No hay productos disponibles.");
            return;
        }

        // Deshabilitar botones según sea la primera o última página
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Obtenemos el rango de índices para la página actual
        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        // The clamp keeps a partial last page from indexing past the end of the list.
        indiceFinal = Mathf.Min(indiceFinal, productosActuales.Count);

        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            ProductoResultado producto = productosActuales[i];
            FilaProductoVenta nuevo = Instantiate(filaProducto, ProductosTransform);
            // Numbering and row shading use the absolute index in productosActuales, so numbering
            // continues across pages and shading does not restart on each page.
            int numeroPos = i + 1; // Para mostrar la posición del producto en la lista

            PopularDatosProducto(numeroPos, nuevo, producto);

            if (i % 2 == 0)
                nuevo.Background.color = evenColor;
            else
                nuevo.Background.color = oddColor;
        }

        ActualizarTextoPaginacion();
    }

    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    private void PopularDatosProducto(int pos, FilaProductoVenta f, ProductoResultado p)
    {
        f.Numero.text = pos.ToString();
        f.CodInterno.text = p.CodigoInterno ?? "No ingresada";
        f.CodProveedor.text = p.CodigoProveedor ?? "No ingresada";
        f.Descripcion.text = p.DescripcionProducto ?? "No ingresada";

        if (f.Marca != null)
            f.Marca.text = p.IdMarca.HasValue ? GetMarcaById(p.IdMarca.Value) : "No ingresada";
        if (f.Subgrupo != null)
            f.Subgrupo.text = p.IdSubcategoria.HasValue ? GetSubcategoriaById(p.IdCategoria.Value, p.IdSubcategoria.Value) : "No ingresada";

        f.Medida.text = p.Medida ?? "No ingresada";
        f.Stock.text = p.TotalStock.HasValue ? p.TotalStock.Value.ToString() : "N/A";
        f.Ubicacion.text = p.NombreUbicacion ?? "N/A";
        // "N0" in es-ES prints no decimals and groups with '.', e.g. 1234567 becomes "1.234.567".
        f.Precio.text = p.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        // A missing stock shows "N/A" but is stored as 0.
        f.StockAmount = p.TotalStock.GetValueOrDefault();

        if (p.IdUbicacionStock != null)
            f.SetIdUbicacionStock(p.IdUbicacionStock.Value);

        f.SetId(p.Id);
    }

    public void RespuestaConsulta(string mensaje)
    {
        // Only logs to the Unity console; nothing is shown on screen.
        Debug.Log(mensaje);
    }

    /// <summary>
    /// Extrae el valor numérico de la descripción del producto (por ejemplo, "diámetro: 1(mm)").
    /// </summary>
    private double ObtenerValorNumericoDeDescripcion(string descripcion)
    {
        // Empty or numberless descriptions return double.MaxValue, so they sort after all numbered
        // ones. Only the first number counts, and a comma is read as the decimal point: "Disco
        // 12,5 x 3" gives 12.5, "M10x1.25" gives 10.
        if (string.IsNullOrEmpty(descripcion)) return double.MaxValue;
        Match numeroMatch = Regex.Match(descripcion, @"\d+([.,]\d+)?");
        if (numeroMatch.Success && double.TryParse(numeroMatch.Value.Replace(',', '.'),
            NumberStyles.Any, CultureInfo.InvariantCulture, out double numero))
        {
            return numero;
        }
        return double.MaxValue;
    }

    public string GetMarcaById(int id)
    {
        return DataManager.Instance.GetMarca(id);
    }
    public string GetCategoriaById(int id)
    {
        return DataManager.Instance.GetCategoria(id);
    }
    public string GetSubcategoriaById(int id, int idSubcat)
    {
        return DataManager.Instance.GetSubcategoria(id, idSubcat);
    }
}
