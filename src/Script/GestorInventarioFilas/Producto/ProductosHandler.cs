using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;
using UnityEngine.UI;
using System.Text.RegularExpressions;

/// <summary>
/// Lists the products from DataManager with code, text and category filters, and shows them one
/// page at a time as FilaProducto rows under ColumnTransform.
/// </summary>
public class ProductosHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;
    public Color oddColor;
    public Color evenColor;
    public FilaProducto filaProducto;
    public Transform ColumnTransform;
    [SerializeField] private TMP_Text OutConsultaText;
    [SerializeField] private TMP_Text OutDocumentoConsultaText;
    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;
    [SerializeField] public List<Categoria> categorias = new List<Categoria>();
    private List<Subcategoria> currentSubcategorias = new List<Subcategoria>();
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;
    public TMP_InputField searchNDocumento;
    [Header("Ventanas")]
    [Space]
    [SerializeField] private GameObject[] Ventanas;
    public GameObject ProductosPanel;
    public GameObject ClasificacionesPanel;
    public GameObject ProveedoresPanel;
    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;
    [SerializeField] private int elementosPorPagina = 10;
    private Dictionary<int, string> marcaNombres = new Dictionary<int, string>();
    private Dictionary<int, string> origenNombres = new Dictionary<int, string>();
    private List<Producto> ProductosRegistrados = new List<Producto>();
    private List<Producto> ProductosActuales = new List<Producto>();
    public GameEventStringSO Modal;
    /// <summary>
    /// Runs on every enable: it hides all panels, requests the startup data and reopens the
    /// products panel. The page buttons are wired here and unwired in OnDisable, so re-enabling
    /// never adds a second listener.
    /// </summary>
    private void OnEnable()
    {
        CerrarVentanas();
        DatosDeArranque();
        PopularDiccionariosMarcaOrigen();
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        ProductosPanel.SetActive(true);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// Start runs once, so the category listener is added only once. Both dropdowns start with only
    /// "Todas" at index 0, and every filter reads index 0 as "no filter".
    /// </summary>
    void Start()
    {
        // Initialize the dropdowns
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(new List<string> { "Todas" });
        FiltroCategorias.value = 0;
        FiltroCategorias.onValueChanged.AddListener(value => OnCategoriaChanged());

        FiltroSubcategorias.ClearOptions();
        FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
        FiltroSubcategorias.value = 0;
    }

    /// <summary>
    /// These keys are read globally, whichever input field has focus, so Delete clears every filter
    /// and redraws the full list.
    /// </summary>
    void Update()
    {
        // Trigger search when the input field is submitted (pressing Enter)
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }

        // Clear fields when the delete key is pressed
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            LimpiarFiltros();
        }
    }

    /// <summary>
    /// Option index i in FiltroCategorias maps to categorias[i - 1], because index 0 is always
    /// "Todas". Rebuilding the categories also resets the subcategory dropdown through
    /// OnCategoriaChanged.
    /// </summary>
    public void ActualizarDropdowns()
    {
        categorias = DataManager.Instance.categorias;

        // Populate the first dropdown with categories
        List<string> categoryNames = new List<string> { "Todas" };
        foreach (var categoria in categorias)
        {
            categoryNames.Add(categoria.Nombre);
        }

        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(categoryNames);
        FiltroCategorias.value = 0; // Set to "Todas" when the dropdown is loaded
        // Ensure the subcategory dropdown is also set
        OnCategoriaChanged();
    }

    // Called when the category dropdown changes
    public void OnCategoriaChanged()
    {
        // currentSubcategorias must stay in step with the subcategory options, because
        // AplicarFiltros indexes it with FiltroSubcategorias.value - 1.
        if (FiltroCategorias.value == 0)
        {
            // If "Todas" is selected in the first dropdown, clear the second dropdown
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
            FiltroSubcategorias.value = 0; // Set to "Todas" for subcategories
            currentSubcategorias = new List<Subcategoria>();
            return;
        }

        // Get the selected category
        Categoria selectedCategory = categorias[FiltroCategorias.value - 1]; // Minus one because we added "Todas"
        currentSubcategorias = selectedCategory.Subcategorias;

        // Populate the second dropdown with subcategories of the selected category
        List<string> subcategoryNames = new List<string> { "Todas" };
        foreach (var subcategoria in currentSubcategorias)
        {
            subcategoryNames.Add(subcategoria.Nombre);
        }

        FiltroSubcategorias.ClearOptions();
        FiltroSubcategorias.AddOptions(subcategoryNames);
        FiltroSubcategorias.value = 0; // Set to "Todas" when selecting a category
    }

    /// <summary>
    /// A product must pass all four conditions, and within the code condition any one of the three
    /// codes may match. Results sort by the first number in the description, then by the text, so
    /// "Disco 8mm" comes before "Disco 12mm" even though "12" sorts first as text.
    /// </summary>
    public void AplicarFiltros()
    {
        // Clears any earlier message, such as "0 Productos encontrados.", before the new result is
        // drawn.
        RespuestaConsulta("");
        string codigoFiltro = searchCodigo.text.Trim();
        // Both inputs are trimmed, so whitespace alone counts as empty and turns that filter off.
        // Lowercasing does not change matching, because MatchesWildcard ignores case.
        string busquedaGeneral = searchInputField.text.Trim().ToLower();
        
        // Limpiar y actualizar los productos actuales
        ProductosActuales = ProductosRegistrados
            .Where(p =>
                // Búsqueda por código (prioridad alta)
                (string.IsNullOrEmpty(codigoFiltro) || 
                 FiltrarPorCriterio(p.CodigoInterno, codigoFiltro) ||
                 FiltrarPorCriterio(p.CodigoProveedor, codigoFiltro) ||
                 FiltrarPorCriterio(p.CodigoReferencia, codigoFiltro)) &&
                
                // Búsqueda general por nombre, descripción, marca, origen, categoría o subcategoría
                (string.IsNullOrEmpty(busquedaGeneral) ||
                 FiltrarBusquedaGeneral(p, busquedaGeneral)) &&
                
                // Filtro por categoría y subcategoría (si se han seleccionado)
                (FiltroCategorias.value == 0 ||
                 (p.IdCategoria.HasValue && p.IdCategoria.Value == categorias[FiltroCategorias.value - 1].Id)) &&
                (FiltroSubcategorias.value == 0 ||
                 (p.IdSubcategoria.HasValue && currentSubcategorias.Count > 0 && p.IdSubcategoria.Value == currentSubcategorias[FiltroSubcategorias.value - 1].Id))
            ).OrderBy(p => ObtenerValorNumericoDeDescripcion(p.DescripcionProducto))
             .ThenBy(p => p.DescripcionProducto)
             .ToList();
        
        ListarProductos();
    }

    public void EjecutarBusqueda()
    {
        AplicarFiltros();
    }

    /// <summary>
    /// This only validates the number and asks the API for the documents of the current branch.
    /// Products are filtered separately, from DataManager.Instance.documentos, in
    /// FiltrarBusquedaDeProductoPorDocumentosEncontrados.
    /// </summary>
    public void BuscarPorDocumento()
    {
        // Limpiar mensajes previos
        OutDocumentoConsultaText.text = "";

        // Obtener el número de documento
        string numeroDocumentoStr = searchNDocumento.text.Trim();

        // Validar si el número de documento está vacío
        if (string.IsNullOrEmpty(numeroDocumentoStr))
        {
            OutDocumentoConsultaText.text = "Debe ingresar un número de documento.";
            return;
        }

        // Intentar convertir el número de documento a entero
        if (!int.TryParse(numeroDocumentoStr, out int numeroDocumento))
        {
            OutDocumentoConsultaText.text = "El número de documento debe ser un valor numérico válido.";
            return;
        }

        // Llamar al método del ApiController para consultar los documentos
        ApiController.Instance.ObtenerDocumentosPorNumero(DataManager.Instance.sucursalActual.id, numeroDocumento);
    }

    /// <summary>
    /// Item codes are matched against Producto.Id, not against CodigoInterno, and items without a
    /// Codigo are skipped. Each registered product appears at most once, however many documents or
    /// items name it.
    /// </summary>
    public void FiltrarBusquedaDeProductoPorDocumentosEncontrados()
    {
        // Obtener el número de documento del searchbar
        string numeroDocumentoStr = searchNDocumento.text.Trim();        
        OutDocumentoConsultaText.text = "";

        if (string.IsNullOrEmpty(numeroDocumentoStr))
        {
            OutDocumentoConsultaText.text = "Debe ingresar un número de documento.";
            return;
        }

        // Intentar convertir el número de documento a entero
        if (!int.TryParse(numeroDocumentoStr, out int numeroDocumento))
        {
            OutDocumentoConsultaText.text = "El número de documento debe ser numérico.";
            return;
        }

        // Buscar todos los documentos con el mismo número
        List<Documento> documentosEncontrados = DataManager.Instance.documentos
            .Where(d => d.NumeroDocumento == numeroDocumento)
            .ToList();

        // Verificar si se encontraron documentos
        if (documentosEncontrados.Count == 0)
        {
            OutDocumentoConsultaText.text = "No se encontraron documentos con ese número.";
            return;
        }

        // Extrae los productos que pertenecen a los documentos encontrados
        HashSet<int> codigosEncontrados = new HashSet<int>(
            documentosEncontrados
                .SelectMany(doc => doc.ListaItem.Items)
                .Where(item => item.Codigo.HasValue)
                .Select(item => item.Codigo.Value)
        );
        // Filtrar los productos y actualizar los productos actuales mostrados
        ProductosActuales = ProductosRegistrados.Where(p => codigosEncontrados.Contains(p.Id)).ToList();

        // Verificar si se encontraron productos
        if (ProductosActuales.Count == 0)
        {
            OutDocumentoConsultaText.text = "No se encontraron productos en los documentos.";
        }
        else
        {
            OutDocumentoConsultaText.text = $"{ProductosActuales.Count} producto(s) encontrados en los documentos.";
        }

        ListarProductos();

    }

    /// <summary>
    /// If the category was not already at index 0, setting it fires OnCategoriaChanged, and the
    /// subcategory options shrink back to "Todas".
    /// </summary>
    public void LimpiarFiltros()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        searchNDocumento.text = string.Empty;

        FiltroCategorias.value = 0; // Set to "Todas" for categories
        FiltroSubcategorias.value = 0; // Set to "Todas" for subcategories

        // A copy, so after clearing, ProductosActuales never shares a list with
        // ProductosRegistrados.
        ProductosActuales = new List<Producto>(ProductosRegistrados);
        ListarProductos();
    }

    /// <summary>
    /// An empty field never matches, not even the pattern "*".
    /// </summary>
    bool FiltrarPorCriterio(string campo, string filtro)
    {
        if (string.IsNullOrEmpty(campo)) return false;
        return MatchesWildcard(campo, filtro);
    }
    
    /// <summary>
    /// Fields are tried in order and the first match wins. The subcategory name needs both ids
    /// because it is looked up within its category.
    /// </summary>
    bool FiltrarBusquedaGeneral(Producto p, string filtro)
    {
        if (!string.IsNullOrEmpty(p.NombreCorto) && MatchesWildcard(p.NombreCorto, filtro))
            return true;
            
        if (!string.IsNullOrEmpty(p.DescripcionProducto) && MatchesWildcard(p.DescripcionProducto, filtro))
            return true;
            
        if (!string.IsNullOrEmpty(p.Medida) && MatchesWildcard(p.Medida, filtro))
            return true;
            
        if (p.IdMarca != null && MatchesWildcard(GetMarcaById((int)p.IdMarca), filtro))
            return true;
            
        if (p.IdOrigen != null && MatchesWildcard(DataManager.Instance.GetNombreOrigenById((int)p.IdOrigen), filtro))
            return true;
            
        if (p.IdCategoria != null && MatchesWildcard(GetCategoriaById((int)p.IdCategoria), filtro))
            return true;
            
        if (p.IdSubcategoria != null && p.IdCategoria != null && 
            MatchesWildcard(GetSubcategoriaById((int)p.IdCategoria, (int)p.IdSubcategoria), filtro))
            return true;
            
        // Búsqueda en OEMs
        if (p.Oems != null && p.Oems.Any(oem => MatchesWildcard(oem, filtro)))
            return true;
            
        // Búsqueda en números de parte
        if (p.NumerosParte != null && p.NumerosParte.Any(np => MatchesWildcard(np, filtro)))
            return true;
            
        return false; // Si no hay coincidencias en ningún campo
    }
    
    /// <summary>
    /// Pattern rules, all case-insensitive: a quoted pattern must equal the whole field, "abc*"
    /// must start the field, "*abc" must end it, and "abc", "*abc*" and "a*c" may occur anywhere. A
    /// plain "abc" therefore matches "xabcx". An empty input or pattern never matches.
    /// </summary>
    bool MatchesWildcard(string input, string pattern)
    {
        if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(pattern))
            return false;

        // Si el patrón está entre comillas, buscar exactamente esa frase
        if (pattern.Length > 1 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            string exactPhrase = pattern.Substring(1, pattern.Length - 2);
            string exactMatchRegex = "^" + Regex.Escape(exactPhrase).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(input, exactMatchRegex, RegexOptions.IgnoreCase);
        }
        
        // No usar TrimStart/TrimEnd con caracteres, ya que eliminaría todos los asteriscos consecutivos
        pattern = pattern.Trim();
        bool startsWithWildcard = pattern.StartsWith("*");
        bool endsWithWildcard = pattern.EndsWith("*");
        
        // Si hay asteriscos en medio del patrón, usar búsqueda insensible a mayúsculas/minúsculas
        if (!startsWithWildcard && !endsWithWildcard && pattern.Contains("*"))
        {
            // Patrón con asteriscos en medio (ej. "v*xx")
            string midPatternRegex = ".*" + Regex.Escape(pattern).Replace("\\*", ".*") + ".*";
            return Regex.IsMatch(input, midPatternRegex, RegexOptions.IgnoreCase);
        }
        
        // Patrones simples con asteriscos al inicio o final
        string cleanPattern = pattern;
        // A pattern of just "*" is both leading and trailing. After the first cut, cleanPattern is
        // empty, and the Length check avoids a Substring that would throw. The resulting ".*.*"
        // matches any non-empty field.
        if (startsWithWildcard) cleanPattern = cleanPattern.Substring(1);
        if (endsWithWildcard && cleanPattern.Length > 0) cleanPattern = cleanPattern.Substring(0, cleanPattern.Length - 1);

        // Escape de los caracteres especiales para regex
        string escapedPattern = Regex.Escape(cleanPattern).Replace("\\*", ".*");

        // Convertir el patrón de wildcard a expresión regular
        string regexPattern;
        if (startsWithWildcard && !endsWithWildcard)
        {
            // Búsqueda al final: *texto
            regexPattern = ".*" + escapedPattern + "$";
        }
        else if (!startsWithWildcard && endsWithWildcard)
        {
            // Búsqueda al inicio: texto*
            regexPattern = "^" + escapedPattern + ".*";
        }
        else if (startsWithWildcard && endsWithWildcard)
        {
            // Búsqueda en medio: *texto*
            regexPattern = ".*" + escapedPattern + ".*";
        }
        else
        {
            // Sin asteriscos, buscar exactamente
            regexPattern = ".*" + Regex.Escape(pattern) + ".*";
        }

        // Hacer la comparación insensible a mayúsculas y minúsculas
        return Regex.IsMatch(input, regexPattern, RegexOptions.IgnoreCase);
    }

    // Diccionarios para búsquedas rápidas de IDs
    private void PopularDiccionariosMarcaOrigen()
    {
        // Cleared first because this runs on every enable. Repeated ids keep the first name, since
        // Dictionary.Add throws on a duplicate key.
        marcaNombres.Clear();
        origenNombres.Clear();
        
        foreach (var marca in DataManager.Instance.marcas)
        {
            if (!marcaNombres.ContainsKey(marca.Id))
                marcaNombres.Add(marca.Id, marca.Nombre);
        }
        
        foreach (var origen in DataManager.Instance.origenes)
        {
            if (!origenNombres.ContainsKey(origen.Id))
                origenNombres.Add(origen.Id, origen.Nombre);
        }
    }

    /* Métodos de paginación y UI */

    public void InicializarPaginacion(int total)
    {
        // Every new result set restarts at page 1.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// The loading screen is hidden here only when products are already cached. When the list has
    /// to be requested, it stays raised after this method returns.
    /// </summary>
    public void DatosDeArranque()
    {
        // Mostrar el objeto de carga
        OnCargaScreen.Raise();

        ApiController.Instance.ObtenerDescuentosProductosPorSucursal(DataManager.Instance.sucursalActual.id);
        ApiController.Instance.ObtenerDescuentosServiciosPorSucursal(DataManager.Instance.sucursalActual.id);

        ApiController.Instance.ListarCategorias();
        ApiController.Instance.ListarMarcas();
        ApiController.Instance.ListarMedidas();
        ApiController.Instance.ListarUbicaciones();
        
        if (DataManager.Instance.productos == null || DataManager.Instance.productos.Count == 0)
            SolicitarListaProductos();
        else
        {
            // Ocultar el objeto de carga
            OffCargaScreen.Raise();
            ListarProductos();
        }
    }

    public void LimpiarLista()
    {
        // The first child of ColumnTransform is never destroyed. Destroy takes effect at the end
        // of the frame, so childCount does not shrink during the loop and every later child is
        // reached.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
                Destroy(ColumnTransform.GetChild(i).gameObject);
        }
    }

    public void CerrarVentanas()
    {
        foreach (var panel in Ventanas)
        {
            panel.SetActive(false);
        }
    }

    // producto
    public void SolicitarListaProductos()
    {
        ApiController.Instance.ListarTodosLosProductos();
    }

    /// <summary>
    /// ProductosActuales and ProductosRegistrados refer to the same list here. The filters replace
    /// ProductosActuales with new lists rather than editing it, so the registered list is left as
    /// it is.
    /// </summary>
    public void ActualizarListaProductos()
    {
        ProductosRegistrados = DataManager.Instance.productos;
        ProductosActuales = ProductosRegistrados;
        ListarProductos();
    }

    public void ListaResultado(List<Producto> list)
    {
        ProductosActuales = list;
        ListarProductos();
    }

    /// <summary>
    /// When nothing matches, paginacion and the page labels keep their earlier values.
    /// </summary>
    public void ListarProductos()
    {
        LimpiarLista();
        
        if (ProductosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            return;
        }

        InicializarPaginacion(ProductosActuales.Count);
        ActualizarPagina();
    }

    // Método para actualizar los elementos visibles en la página actual
    public void ActualizarPagina()
    {
        LimpiarLista();

        if (ProductosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            return;
        }

        // Actualiza la interactividad de los botones según si es la primera o última página
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Calcula el índice inicial y final de los elementos que se deben mostrar en la página actual
        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        // Clamped to Count, so the last page never reads past the list, whatever
        // ObtenerIndiceFinal returns.
        indiceFinal = Mathf.Min(indiceFinal, ProductosActuales.Count);

        // Itera a través de los elementos de la página actual y los muestra
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Producto producto = ProductosActuales[i];
            FilaProducto _row = Instantiate(filaProducto, ColumnTransform);
            int pos = i + 1;
            PopularDatosProducto(pos, _row, producto);

            // Even indices, shown as rows 1, 3, 5, get evenColor.
            if (i % 2 == 0)
            {
                _row.Background.color = evenColor;
            }
            else
            {
                _row.Background.color = oddColor;
            }
        }
        // Actualiza el texto de la página actual en la UI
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

    // Método para actualizar el texto de la página actual en la UI
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    // UI Utils
    private void PopularDatosProducto(int pos, FilaProducto f, Producto p)
    {
        // ?? replaces only null, so an empty string shows as a blank cell.
        f.Numero.text = pos.ToString();
        f.CodInterno.text = p.CodigoInterno ?? "No ingresado";
        f.CodRef.text = p.CodigoReferencia ?? "No ingresado";
        f.CodProveedor.text = p.CodigoProveedor ?? "No ingresado";
        f.Nombre.text = p.NombreCorto ?? "No ingresado";
        f.Descripcion.text = p.DescripcionProducto ?? "No ingresada";
        f.Medida.text = p.Medida ?? "No ingresada";
        // The hyphens are literal in this format, so the separator does not depend on the culture.
        f.FechaModificacion.text = p.FechaModificacion.ToString("dd-MM-yyyy");

        f.OEMs.text = p.Oems != null && p.Oems.Count > 0 ?
        string.Join("; ", p.Oems) : "No ingresado";

        f.NPartes.text = p.NumerosParte != null && p.NumerosParte.Count > 0 ?
        string.Join("; ", p.NumerosParte) : "No ingresado";

        f.Marca.text = p.IdMarca != null ?
        GetMarcaById((int)p.IdMarca) : "No ingresada";

        f.Origen.text = p.IdOrigen != null ?
        DataManager.Instance.GetNombreOrigenById((int)p.IdOrigen) : "No ingresado";

        f.SetId(p.Id);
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

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        OutConsultaText.text = mensaje;
    }
    
    // Método auxiliar para extraer valores numéricos de las descripciones para ordenamiento
    private double ObtenerValorNumericoDeDescripcion(string descripcion)
    {
        // A description that is empty or has no number returns double.MaxValue and sorts after all
        // numbered ones.
        if (string.IsNullOrEmpty(descripcion))
            return double.MaxValue;
            
        // Buscar patrones numéricos en la cadena (como 95.7 en "25º- 95.7mm")
        var match = Regex.Match(descripcion, @"\d+([.,]\d+)?");
        
        if (match.Success)
        {
            // Convertir la coma a punto si es necesario (formato inglés vs español)
            string valorStr = match.Value.Replace(',', '.');
            if (double.TryParse(valorStr, NumberStyles.Any, CultureInfo.InvariantCulture, out double valor))
            {
                return valor;
            }
        }
        
        // Si no se encuentra ningún valor numérico, mover al final
        return double.MaxValue;
    }
}
