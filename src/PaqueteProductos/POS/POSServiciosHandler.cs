/*
 * Shows a branch's services in a paged, striped table and filters them by an id pattern, a
 * name/description pattern and service type. OnEnable fills the type dropdown from DataManager,
 * asks the API for the branch's services, and hooks up the paging buttons and search fields.
 * ActualizarListaServicios loads DataManager's services into serviciosRegistrados. Each filter
 * pass rebuilds serviciosActuales from that list, resets pagination to page 1 and redraws. All
 * drawing goes through ActualizarPagina, which clears old rows and creates one FilaServicioVenta
 * for each item in the current page's index range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class POSServiciosHandler : MonoBehaviour
{
    // Events
    public GameEventSO OnCargaScreen;

    // UI
    public Color oddColor;
    public Color evenColor;

    // Configuración de paginación
    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    // Datos
    [SerializeField] private int elementosPorPagina = 10;
    /// <summary>
    /// The unfiltered source list, which is the same list object as DataManager.Instance.servicios;
    /// filtering builds new lists with ToList and never changes it.
    /// </summary>
    private List<Servicio> serviciosRegistrados = new();
    /// <summary>
    /// The list that paging and drawing read, either the filtered result or the source list itself.
    /// </summary>
    private List<Servicio> serviciosActuales = new(); // Para los resultados filtrados.
    private Paginacion paginacion;
    public FilaServicioVenta filaServicio;
    public Transform ServiciosTransform;

    // Campos de filtrado
    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;
    public GameEventStringSO Modal;

    /// <summary>
    /// Mirrors DataManager.Instance.tiposServicios; entry i appears as dropdown option i + 1
    /// because option 0 is "Todas".
    /// </summary>
    [SerializeField] public List<TipoServicio> categorias = new();

    private void OnEnable()
    {
        // Runs before the request and before any listener is added, so the dropdown options
        // already line up with categorias when AplicarFiltros indexes it.
        ActualizarDropdowns();

        SolicitarListaDeServicios();
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        searchInputField.onValueChanged.AddListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.AddListener(OnCambioBusquedaCodigo);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        searchInputField.onValueChanged.RemoveListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.RemoveListener(OnCambioBusquedaCodigo);
    }

    private void OnCambioBusquedaGeneral(string a)
    {
        AplicarFiltros();
    }

    private void OnCambioBusquedaCodigo(string a)
    {
        AplicarFiltros();
    }

    public void ActualizarDropdowns()
    {
        categorias = DataManager.Instance.tiposServicios;

        // Primero las categorías:
        List<string> categoriasDropdown = new List<string> { "Todas" };
        foreach (var cat in categorias)
        {
            categoriasDropdown.Add(cat.TipoServicioNombre);
        }
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(categoriasDropdown);
        // Se deja como valor 0 (en este caso, "Todas")
        FiltroCategorias.value = 0;
    }

    /// <summary>
    /// Solicita a la API la lista de servicios de la sucursal actual.
    /// </summary>
    public void SolicitarListaDeServicios()
    {
        ApiController.Instance.ObtenerServicios(
            DataManager.Instance.sucursalActual.id
         );
    }

    /// <summary>
    /// Método para actualizar la lista registrada a partir del DataManager y mostrarla.
    /// </summary>
    public void ActualizarListaServicios()
    {
        serviciosRegistrados = DataManager.Instance.servicios;
        // Shares the reference instead of copying, so until a filter runs both fields point at the
        // DataManager list.
        serviciosActuales = serviciosRegistrados;
        ListarServicios();
    }

    public void ListaResultado(List<Servicio> list)
    {
        serviciosActuales = list;
        ListarServicios();
    }

    public void ListarServicios()
    {
        LimpiarListaServicios();

        if (serviciosActuales.Count == 0)
        {
            RespuestaConsulta("No se encontraron servicios.");
            return;
        }

        // Recreating Paginacion on every listing sends the view back to page 1 whenever the data
        // or the filters change.
        InicializarPaginacion(serviciosActuales.Count);
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, startPage: 1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {
        LimpiarListaServicios();

        if (serviciosActuales.Count == 0)
        {
            RespuestaConsulta("No hay servicios disponibles.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        // Keeps the loop from reading past the list if the page's final index is larger than the
        // item count.
        indiceFinal = Mathf.Min(indiceFinal, serviciosActuales.Count);

        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Servicio servicio = serviciosActuales[i];
            FilaServicioVenta nuevaFila = Instantiate(filaServicio, ServiciosTransform);
            // Numbering comes from the absolute index, so it runs on across pages instead of
            // restarting at 1.
            int numeroPos = i + 1;
            PopularDatosServicio(numeroPos, nuevaFila, servicio);
            // Parity also comes from the absolute index, so the striping stays consistent from one
            // page to the next.
            nuevaFila.Background.color = (i % 2 == 0) ? evenColor : oddColor;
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

    private void LimpiarListaServicios()
    {
        if (ServiciosTransform.childCount > 1)
        {
            // Child 0 is kept. Destroy is deferred until the end of the frame, so childCount stays
            // the same while this loop walks forward by index.
            for (int i = 1; i < ServiciosTransform.childCount; i++)
            {
                Destroy(ServiciosTransform.GetChild(i).gameObject);
            }
        }
    }

    private void PopularDatosServicio(int pos, FilaServicioVenta f, Servicio s)
    {
        f.Numero.text = pos.ToString();
        f.IdServicio.text = s.Id.ToString();
        f.Categoria.text = DataManager.Instance.ObtenerNombreTipoServicioPorId(s.IdTipoServicio);
        f.Nombre.text = s.Nombre;
        f.Descripcion.text = s.Descripcion;
        f.Precio.text = s.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.HH.text = ConvertirMinutosAHoras(s.Minutos.GetValueOrDefault());
        f.SetId(s.Id);
    }

    public string ConvertirMinutosAHoras(int minutos)
    {
        // Example: 125 minutes gives 2 and 5, so the text is "2 Horas 5 min"; 60 gives "1 Hora";
        // 0, or any negative value, ends in the "0 min" fallback.
        int horas = minutos / 60;
        int minutosRestantes = minutos % 60;
        string tiempoFormateado = "";

        if (horas > 0)
        {
            tiempoFormateado += horas == 1 ? $"{horas} Hora" : $"{horas} Horas";
        }
        if (minutosRestantes > 0)
        {
            if (horas > 0)
                tiempoFormateado += " ";
            tiempoFormateado += $"{minutosRestantes} min";
        }
        return string.IsNullOrEmpty(tiempoFormateado) ? "0 min" : tiempoFormateado;
    }

    public void RespuestaConsulta(string mensaje)
    {
    }

    /// <summary>
    /// Verifica si la cadena 'input' coincide con el patrón 'pattern', 
    /// donde '*' es un comodín. Soporta:
    /// - "*texto"   => termina en "texto"
    /// - "texto*"   => comienza con "texto"
    /// - "*texto*"  => contiene "texto"
    /// - Con o sin comillas de exactitud, etc.
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        // 1) Si pattern empieza y termina con comillas, exige COINCIDENCIA EXACTA (sin distinguir mayúsculas y minúsculas):
        if (pattern.Length > 1 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            // Example: the quoted input "abc*" becomes abc*, which turns into ^abc.*$ and matches
            // "ABCdef" but not "xabc".
            string exactPattern = pattern.Substring(1, pattern.Length - 2);
            // Regex.Escape turns each * into \*, and the Replace then turns that back into .*, so
            // stars inside quotes still work as wildcards.
            string regexExacto = "^" + Regex.Escape(exactPattern).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(input, regexExacto, RegexOptions.IgnoreCase);
        }

        // 2) Sin comillas, se trim y se comprueba si el patrón es "contains" 
        //    o "comienza por" o "acaba en".
        pattern = pattern.Trim();
        bool startsWithWildcard = pattern.StartsWith("*");
        bool endsWithWildcard = pattern.EndsWith("*");

        // Extraer base sin comodines iniciales o finales
        string basePattern = pattern;
        if (startsWithWildcard)
            basePattern = basePattern.Substring(1);
        // The length check covers a lone "*": after the first Substring the base is empty, so the
        // final pattern is .*.* and every input matches.
        if (endsWithWildcard && basePattern.Length > 0)
            basePattern = basePattern.Substring(0, basePattern.Length - 1);

        // Any star left in the middle, as in "*a*b", becomes .* as well, so that pattern matches
        // text with an "a" that is later followed by a "b".
        string escapedBase = Regex.Escape(basePattern).Replace("\\*", ".*");

        string finalPattern;
        if (startsWithWildcard && !endsWithWildcard)
        {
            // *base → coincide si "acaba en" base
            finalPattern = ".*" + escapedBase + "$";
        }
        else if (!startsWithWildcard && endsWithWildcard)
        {
            // base* → coincide si "comienza por" base
            finalPattern = "^" + escapedBase + ".*";
        }
        else if (startsWithWildcard && endsWithWildcard)
        {
            // *base* → "contiene" base
            finalPattern = ".*" + escapedBase + ".*";
        }
        else
        {
            // Sin comodines
            finalPattern = ".*" + Regex.Escape(pattern) + ".*";
        }

        return Regex.IsMatch(input, finalPattern, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Método de ejemplo para llamar la búsqueda a partir de
    /// la pulsación de un botón u otro evento descriptivo.
    /// </summary>
    public void EjecutarBusqueda()
    {
        AplicarFiltros();
    }

    public void LimpiarFiltros()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        // Copies the source list so later changes to serviciosActuales cannot affect
        // serviciosRegistrados; the category dropdown keeps its current value.
        serviciosActuales = new List<Servicio>(serviciosRegistrados);
        ListarServicios();
    }

    public void AplicarFiltros()
    {
        string codigoFiltro = searchCodigo.text.Trim();
        string busquedaGeneral = searchInputField.text.Trim();

        serviciosActuales = serviciosRegistrados.Where(s =>
        {
            // Filtrado por código
            if (!string.IsNullOrEmpty(codigoFiltro))
            {
                // Matches against the decimal id text, so "12*" accepts ids 12, 120 and 1234, and
                // a plain "12" accepts any id containing 12.
                if (!MatchesWildcard(s.Id.ToString(), codigoFiltro))
                    return false;
            }

            // Filtrado global
            if (!string.IsNullOrEmpty(busquedaGeneral))
            {
                // No lowercasing is needed here because MatchesWildcard always matches with
                // IgnoreCase.
                if (!MatchesWildcard(s.Nombre, busquedaGeneral) &&
                    !MatchesWildcard(s.Descripcion, busquedaGeneral))
                    return false;
            }

            // Filtrar por categoría seleccionada
            if (FiltroCategorias.value != 0)
            {
                // Dropdown option n maps to categorias[n - 1]. The dropdown has no listener of its
                // own, so its value is only read when a filter pass runs.
                if (s.IdTipoServicio != categorias[FiltroCategorias.value - 1].Id)
                    return false;
            }
            return true;
        }).ToList();

        InicializarPaginacion(serviciosActuales.Count);
        ActualizarPagina();
    }

}
