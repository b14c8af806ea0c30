/*
 * Drives a point-of-sale voucher screen: it lists the branch's documents in pages, loads one into
 * a receptor form and an emitter panel, and validates and sends a document to emit. On enable it
 * asks ApiController for cash registers, today's documents, products and services, and subscribes
 * dropdown and paging listeners that OnDisable removes again. Documents come from
 * DataManager.Instance.documentos; documentosActuales holds the filtered view that ListarVoucher
 * and ActualizarPagina render, while browsing to the previous or next voucher walks the unfiltered
 * list. documentoAEmitir is the single working document: CargarDocumento copies a loaded voucher
 * into it, ValidarComprobante and the total methods overwrite its receptor and money fields, and
 * ValidarVoucher hands it to the API.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VoucherHandler : MonoBehaviour
{
    /// <summary>
    /// Rows per page passed to Paginacion; with an even value the row colour alternation stays in
    /// step from page to page.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50; // Tamaño del chunk, define cuántos elementos mostrar por página

    [SerializeField] private TMP_Text TituloText;
    [SerializeField] private TMP_Text Output_Text;
    [SerializeField] private TMP_Text CajaActual_Text;


    public GameEventSO OnCargaScreen;
    public GameEventSO OnCargaProductos;
    /// <summary>
    /// Filtered view rendered by the list; it can be the same list instance as
    /// DataManager.Instance.documentos when no filter is applied.
    /// </summary>
    private List<Documento> documentosActuales = new List<Documento>();
    /// <summary>
    /// Voucher currently shown; its Id locates the position used by previous/next navigation.
    /// </summary>
    private Documento documentoConsultado = new Documento();
    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Working document sent on emission; replaced with a fresh instance by VaciarVoucher.
    /// </summary>
    private AltaOModificacionDocumentoViewModel documentoAEmitir = new AltaOModificacionDocumentoViewModel();
    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();
    private ClienteGenerico ClienteActual = new ClienteGenerico();

    /// <summary>
    /// Document type id sent on emission; AsignarTipoDocumento maps dropdown index 0 to 2 and index
    /// 1 to 1, and LimpiarFormulario resets it to 2.
    /// </summary>
    private int idTipoDocumento = 2;

    [Header("Campos Receptor")]
    [Space]
    public TMP_Dropdown TipoCliente;
    public TMP_Dropdown TipoDocumento;
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreRazonSocial_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    [SerializeField] private CustomDropdownWithScroll CiudadScroll;
    [SerializeField] private CustomDropdownWithScroll ComunaScroll;
    [SerializeField] private Campo[] Campos;


    [Header("Textos Documento")]
    [Space]
    [SerializeField] private TMP_Text NumeroDocumentoText;
    [SerializeField] private TMP_Text SucursalText;
    [SerializeField] private TMP_Text VendedorText;
    [SerializeField] private TMP_Text ComunaEmisorText;
    [SerializeField] private TMP_Text CiudadEmisorText;
    [SerializeField] private TMP_Text DireccionEmisorText;
    [SerializeField] private TMP_Text TelefonoEmisorText;
    [SerializeField] private TMP_Text EmailEmisorText;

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

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    private string warning;
    public GameEventSO IngresarPago;
    public GameObject BotonIngresarPago;

    /// <summary>
    /// Totals last computed by CalcularTotalesCarro or AplicarDescuentoTotalPorcentaje; the
    /// discount method reads and changes TOTAL and TOTAL_DESCUENTOS in place.
    /// </summary>
    private decimal IVA = 0;
    private decimal TOTAL = 0;
    private decimal TOTAL_DESCUENTOS = 0;
    private decimal NETO = 0;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;
    [SerializeField] private GameObject BotonSiguienteVoucher;
    [SerializeField] private GameObject BotonAnteriorVoucher;

    public Toggle Extranjero;
    public bool dniExtranjero = false;
    public void EsExtranjero(bool state)
    {
        dniExtranjero = state;
    }
    /// <summary>
    /// Runs once before any enable, so POS and the text fields must already be assigned in the
    /// inspector.
    /// </summary>
    void Awake()
    {
        VaciarVoucher();
    }

    /// <summary>
    /// If no register is selected, picks the first one in cajasConsultadas; with none available it
    /// only raises the modal and leaves the label unchanged.
    /// </summary>
    public void UpdateCajaActual()
    {
        if (DataManager.Instance.CajaActual == null)
        {
            if (DataManager.Instance.cajasConsultadas.Count > 0)
            {
                //Primero de la lista.
                DataManager.Instance.AsignarCaja(DataManager.Instance.cajasConsultadas[0].Id);
                CajaActual_Text.text = "CAJA : " + DataManager.Instance.CajaActual.NombreCaja;
            }
            else
            {
                Modal.Raise("Debe crear o Solicitar creacion de caja para operar!");
            }
        }
        else
        {
            CajaActual_Text.text = "CAJA : " + DataManager.Instance.CajaActual.NombreCaja;
        }
    }
    public void VaciarVoucher()
    {
        LimpiarTextos();
        LimpiarFormulario();
        POS.LimpiarCarro();
        documentoAEmitir = new AltaOModificacionDocumentoViewModel();
    }
    /// <summary>
    /// The data requests are asynchronous calls on ApiController, so the list and register label
    /// are filled later by whatever reacts to their answers; UpdateCajaActual runs here only when a
    /// register is already chosen.
    /// </summary>
    void OnEnable()
    {
        SolicitarCajas();
        if (DataManager.Instance.CajaActual != null) UpdateCajaActual();
        SolicitarVouchersDia();
        SolicitarProductos();
        SolicitarServicios();
        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);
        TipoDocumento.onValueChanged.AddListener(OnTipoDocumentoChanged);
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }
    /// <summary>
    /// Removes exactly the listeners OnEnable added, so repeated enable/disable cycles never stack
    /// duplicate handlers.
    /// </summary>
    private void OnDisable()
    {
        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);
        TipoDocumento.onValueChanged.RemoveListener(OnTipoDocumentoChanged);
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    /// <summary>
    /// Enter re-applies the search filters, and PageUp/PageDown move to the previous/next voucher,
    /// whenever the component is enabled, regardless of which field has focus.
    /// </summary>
    void Update()
    {
        if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
        {
            AplicarFiltrosVoucher();
        }
        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            CargarVoucherAnterior();
        }
        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            CargarVoucherSiguiente();
        }

    }
    /// <summary>
    /// Changing the client type wipes the receptor form before recording the new type in
    /// documentoAEmitir.
    /// </summary>
    void OnTipoClienteChanged(int value)
    {
        LimpiarFormulario();
        AsignarTipoCliente();
    }
    void OnTipoDocumentoChanged(int value)
    {
        AsignarTipoDocumento();
    }
    /// <summary>
    /// Step order matters: SetTipoClienteDropdown can fire OnTipoClienteChanged, which clears the
    /// form and hides the navigation buttons, so the client data is filled and the buttons are
    /// shown only afterwards.
    /// </summary>
    public void CargarVoucher(int idVoucher)
    {
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;
        NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString();
        CargarDocumento();
        POS.CargarLista(documentoConsultado.ListaItem);
        SetTipoClienteDropdown(documentoConsultado.IdTipoCliente);
        PopulateSucursal();
        PopulateClienteData();
        BotonIngresarPago.SetActive(true);
        MostrarBotonesNavegacion(true);
        ActualizarBotonesNavegacion();
    }
    private void MostrarBotonesNavegacion(bool state)
    {
        BotonAnteriorVoucher.SetActive(state);
        BotonSiguienteVoucher.SetActive(state);
    }
    /// <summary>
    /// The index comes from the unfiltered DataManager list; when the voucher is not found
    /// FindIndex gives -1, which hides Previous and shows Next if the list has any document.
    /// </summary>
    private void ActualizarBotonesNavegacion()
    {
        List<Documento> documentos = DataManager.Instance.documentos;
        int indiceActual = documentos.FindIndex(o => o.Id == documentoConsultado.Id);
        BotonAnteriorVoucher.SetActive(indiceActual > 0);
        BotonSiguienteVoucher.SetActive(indiceActual < documentos.Count - 1);
    }
    /// <summary>
    /// Moves one position back in DataManager.Instance.documentos; at index 0 or when the voucher
    /// is missing (-1) nothing happens.
    /// </summary>
    public void CargarVoucherAnterior()
    {
        List<Documento> documentos = DataManager.Instance.documentos;
        int indiceActual = documentos.FindIndex(o => o.Id == documentoConsultado.Id);
        if (indiceActual > 0)
        {
            int nuevoId = documentos[indiceActual - 1].Id.Value;
            CargarVoucher(nuevoId);
        }
    }
    /// <summary>
    /// The lower bound check excludes -1, so an unknown current voucher never jumps to the first
    /// document.
    /// </summary>
    public void CargarVoucherSiguiente()
    {
        List<Documento> documentos = DataManager.Instance.documentos;
        int indiceActual = documentos.FindIndex(o => o.Id == documentoConsultado.Id);
        if (indiceActual >= 0 && indiceActual < documentos.Count - 1)
        {
            int nuevoId = documentos[indiceActual + 1].Id.Value;
            CargarVoucher(nuevoId);
        }
    }
    public void SolicitarCajas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.TraerCajasPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Copies the loaded voucher field by field into the working document; ListaItem is assigned by
    /// reference, so both documents share the same item list, and TotalDescuentos.Value throws if
    /// the voucher has no discount total.
    /// </summary>
    public void CargarDocumento()
    {
        documentoAEmitir.Id = documentoConsultado.Id;
        documentoAEmitir.RutEmisor = documentoConsultado.RutEmisor;
        documentoAEmitir.NombreEmisor = documentoConsultado.NombreEmisor;
        documentoAEmitir.RutReceptor = documentoConsultado.RutReceptor;
        documentoAEmitir.NombreReceptor = documentoConsultado.NombreReceptor;
        documentoAEmitir.GiroEmisor = documentoConsultado.GiroEmisor;
        documentoAEmitir.GiroReceptor = documentoConsultado.GiroReceptor;
        documentoAEmitir.ComunaEmisor = documentoConsultado.ComunaEmisor;
        documentoAEmitir.ComunaReceptor = documentoConsultado.ComunaReceptor;
        documentoAEmitir.CiudadEmisor = documentoConsultado.CiudadEmisor;
        documentoAEmitir.DireccionEmisor = documentoConsultado.DireccionEmisor;
        documentoAEmitir.DireccionReceptor = documentoConsultado.DireccionReceptor;
        documentoAEmitir.EmailEmisor = documentoConsultado.EmailEmisor;
        documentoAEmitir.EmailReceptor = documentoConsultado.EmailReceptor;
        documentoAEmitir.TelefonoEmisor = documentoConsultado.TelefonoEmisor;
        documentoAEmitir.TelefonoReceptor = documentoConsultado.TelefonoReceptor;
        documentoAEmitir.IdVendedor = documentoConsultado.IdVendedor;
        documentoAEmitir.NombreVendedor = documentoConsultado.NombreVendedor;
        documentoAEmitir.Comentarios = documentoConsultado.Comentarios;
        documentoAEmitir.TotalDescuentos = documentoConsultado.TotalDescuentos.Value;
        documentoAEmitir.Neto = documentoConsultado.Neto;
        documentoAEmitir.Iva = documentoConsultado.Iva;
        documentoAEmitir.Total = documentoConsultado.Total;
        documentoAEmitir.FechaVencimiento = documentoConsultado.FechaVencimiento;
        documentoAEmitir.IdTipoDocumento = documentoConsultado.IdTipoDocumento;
        documentoAEmitir.IdSucursal = documentoConsultado.IdSucursal;
        documentoAEmitir.IdTipoCliente = documentoConsultado.IdTipoCliente;
        documentoAEmitir.ListaItem = documentoConsultado.ListaItem;
    }
    /// <summary>
    /// The foreign toggle is switched on whenever the stored receptor id fails Rut.ValidaRut, for
    /// example an empty or non-RUT identifier.
    /// </summary>
    public void PopulateClienteData()
    {
        Extranjero.isOn = !Rut.ValidaRut(documentoConsultado.RutReceptor);
        Rut_field.SetInput(documentoConsultado.RutReceptor);
        NombreRazonSocial_field.SetInput(documentoConsultado.NombreReceptor);
        Email_field.SetInput(documentoConsultado.EmailReceptor);
        telefono_principal_field.SetInput(documentoConsultado.TelefonoReceptor);
        calle_field.SetInput(documentoConsultado.DireccionReceptor);
        comuna_field.SetInput(documentoConsultado.ComunaReceptor);
        ciudad_field.SetInput(documentoConsultado.CiudadReceptor);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }
    public void PopulateSucursal()
    {
        SucursalText.text = DataManager.Instance.ObtenerNombreSucursalPorId(documentoConsultado.IdSucursal);
        VendedorText.text = documentoConsultado.NombreVendedor;
        ComunaEmisorText.text = documentoConsultado.ComunaEmisor;
        CiudadEmisorText.text = documentoConsultado.CiudadEmisor;
        DireccionEmisorText.text = documentoConsultado.DireccionEmisor;
        TelefonoEmisorText.text = documentoConsultado.TelefonoEmisor;
        EmailEmisorText.text = documentoConsultado.EmailEmisor;
    }
    /// <summary>
    /// Maps dropdown index 0 to Particular and 1 to Empresa; any other index returns 0.
    /// </summary>
    public int ConsultarTipoCliente()
    {
        if (TipoCliente.value == 0)
        {
            return (int)tipo_cliente.Particular;
        }
        else if (TipoCliente.value == 1)
        {
            return (int)tipo_cliente.Empresa;
        }
        else return 0;
    }
    /// <summary>
    /// Unknown client type ids leave the dropdown unchanged; assigning value fires onValueChanged
    /// only when the index actually changes.
    /// </summary>
    public void SetTipoClienteDropdown(int _tipoCliente)
    {
        if (_tipoCliente == (int)tipo_cliente.Particular)
        {
            TipoCliente.value = 0;
            TipoCliente.RefreshShownValue();  // Esto fuerza la actualización visual del texto
        }
        else if (_tipoCliente == (int)tipo_cliente.Empresa)
        {
            TipoCliente.value = 1;
            TipoCliente.RefreshShownValue();  // Esto fuerza la actualización visual del texto
        }
    }
    /// <summary>
    /// Same index mapping as ConsultarTipoCliente, but an unmapped index keeps the previous
    /// IdTipoCliente instead of writing 0.
    /// </summary>
    public void AsignarTipoCliente()
    {
        if (TipoCliente.value == 0)
        {
            documentoAEmitir.IdTipoCliente = (int)tipo_cliente.Particular;
        }
        else if (TipoCliente.value == 1)
        {
            documentoAEmitir.IdTipoCliente = (int)tipo_cliente.Empresa;
        }
    }
    /// <summary>
    /// An index other than 0 or 1 keeps the current id.
    /// </summary>
    public void AsignarTipoDocumento()
    {
        if (TipoDocumento.value == 0)
        {
            idTipoDocumento = 2;
        }
        else if (TipoDocumento.value == 1)
        {
            idTipoDocumento = 1;
        }
    }
    public int GetTipoDocumento()
    {
        return idTipoDocumento;
    }
    /// <summary>
    /// Besides emptying every Campo, hides the voucher navigation buttons and turns the foreign
    /// flag and toggle off, so callers that show a loaded voucher must restore the buttons after
    /// calling it.
    /// </summary>
    public void LimpiarFormulario()
    {
        foreach (Campo c in Campos)
        {
            c.LimpiarInput();
        }
        Output_Text.text = "";
        CiudadScroll.CerrarDropdown();
        idTipoDocumento = 2;
        ComunaScroll.CerrarDropdown();
        MostrarBotonesNavegacion(false);
        dniExtranjero = false;
        Extranjero.isOn = dniExtranjero;
    }
    /// <summary>
    /// Products are requested only when the cache is null or empty, so later enables reuse the list
    /// already loaded.
    /// </summary>
    public void SolicitarProductos()
    {
        if (DataManager.Instance.productosVenta == null || DataManager.Instance.productosVenta.Count == 0)
        {
            OnCargaProductos.Raise();
            ApiController.Instance.ListarProductosNegocio(DataManager.Instance.sucursalActual.id);
        }
    }
    public void SolicitarServicios()
    {
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
    }
    public void SolicitarVouchersDia()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosDiaActual(DataManager.Instance.sucursalActual.id);
    }
    public void SolicitarVoucherSemana()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosSemanaActual(DataManager.Instance.sucursalActual.id);
    }
    /// <summary>
    /// Resets the view to the full list, discarding any active filter.
    /// </summary>
    public void ActualizarListaVoucher()
    {
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }
    /// <summary>
    /// Fills the form from DataManager.Instance.PersonaConsultada; its Contacto and Direccion must
    /// be non-null or the property reads throw.
    /// </summary>
    public void PopulateClientePersonaData()
    {
        ParticularConsultado = DataManager.Instance.PersonaConsultada;
        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);
        Email_field.SetInput(ParticularConsultado.Contacto.email);
        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);
        calle_field.SetInput(ParticularConsultado.Direccion.direccion);
        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
        ClienteActual.TipoCliente = (int)tipo_cliente.Particular;
    }
    /// <summary>
    /// Same as the person variant but reads lowercase contacto and direccion from the queried
    /// company.
    /// </summary>
    public void PopulateClienteEmpresaData()
    {
        Debug.LogWarning("PopulateClienteEmpresaData");
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        ClienteActual.TipoCliente = (int)tipo_cliente.Empresa;
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }
    /// <summary>
    /// Starts a new Paginacion at page 1 for the current view; the empty branch leaves the previous
    /// paginacion untouched.
    /// </summary>
    public void ListarVoucher()
    {
        LimpiarLista();
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Vouchers encontrados.";
        }
        else
        {
            InicializarPaginacion(documentosActuales.Count);
            ActualizarPagina();
        }
    }

    /// <summary>
    /// Rebuilds the visible rows for the current page from indices [inicio, final) supplied by
    /// Paginacion, numbering rows from 1 over the whole list, so row 51 is the first on page 2 when
    /// elementosPorPagina is 50.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarLista();
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Vouchers encontradas.";
            return;
        }

        TituloText.text = ".";
        // Habilita/deshabilita botones según la página actual
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        // Genera los botones de voucher según el chunk de la página actual
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Documento documento = documentosActuales[i];
            FilaVoucher fila = Instantiate(filaVoucher, ColumnTransform);
            int pos = i + 1;
            PopularDatosVoucher(pos, fila, documento);
            // Parity uses the absolute index, so the first row of every page is even-coloured as
            // long as the page size is even.
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor;
            }
            else
            {
                fila.Background.color = oddColor;
            }

        }

        ActualizarTextoPaginacion();
    }
    /// <summary>
    /// FechaEmision and Id must have values or .Value throws; the total is formatted with no
    /// decimals and Spanish grouping, so 12345 shows as "12.345".
    /// </summary>
    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o)
    {
        DateTime fechaEmision = o.FechaEmision.Value;
        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = fechaEmision.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        f.Total.text = o.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.SetId(o.Id.Value);
    }
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    /// <summary>
    /// Child 0 is kept as the template row. Unity's Destroy is deferred to the end of the frame, so
    /// childCount does not shrink during this loop and every later child is visited.
    /// </summary>
    public void LimpiarLista()
    {
        if (ColumnTransform.childCount > 1)
        {
            // first template object
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }
    /// <summary>
    /// Paginacion handles the page limits; the buttons are already made non-interactable at the
    /// first and last page by ActualizarPagina.
    /// </summary>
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
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    /// <summary>
    /// Resets the emitter panel to "-" placeholders; the receptor form is cleared separately by
    /// LimpiarFormulario.
    /// </summary>
    public void LimpiarTextos()
    {
        NumeroDocumentoText.text = "-";
        SucursalText.text = "-";
        VendedorText.text = "-";
        ComunaEmisorText.text = "-";
        CiudadEmisorText.text = "-";
        DireccionEmisorText.text = "-";
        TelefonoEmisorText.text = "-";
        EmailEmisorText.text = "-";
    }
    /// <summary>
    /// Validates the receptor form and writes each accepted value straight into documentoAEmitir,
    /// so a failed run still leaves partial updates behind; every rejected field appends a
    /// comma-terminated fragment to warning and clears isValid.
    /// </summary>
    public bool ValidarComprobante()
    {
        bool isValid = true;
        warning = "Revisar los siguientes valores : ";
        string RUT = Rut_field.GetInput();
        string NombreCompleto = NombreRazonSocial_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefonoPrincipal = telefono_principal_field.GetInput();
        string email = Email_field.GetInput();
        if (RUT != "")
        {
            documentoAEmitir.RutReceptor = RUT;
        }
        else
        {
            warning += " Rut,";
            isValid = false;
        }

        if (NombreCompleto != "")
        {
            documentoAEmitir.NombreReceptor = NombreCompleto;
        }
        else
        {
            warning += " Nombre completo,";
            isValid = false;
        }
        // The number must be non-empty and pass CheckNumber; on failure the checks below only
        // choose which messages to add.
        if (telefonoPrincipal != "" && telefono_principal_field.CheckNumber(telefonoPrincipal))
        {
            documentoAEmitir.TelefonoReceptor = telefonoPrincipal;
        }
        else
        {

            if (telefonoPrincipal.Length < 8)
            {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            }
            if (telefonoPrincipal.StartsWith("+") && telefonoPrincipal.Length > 1)
            {
                if (!NumericValidator.IsNumeric(telefonoPrincipal.Substring(1)))
                {
                    warning += " Telefono principal solo debe tener números despues del '+',";
                }
            }
            else
            {
                warning += " Telefono principal debe incluir simbolo '+',";
            }
            isValid = false;

        }
        // An empty email is accepted and stored as empty; only non-empty text is checked with
        // EmailValidator.
        if (email == "" || EmailValidator.IsValidEmail(email))
        {
            documentoAEmitir.EmailReceptor = email;
        }
        else
        {
            warning += " Email no válido,";
            isValid = false;
        }
        documentoAEmitir.DireccionReceptor = calle;
        documentoAEmitir.ComunaReceptor = comuna;
        documentoAEmitir.CiudadReceptor = ciudad;
        // Without a cart list the method returns early, so AsignarTipoCliente and
        // AsignarTipoDocumento are skipped on this path.
        if (POS.ObtenerListaActual() != null)
        {
            documentoAEmitir.ListaItem = POS.ObtenerListaActual();
            documentoAEmitir.Neto = POS.NETO;
            documentoAEmitir.Total = POS.TOTAL;
            documentoAEmitir.Iva = POS.IVA;
            documentoAEmitir.TotalDescuentos = POS.TOTAL_DESCUENTOS;
        }
        else
        {
            warning += " debe ingresar Productos o Servicios y Guardar OT,";
            isValid = false;
            return isValid;
        }
        // Client and document type are read from the dropdowns last, after the form and cart have
        // been copied.
        AsignarTipoCliente();
        AsignarTipoDocumento();
        return isValid;
    }
    /// <summary>
    /// Recomputes every item, sums gross totals and discounts, then either hands off to the extra
    /// percentage discount or derives net and VAT directly; for a total of 11900, NETO = 11900 /
    /// 1.19 = 10000 and IVA = 1900.
    /// </summary>
    public void CalcularTotalesCarro(List<Item> _listaActual)
    {
        Debug.Log("CalcularTotalesCarro");
        decimal _total = 0;
        decimal _totalDescuento = 0;
        foreach (Item item in _listaActual)
        {
            CalcularValorItem(item);
            _total += item.ValorTotal;
            // DescuentoTotal was just set by CalcularValorItem, so .Value is non-null here.
            _totalDescuento += item.DescuentoTotal.Value;
        }

        TOTAL = _total;
        TOTAL_DESCUENTOS = _totalDescuento;
        if (POS.GetDescuentoAdicional() > 0)
        {
            AplicarDescuentoTotalPorcentaje(POS.GetDescuentoAdicional());
        }
        else
        {
            NETO = Math.Round(_total / 1.19M, 2);
            IVA = TOTAL - NETO;
            documentoAEmitir.Neto = NETO;
            documentoAEmitir.Total = TOTAL;
            documentoAEmitir.Iva = IVA;
            documentoAEmitir.TotalDescuentos = TOTAL_DESCUENTOS;
        }
    }
    /// <summary>
    /// Rejects values outside (0, 100] by logging and returning, leaving totals untouched. Example:
    /// TOTAL 10000 at 10% gives a discount of 1000, TOTAL 9000, NETO round(9000 / 1.19, 2) =
    /// 7563.03 and IVA 1436.97.
    /// </summary>
    public void AplicarDescuentoTotalPorcentaje(float porcentaje)
    {
        if (porcentaje <= 0 || porcentaje > 100)
        {
            Debug.LogError("El porcentaje de descuento debe estar entre 0 y 100.");
            return;
        }

        // Calcula el monto del descuento en base al porcentaje
        decimal descuento = TOTAL * (decimal)(porcentaje / 100f);

        // Ajustar totales
        TOTAL_DESCUENTOS += descuento;  // Añadir el descuento al total de descuentos
        // Net and VAT are recomputed from the reduced total, so VAT is always the remainder TOTAL
        // − NETO and the two add up exactly to TOTAL.
        TOTAL -= descuento;             // Reducir el total final
        NETO = Math.Round(TOTAL / 1.19M, 2);
        IVA = TOTAL - NETO;

        // Actualiza los datos en el documento
        documentoAEmitir.TotalDescuentos = TOTAL_DESCUENTOS;
        documentoAEmitir.Total = TOTAL;
        documentoAEmitir.Neto = NETO;
        documentoAEmitir.Iva = IVA;

        Debug.Log($"Descuento aplicado: {descuento} ({porcentaje}%). Total actualizado: {TOTAL}, Neto: {NETO}, IVA: {IVA}, Total Descuentos: {TOTAL_DESCUENTOS}");
    }

    /// <summary>
    /// A missing unit discount counts as 0. Example: price 1000, unit discount 100, quantity 3
    /// gives DescuentoTotal 300 and ValorTotal 2700.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal valorBrutoItem = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();
        item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad; // Esto es para la boleta que lo requiere.
        item.ValorTotal = valorBrutoItem * item.Cantidad;
    }
    /// <summary>
    /// Stock changes are sent before the document, and DataManager.Instance.documentoAEmitir is set
    /// before the create call. When validation fails, the last character of warning, normally the
    /// comma of the last fragment, becomes a period before the modal is raised.
    /// </summary>
    public void ValidarVoucher()
    {

        if (ValidarComprobante())
        {
            // GetStock is called up to three times here; a null result means the cart produced no
            // stock changes.
            if (POS.GetStock(DataManager.Instance.sucursalActual.id) != null)
            {
                Debug.Log(POS.GetStock(DataManager.Instance.sucursalActual.id));
                ApiController.Instance.ActualizarStockMultiple(POS.GetStock(DataManager.Instance.sucursalActual.id));
            }
            else Debug.LogWarning("Lista sin cambios!");
            DataManager.Instance.documentoAEmitir = documentoAEmitir;
            ApiController.Instance.CrearOModificarDocumento(documentoAEmitir);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    /// <summary>
    /// Empty filters match everything. Name and RUT match case-insensitively against either the
    /// emitter or the receptor, skipping null or empty fields, while the document number is matched
    /// as a plain substring of its text.
    /// </summary>
    public void AplicarFiltrosVoucher()
    {

        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();
        // Filtrar la lista combinada según los campos llenados
        documentosActuales = DataManager.Instance.documentos
            .Where(doc =>
                (string.IsNullOrEmpty(filtroNombre) || (!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) || (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre))) &&
                (string.IsNullOrEmpty(filtroNDocumento) || doc.NumeroDocumento.ToString().Contains(filtroNDocumento)) &&
                (string.IsNullOrEmpty(filtroNRut) || (!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) || (!string.IsNullOrEmpty(doc.RutReceptor) &&doc.RutReceptor.ToLower().Contains(filtroNRut)))
            ).ToList();
        ListarVoucher();
    }

    /// <summary>
    /// Clearing the inputs alone would not refresh the list, so the full list is restored and
    /// re-rendered from page 1.
    /// </summary>
    public void LimpiarFiltrosVoucher()
    {
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }
}
