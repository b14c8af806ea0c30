/*
 * Lists the current branch's quotation documents as pages of rows, filters them, and loads a
 * chosen one into the point-of-sale view. SolicitarCotizaciones only raises the loading event and
 * dispatches the API query. ActualizarListaCotizaciones later points documentosActuales at the
 * DataManager document list. ListarCotizaciones then builds a fresh Paginacion at page 1, and
 * ActualizarPagina renders the rows for the current page. The page buttons move that Paginacion
 * and re-render, so ListarCotizaciones must have built it before either button is pressed. Filters
 * always restart from the full DataManager list, and CargarCotizacion hands the chosen document
 * back to DataManager.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CotizacionesHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text TituloText;

    public GameEventSO OnCargaScreen;

    /// <summary>
    /// Rows per page, passed to every Paginacion built in InicializarPaginacion. The inspector
    /// value overrides the default of 50.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;

    /// <summary>
    /// Either the same list object as DataManager.Instance.documentos or a new filtered list.
    /// Paginacion indices always refer to this list, so after replacing it ListarCotizaciones must
    /// run to rebuild the pagination.
    /// </summary>
    private List<Documento> documentosActuales = new (); // Lista de documentos que se están mostrando actualmente
    public Color oddColor;
    public Color evenColor;

    [Header ("Textos Documento")]
    [Space]
    [SerializeField] private TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]
    [SerializeField] private TMP_Text Rut_Text;
    [SerializeField] private TMP_Text NombreCliente_Text;

    [Header("Paginacion Voucher")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    private Paginacion paginacion;

    public FilaVoucher filaVoucher;
    public Transform ColumnTransform;

    public PosHandler POS;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;

    /// <summary>
    /// The last document loaded by CargarCotizacion, also published to DataManager as both the
    /// consulted document and the one to print.
    /// </summary>
    private Documento documentoConsultado = new();


    public GameObject BotonVoucher;
    public GameObject BotonModificarVoucher;
    public GameObject BotonCotizacion;
    public GameObject BotonAnularVoucher;

    
    private void OnEnable()
    {

        // Suscribirse al evento
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

    }

    private void OnDisable()
    {
        // Resets the detail labels to "-" so a reopened screen does not show the previously loaded
        // quotation.
        LimpiarTextos();
        // Darse de baja del evento
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);

    }


    public void SolicitarCotizaciones()
    {
        // Muestra carga screen
        OnCargaScreen.Raise();

        // Despacha la consulta de cotizaciones al ApiController
        // Ya actualiza sola en el evento
        ApiController.Instance.ObtenerDocumentosPorTipoYSucursal(DataManager.Instance.sucursalActual.id, 4);

    }

    // Este metodo actualiza las listas desde el DataManager
    public void ActualizarListaCotizaciones()
    {
        documentosActuales = DataManager.Instance.documentos;
        ListarCotizaciones();
    }


    public void ListarCotizaciones()
    {
        LimpiarLista();
        // With an empty list no Paginacion is created, so zeros are shown and both page buttons
        // are disabled to keep SiguientePagina and PaginaAnterior from running against a missing
        // or outdated pagination.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Cotizaciones encontrados.";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            totalElementosText.text = "0";
            botonPaginaSiguiente.interactable = false;
            botonPaginaAnterior.interactable = false;
            return;
        }

        // Each relist starts a new Paginacion at page 1 with the current count, so applying or
        // clearing a filter always returns to the first page.
        InicializarPaginacion(documentosActuales.Count);

        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista(); // Limpiar la lista antes de añadir los nuevos elementos

        // Verificar si hay datos a mostrar
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Cotizaciones encontradas.";
            return;
        }

        TituloText.text = ".";
        // The buttons follow the Paginacion position: Anterior is disabled on the first page and
        // Siguiente on the last.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        Debug.Log ("Listar Cotizaciones");
        // Indices are absolute positions in documentosActuales, taken from Paginacion as the
        // half-open range from inicio up to but not including final.
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Documento v = documentosActuales[i];

            FilaVoucher instancia = Instantiate(filaVoucher, ColumnTransform);
            int pos = i + 1;
            PopularDatosVoucher(pos, instancia, v);


            // Stripes follow the absolute index, not the row's place on the page, so a page
            // starting at an even index such as 50 begins with evenColor.
            if (i % 2 == 0)
            {
                instancia.Background.color = evenColor;

            }
            else
            {
                instancia.Background.color = oddColor;

            }



        }
        // Actualizar el texto de la paginación
        ActualizarTextoPaginacion();
    }


    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o)
    {
        // FechaEmision is cast explicitly to DateTime and then shown as day-month-year with
        // 24-hour time.
        DateTime _date = (DateTime)o.FechaEmision;

        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = (_date.ToString("dd-MM-yyyy HH:mm"));

        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // N0 with es-ES rounds to whole units and groups thousands with periods, e.g. 1234567
        // becomes 1.234.567.
        f.Total.text = o.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        // The row keeps the document Id, so a selection can later be resolved with
        // DataManager.ObtenerDocumentoPorId, as CargarCotizacion does.
        f.SetId((int)o.Id);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista()
    {
        // Child 0 is kept and only the later children are removed. Destroy is deferred until the
        // end of the frame, so childCount does not shrink inside the loop and every row is
        // reached.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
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

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina,1);
        totalElementosText.text = total.ToString();
    }
    public void LimpiarTextos()
    {
        NumeroDocumentoText.text = "-";
        Rut_Text.text = "-";
        NombreCliente_Text.text = "-";
    }

    public void CargarCotizacion(int idVoucher)
    {
        // Looks the document up by Id and stores the result in DataManager as both the consulted
        // document and the one to print. It then fills the detail labels and passes the document's
        // items to POS.
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;
        DataManager.Instance.documentoParaImpresion = documentoConsultado;
         NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString();

        //Texto detalle cliente
        NumeroDocumentoText.text = "N. Documento : " + documentoConsultado.NumeroDocumento.ToString();
        Rut_Text.text = "Rut : " + documentoConsultado.RutReceptor;
        NombreCliente_Text.text = "Cliente : " + documentoConsultado.NombreReceptor;
        POS.CargarListaCotizacion(documentoConsultado.ListaItem);
         // Switches to the quotation-loaded button set: Voucher and ModificarVoucher are shown,
         // Cotizacion and AnularVoucher are hidden.
         BotonVoucher.SetActive(true);
        BotonCotizacion.SetActive(false);
        BotonModificarVoucher.SetActive(true);
        BotonAnularVoucher.SetActive(false);









    }

    /// <summary>
    /// Every non-empty filter must match, so filters combine as AND across fields. Within the name
    /// or RUT field, a match on either emisor or receptor is enough. For example, name "ana" with
    /// empty number and RUT keeps any document whose emisor or receptor name contains "ana" in any
    /// case.
    /// </summary>
    public void AplicarFiltrosVoucher()
    {
        // Normalizar los textos de entrada
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim(); // No se normaliza a minúsculas porque es un número
        // Number matching is substring matching on the number's text, so "12" keeps documents 12,
        // 312 and 1205. The search always runs over the full DataManager list, so each call
        // replaces the previous filter instead of narrowing it.
        string filtroNRut = searchNRut.text.Trim().ToLower();

        // Filtrar los documentos según los criterios especificados
        var filteredDocumentos = DataManager.Instance.documentos
            .Where(doc =>
                // Filtrar por nombre (con coincidencias parciales y sin importar mayúsculas/minúsculas)
                (string.IsNullOrEmpty(filtroNombre) || (doc.NombreEmisor != null && doc.NombreEmisor.ToLower().Contains(filtroNombre))
                    || (doc.NombreReceptor != null && doc.NombreReceptor.ToLower().Contains(filtroNombre))) &&

                // Filtrar por número de documento (con coincidencias parciales, sin afectar por mayúsculas/minúsculas)
                (string.IsNullOrEmpty(filtroNDocumento) || doc.NumeroDocumento.ToString().Contains(filtroNDocumento)) &&

                // Filtrar por RUT (con coincidencias parciales y sin importar mayúsculas/minúsculas)
                (string.IsNullOrEmpty(filtroNRut) || (doc.RutEmisor != null && doc.RutEmisor.ToLower().Contains(filtroNRut))
                    || (doc.RutReceptor != null && doc.RutReceptor.ToLower().Contains(filtroNRut)))
                )
            .ToList();

        // Actualizar la lista de documentos actuales
        documentosActuales = filteredDocumentos;

        // Listar los documentos filtrados
        ListarCotizaciones();
    }


    /// <summary>
    /// Points documentosActuales back at the DataManager list itself and relists from page 1.
    /// </summary>
    public void LimpiarFiltrosVoucher()
    {
        // Limpiar los campos de texto
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";

        // Mostrar todos los documentos sin filtros
        documentosActuales = DataManager.Instance.documentos;

        // Volver a listar todos los documentos sin filtros
        ListarCotizaciones();
    }


}
