/*
 * Runs a Unity form for entering, viewing and saving invoice documents. It fills the form from a
 * stored Documento or from a looked-up person or company, shows the item list as paginated
 * FilaFactura rows, and recomputes totals with a 19% IVA. It validates the form before passing the
 * FacturaCompraViewModel to ApiController to save it or to raise stock. ListaActual is the one
 * item list shared by pagination, rows, totals and validation, and rows copy their edits back into
 * it through RecogerFilas before every rebuild or check. DataManager.Instance provides the
 * consulted document, the product catalog, the current branch and the head-office data.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FacturaHandler : MonoBehaviour
{

    #region Referencias
    [SerializeField] private TMP_Text Output_Text;

    [Header("Campos Factura")]
    [Space]
    public TMP_Dropdown TipoCliente;
    /// <summary>
    /// Form inputs for the issuer's data: PopulateFactura and the client lookups fill them, and
    /// ValidacionesGenerales reads them back into documento.
    /// </summary>
    [SerializeField] Campo Rut_field;
    [SerializeField] Campo NombreRazonSocial_field;
    [SerializeField] Campo Giro_field;
    [SerializeField] Campo Vendedor_field;
    [SerializeField] Campo telefono_principal_field;
    [SerializeField] Campo Email_field;
    [SerializeField] Campo NumeroFactura_field;
    [SerializeField] Campo calle_field;
    [SerializeField] Campo ciudad_field;
    [SerializeField] Campo comuna_field;
    [SerializeField] Campo ComentarioFactura_field;
    [SerializeField] CustomDropdownWithScroll CiudadScroll;
    [SerializeField] CustomDropdownWithScroll ComunaScroll;

    /// <summary>
    /// Every Campo that is cleared and locked or unlocked as a group; the totals fields are listed
    /// separately and are refreshed by CalcularTotales.
    /// </summary>
    [SerializeField] Campo[] Campos;
    [SerializeField] TMP_InputField[] TopInputFields;
    [SerializeField] TMP_InputField[] BottomInputFields;
    public DatePicker date;

    [Header("Totales")]
    [Space]
    [SerializeField] Campo Descuentos_field;
    [SerializeField] Campo Neto_field;
    [SerializeField] Campo IVA_field;
    [SerializeField] Campo Total_field;

    /// <summary>
    /// Last totals computed by CalcularTotales, kept public so other components can read them after
    /// each page rebuild.
    /// </summary>
    public decimal IVA;
    public decimal TOTAL;
    public decimal NETO;
    public decimal TOTALDESCUENTOS;


    /// <summary>
    /// Page size handed to every new Paginacion; rows beyond it only appear after a page change.
    /// </summary>
    [SerializeField] int elementosPorPagina = 50;
    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] TMP_Text paginaActualText;
    [SerializeField] TMP_Text TotalPaginasText;
    [SerializeField] TMP_Text totalElementosText;
    [SerializeField] Button botonPaginaSiguiente;
    [SerializeField] Button botonPaginaAnterior;



    public FilaFactura filaItemFactura;
    public Transform ItemsTransform;

    /// <summary>
    /// Hold the last person or company copied from DataManager by the PopulateCliente methods.
    /// </summary>
    Empresa EmpresaConsultada = new Empresa();
    Persona ParticularConsultado = new Persona();
    /// <summary>
    /// Row instances on the current page only; ActualizarPagina clears and refills it every time
    /// the page is rebuilt.
    /// </summary>
    List<FilaFactura> FilasUI = new List<FilaFactura>();
    /// <summary>
    /// Items of the whole invoice across all pages; when a document is loaded this is the
    /// document's own Items list, so row edits change that list directly.
    /// </summary>
    public List<Item> ListaActual = new List<Item>();
    ListaItem FacturaActual = new ListaItem();
    /// <summary>
    /// View model that the validation methods fill field by field and that is sent to
    /// ApiController.
    /// </summary>
    FacturaCompraViewModel documento = new FacturaCompraViewModel();
    /// <summary>
    /// Document being shown; its Id locates it in DataManager.Instance.facturasIngresadas for
    /// previous and next navigation.
    /// </summary>
    Documento facturaConsultada = new Documento();
    /// <summary>
    /// Page number kept outside Paginacion, so a Paginacion rebuilt after adding or removing items
    /// opens on the same page.
    /// </summary>
    int pagActual = 1;


    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Message built by the validation methods and shown in the modal when a save or stock load
    /// fails.
    /// </summary>
    string warning;
    public GameEventSO OnCargaScreen, OffCargaScreen;
    public Color oddColor, evenColor;

    Paginacion paginacion;
    public GameObject CargarStockButton, CargarNegocioButton, MoverStockButton;
    public Button[] Botones;
    public TabNavigation navigation;
    public TMP_Dropdown TipoPago, TipoDTE;
    public Button ConsutlarRutBoton;

    [SerializeField] private GameObject BotonSiguienteDocumento;
    [SerializeField] private GameObject BotonAnteriorDocumento;
    #endregion

    /// <summary>
    /// Starts with an empty form that has one blank row.
    /// </summary>
    private void Start()
    {
        LimpiarFactura();
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so each enable adds each handler exactly
    /// once.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        // Remueve los listeners al desactivar el script
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// PageUp and PageDown move through the stored documents; both methods do nothing when there is
    /// no neighbouring document.
    /// </summary>
    private void Update()
    { 
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                CargarDocumentoAnterior();
            }
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                CargarDocumentoSiguiente();
            }
    }

    /// <summary>
    /// Shows whatever DataManager already holds as the consulted document, with navigation hidden
    /// because that document may not come from facturasIngresadas.
    /// </summary>
    public void PopulateFacturaDocumentoConsultado()
    {
        facturaConsultada = DataManager.Instance.documentoConsultado;
        PopulateFactura();
        MostrarBotonesNavegacion(false);
    }


    #region Cargar Datos

    /// <summary>
    /// Loads a stored invoice by id and shares it through DataManager.documentoConsultado, so other
    /// components see the same document. The navigation buttons are then shown and narrowed to the
    /// neighbours that exist.
    /// </summary>
    public void PopulateFacturaSeleccionada(int id)
    {
        facturaConsultada = new Documento();
        facturaConsultada = DataManager.Instance.ObtenerFacturaIngresadaPorId(id);
        DataManager.Instance.documentoConsultado = new Documento();
        DataManager.Instance.documentoConsultado = facturaConsultada;
        PopulateFactura();
        MostrarBotonesNavegacion(true);
        ActualizarBotonesNavegacion();
    }

    private void MostrarBotonesNavegacion(bool state)
    {
        BotonAnteriorDocumento.SetActive(state);
        BotonSiguienteDocumento.SetActive(state);
    }

    /// <summary>
    /// Example: a document at index 0 of a 3-document list hides Previous and shows Next; at index
    /// 2 it shows Previous and hides Next.
    /// </summary>
    private void ActualizarBotonesNavegacion()
    {
        // Verifica si hay un documento anterior o siguiente para habilitar o deshabilitar los botones
        List<Documento> documentos = DataManager.Instance.facturasIngresadas;
        int currentIndex = documentos.FindIndex(o => o.Id == facturaConsultada.Id);
        BotonAnteriorDocumento.SetActive(currentIndex > 0);
        BotonSiguienteDocumento.SetActive(currentIndex < documentos.Count - 1);
    }

    /// <summary>
    /// FindIndex returns -1 for a document that is not in the list, and the &gt; 0 check then skips
    /// loading.
    /// </summary>
    public void CargarDocumentoAnterior()
    {
        List<Documento> documentos = DataManager.Instance.facturasIngresadas;
        int currentIndex = documentos.FindIndex(o => o.Id == facturaConsultada.Id);
        if (currentIndex > 0)
        {
            int previousDocumentId = documentos[currentIndex - 1].Id.Value;
            PopulateFacturaSeleccionada(previousDocumentId);
        }
    }

    /// <summary>
    /// Requires a found index (&gt;= 0) that is not the last one; the next document's Id must have
    /// a value.
    /// </summary>
    public void CargarDocumentoSiguiente()
    {
        List<Documento> documentos = DataManager.Instance.facturasIngresadas;
        int currentIndex = documentos.FindIndex(o => o.Id == facturaConsultada.Id);
        if (currentIndex >= 0 && currentIndex < documentos.Count - 1)
        {
            int nextDocumentId = documentos[currentIndex + 1].Id.Value;
            PopulateFacturaSeleccionada(nextDocumentId);
        }
    }
    /// <summary>
    /// Copies the receptor and type ids into documento but puts the issuer data only into the form
    /// fields, which reach documento again through ValidacionesGenerales. FechaEmision,
    /// TotalDescuentos, IdTipoPago and IdTipoAfecto must have values, because .Value on an empty
    /// nullable throws.
    /// </summary>
    private void PopulateFactura()
    {
        documento.Id = facturaConsultada.Id;
        documento.NumeroDocumento = facturaConsultada.NumeroDocumento;
        documento.IdTipoDocumento = facturaConsultada.IdTipoDocumento;
        documento.IdTipoCliente = facturaConsultada.IdTipoCliente;
        documento.IdTipoPago = facturaConsultada.IdTipoPago;
        documento.IdTipoAfecto = facturaConsultada.IdTipoAfecto;
        documento.NombreVendedor = facturaConsultada.NombreVendedor;
        documento.RutReceptor = facturaConsultada.RutReceptor;
        documento.NombreReceptor = facturaConsultada.NombreReceptor;
        documento.TelefonoReceptor = facturaConsultada.TelefonoReceptor;
        documento.EmailReceptor = facturaConsultada.EmailReceptor;
        documento.DireccionReceptor = facturaConsultada.DireccionReceptor;
        documento.ComunaReceptor = facturaConsultada.ComunaReceptor;
        documento.CiudadReceptor = facturaConsultada.CiudadReceptor;


        Debug.LogWarning(facturaConsultada.FechaEmision.Value);
        date.SetDate(facturaConsultada.FechaEmision.Value);

        NumeroFactura_field.SetInput(facturaConsultada.NumeroDocumento.ToString());
        // Stored type ids start at 1 and dropdown options at 0, so id 1 selects option 0;
        // ValidacionesGenerales adds 1 back when saving.
        TipoCliente.value = (documento.IdTipoCliente) - 1;
        TipoCliente.RefreshShownValue();
        TipoPago.value = (documento.IdTipoPago.Value) - 1;
        TipoPago.RefreshShownValue();
        TipoDTE.value = (documento.IdTipoAfecto.Value) - 1;
        TipoDTE.RefreshShownValue();

        Rut_field.SetInput(facturaConsultada.RutEmisor);
        NombreRazonSocial_field.SetInput(facturaConsultada.NombreEmisor);
        Email_field.SetInput(facturaConsultada.EmailEmisor);
        telefono_principal_field.SetInput(facturaConsultada.TelefonoEmisor);
        calle_field.SetInput( facturaConsultada.DireccionEmisor);
        comuna_field.SetInput(facturaConsultada.ComunaEmisor);
        ciudad_field.SetInput(facturaConsultada.CiudadEmisor);
        Giro_field.SetInput(facturaConsultada.GiroEmisor);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
        Vendedor_field.SetInput(facturaConsultada.NombreVendedor);

        // ListaActual now points at the document's own Items list instead of a copy.
        FacturaActual = facturaConsultada.ListaItem;
        ListaActual = facturaConsultada.ListaItem.Items;
        // Totals are formatted in es-ES with no decimals, so 15000 shows as "15.000".
        Descuentos_field.SetInput((facturaConsultada.TotalDescuentos.Value).ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Neto_field.SetInput((facturaConsultada.Neto).ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        IVA_field.SetInput((facturaConsultada.Iva).ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Total_field.SetInput((facturaConsultada.Total).ToString("N0", CultureInfo.GetCultureInfo("es-ES")));



        // The rows are built before the type check, so the read-only branch can lock rows that
        // already exist.
        CargarLista();

        // Documents of type 8 open read-only: inputs, dropdowns, date and rows are locked, and
        // only the business and move-stock actions are offered. The move-stock button depends on
        // the location name of the first item, so the list needs at least one item here.
        if (documento.IdTipoDocumento == 8)
        {
            DisableEnableAllButtons(false);
            DisableCampos();
            EnableDisableDropDowns(false);
            CiudadScroll.inputField.interactable = false;
            ComunaScroll.inputField.interactable = false;
            date.SetDatePickerEnabled(false);
            BloquearEdicionDeItems();
            CargarNegocioButton.SetActive(true);
            ConsutlarRutBoton.interactable = false;
            if (DataManager.Instance.ObtenerNombreUbicacionPorId(ListaActual[0].IdUbicacionStock.Value) == "TRANSITO")
            {
                MoverStockButton.SetActive(true);
            }
            else
            {
                MoverStockButton.SetActive(false);
            }

            // Returning here skips EnableFields, which would otherwise unlock what was just
            // locked.
            return;
        }
        // Any other type is editable, and only the stock-load action is offered.
        EnableFields();
        CargarStockButton.SetActive(true);
        CargarNegocioButton.SetActive(false);
        MoverStockButton.SetActive(false);
        ConsutlarRutBoton.interactable = true;
    }

    /// <summary>
    /// Reverses the locking done in PopulateFactura's read-only branch, except for the item rows,
    /// which are recreated unlocked on the next page rebuild.
    /// </summary>
    private void EnableFields()
    {
        DisableEnableAllButtons(true);
        date.SetDatePickerEnabled(true);
        EnableCampos();
        CiudadScroll.inputField.interactable = true;
        ComunaScroll.inputField.interactable = true;
        EnableDisableDropDowns(true);
    }

    private void EnableDisableDropDowns(bool state)
    {
        TipoDTE.interactable = state;
        TipoCliente.interactable = state;
        TipoPago.interactable = state;
    }

    private void DisableEnableAllButtons(bool state)
    {
        foreach (Button b in Botones)
        {
            b.interactable = state;
        }
    }

    private void DisableCampos()
    {
        foreach (Campo c in Campos)
        {
            c.SetInteractable(false);
        }
    }

    private void EnableCampos()
    {
        foreach (Campo c in Campos)
        {
            c.SetInteractable(true);
        }
    }

    /// <summary>
    /// Locks only the rows currently instantiated; ActualizarPagina calls this again after each
    /// rebuild for type 8.
    /// </summary>
    private void BloquearEdicionDeItems()
    {
        foreach (FilaFactura f in FilasUI)
        {
            f.BloquearEdicion();
        }
    }
    #endregion

    #region/Clean Functions
    /// <summary>
    /// Resets the screen to a new blank invoice. The view model, the consulted document and the
    /// shared DataManager.documentoConsultado are replaced with fresh objects, so a later save
    /// starts with no Id. The list is rebuilt while empty, and AgregarFila then leaves one default
    /// row.
    /// </summary>
    public void LimpiarFactura()
    {
        MostrarBotonesNavegacion(false);
        LimpiarListaItems();
        LimpiarFormulario();
        EnableFields();
        date.PreloadCurrentDate();
        CiudadScroll.inputField.interactable = true;
        ComunaScroll.inputField.interactable = true;
        CargarStockButton.SetActive(false);
        CargarNegocioButton.SetActive(false);
        date.SetDatePickerEnabled(true);
        FacturaActual = new ListaItem();
        ListaActual = new List<Item>();
        documento = new FacturaCompraViewModel();

        facturaConsultada = new Documento();
        DataManager.Instance.documentoConsultado = new Documento();

        CargarLista();
        AgregarFila();
    }

    /// <summary>
    /// Clears every Campo in Campos and the status text; the dropdown selections are not changed
    /// here.
    /// </summary>
    private void LimpiarFormulario()
    {
        foreach (Campo c in Campos)
        {
            c.LimpiarInput();
        }
        Output_Text.text = "";
        CerrarDropdowns();
    }

    public void CerrarDropdowns()
    {
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }
    #endregion

    #region PopulateData
    /// <summary>
    /// Fills the issuer fields from the person found in DataManager. A person has no giro, so
    /// Giro_field keeps whatever it already held.
    /// </summary>
    public void PopulateClientePersonaData()
    {
        Debug.Log("PopulateClientePersonaData");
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
    }

    /// <summary>
    /// Fills the issuer fields, including giro, from the company found in DataManager.
    /// </summary>
    public void PopulateClienteEmpresaData()
    {
        Debug.Log("PopulateClienteEmpresaData");
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Giro_field.SetInput(EmpresaConsultada.giro);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    #endregion

    #region Gestionar Filas

    /// <summary>
    /// Appends a row with quantity 1 and zero amounts, then rebuilds pagination for the new count.
    /// ValidateItems rejects such a row until it has an internal code, a description and a positive
    /// value.
    /// </summary>
    public void AgregarFila()
    {
        Item item = new Item
        {
            IdTipoItem = 1,
            Cantidad = 1,
            DescuentoTotal = 0,
            ValorTotal = 0,
            PrecioUnitario = 0,
            DescuentoUnitario = 0
        };
        ListaActual.Add(item);
        InicializarPaginacion(ListaActual.Count);
        ActualizarPagina();
    }
    /// <summary>
    /// Rebuilds pagination for the current list size and redraws the current page.
    /// </summary>
    private void CargarLista()
    {
        InicializarPaginacion(ListaActual.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// The order of steps matters here. RecogerFilas saves the edits from the rows on screen into
    /// their Items before LimpiarListaItems destroys those rows. Skipping it would lose anything
    /// typed on the page being left. With an empty list the method stops after the message, so the
    /// totals and the bottom navigation are not refreshed.
    /// </summary>
    public void ActualizarPagina()
    {
        // Add new input fields to the top group
        navigation.AgregarInputFields(TopInputFields);
        RecogerFilas();
        // Clear any existing items in the UI
        LimpiarListaItems();

        FilasUI.Clear(); // Clear the list of UI rows

        // Check if the actual list is empty
        if (ListaActual.Count == 0)
        {
            // No items available
            RespuestaConsulta("No hay Items disponibles.");
            return;
        }

        // Set button interactability based on pagination state
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Iterate over the items for the current page
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), ListaActual.Count); i++)
        {
            Item item = ListaActual[i];

            // Instantiate a new UI row
            FilaFactura filaNueva = Instantiate(filaItemFactura, ItemsTransform);
            filaNueva.VincularItem(item); // Link the item to the UI row
            filaNueva.cantidadItem = item.Cantidad;
            filaNueva.Handler = this;

            // Populate the UI row with item data
            PopularDatosItem(filaNueva, item, i + 1);

            // Add navigation and calculate value automatically
            filaNueva.AgregarNavegacion();
            // Each row calculates its own value after its data is set, so VincularItem and
            // PopularDatosItem must come first.
            filaNueva.AutoCalcularValor();
            if(item.IdUbicacionStock.HasValue)
            {
                filaNueva.EstablecerUbicacionPorId(item.IdUbicacionStock.Value);
            }
            FilasUI.Add(filaNueva); // Add the new UI row to the list

           
            // Uses the item's index in the whole list, so the colour alternation carries on across
            // page boundaries.
            EstablecerColorFila(i, filaNueva); // Set row color
        }

        // Add new input fields to the bottom group
        navigation.AgregarInputFields(BottomInputFields);
        // Update pagination UI
        ActualizarTextoPaginacion();
        // CalcularTotales calls RecogerFilas again, this time over the new rows, before summing.
        CalcularTotales();
        if (documento.IdTipoDocumento == 8)
        {
            BloquearEdicionDeItems();
        }
    }

    /// <summary>
    /// Writes one Item into its row. The supplier code is looked up from the internal code, and an
    /// empty string is used when none is found. Money values are formatted in es-ES with no
    /// decimals.
    /// </summary>
    private void PopularDatosItem(FilaFactura f, Item i, int index)
    {
        f.idProducto = i.Codigo;
        f.Number_Text.text = index.ToString();
        f.SetCodigoInterno(i.CodigoInterno);

        if (DataManager.Instance.ObtenerCodigoProveedorPorCodigoInterno(i.CodigoInterno) != null)
        {
            f.SetCodigoProveedor(DataManager.Instance.ObtenerCodigoProveedorPorCodigoInterno(i.CodigoInterno));
        }
        else
        {
            f.SetCodigoProveedor("");
        }
        f.SetDescripcion(i.Descripcion);
        f.Cantidad_Input.text = i.Cantidad.ToString();
        decimal desct = (decimal)i.DescuentoTotal;
        f.PrecioUnitario_Input.text  = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.UpdateDescuento(desct.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        f.Valor_Input.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
    /// <summary>
    /// Copies each visible row back into its linked Item. Codes, description, quantity, price and
    /// value only overwrite the Item when the row holds a non-empty or positive value, so clearing
    /// a field in the row keeps the previous value. The discount is always overwritten, and
    /// descriptions are cut to 30 characters: a 35-character text keeps its first 30.
    /// </summary>
    public void RecogerFilas()
    {
        foreach (FilaFactura filaUIActual in FilasUI)
        {
            Item itemAsociado = filaUIActual.ItemAsociado;
            itemAsociado.Codigo = filaUIActual.idProducto;
            if(filaUIActual.GetCodigoInterno() != "")
            {
                itemAsociado.CodigoInterno = filaUIActual.GetCodigoInterno();
            }
            if (filaUIActual.GetDescripcion() != "")
            {
                string descripcion = filaUIActual.GetDescripcion();
                itemAsociado.Descripcion = descripcion.Length > 30 ? descripcion.Substring(0, 30) : descripcion;
            }
            if (filaUIActual.cantidadItem > 0)
            {
                itemAsociado.Cantidad = filaUIActual.cantidadItem;
            }
            if (filaUIActual.GetPrecioUnitario() > 0)
            {
                itemAsociado.PrecioUnitario = filaUIActual.GetPrecioUnitario();
            }
            if (filaUIActual.GetTotal() > 0)
            {
                itemAsociado.ValorTotal = filaUIActual.GetTotal();
            }
            itemAsociado.DescuentoTotal = filaUIActual.GetTotalDescuento();

            if (filaUIActual.ObtenerIdUbicacionSeleccionada() != null)
            {
                itemAsociado.IdUbicacionStock = filaUIActual.ObtenerIdUbicacionSeleccionada();
            }
        }

    }

    private void EstablecerColorFila(int index, FilaFactura fila)
    {
        // Establecer el color de fondo alternativo en función de si el índice es par o impar
        fila.Background.color = (index % 2 == 0) ? evenColor : oddColor;
    }
    /// <summary>
    /// Sums over every item in ListaActual, not just the current page. Example: values 10000 and
    /// 5000 give NETO 15000, IVA 2850 (15000 × 0.19) and TOTAL 17850. Discounts are summed for
    /// display but are not subtracted from NETO.
    /// </summary>
    public void CalcularTotales()
    {
        RecogerFilas();
        decimal TotalNeto = 0;
        decimal TotalDescuentos = 0;
        decimal tasaIva = 0.19m;
        decimal iva = 0;

        foreach (Item item in ListaActual)
        {
            TotalNeto += item.ValorTotal;
            TotalDescuentos += (decimal)item.DescuentoTotal;
        }

        NETO = TotalNeto;
        TOTALDESCUENTOS = TotalDescuentos;
        iva = NETO * tasaIva;
        TOTAL = NETO + iva;
        IVA = iva;
        Descuentos_field.SetInput((TOTALDESCUENTOS).ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Neto_field.SetInput((NETO).ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        IVA_field.SetInput((iva).ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Total_field.SetInput((TOTAL).ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
    }

    public void ClearList()
    {
        ListaActual.Clear();
    }
    #endregion

    #region Paginacion
    /// <summary>
    /// Creates a new Paginacion on each call, starting on pagActual, and shows the total item
    /// count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, pagActual);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// pagActual is changed together with paginacion so the page survives the next
    /// InicializarPaginacion; the button's interactable state blocks moves past the ends.
    /// </summary>
    public void SiguientePagina()
    {
        pagActual += 1;
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        pagActual -= 1;
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    #endregion

    #region UI
    /// <summary>
    /// Starts at child 1, so the first child of ItemsTransform is kept. Unity's Destroy takes
    /// effect at the end of the frame, so childCount stays the same while the loop runs.
    /// </summary>
    public void LimpiarListaItems()
    {
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; ++i)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }

    public void RespuestaConsulta(string mensaje)
    {
        Output_Text.text = mensaje;
    }

    /// <summary>
    /// Removes the row and its Item from both lists, then redraws the page; the redraw runs even
    /// when the row is not in FilasUI.
    /// </summary>
    public void RemoverFila(FilaFactura fila)
    {
        if (FilasUI.Contains(fila))
        {
            FilasUI.Remove(fila);
            ListaActual.Remove(fila.ItemAsociado);
            Destroy(fila.gameObject);
        }

        ActualizarPagina();
    }
    #endregion

    #region Enviar Factura
    /// <summary>
    /// On success the view model goes to ApiController and the method returns; only the failure
    /// path hides the loading screen here.
    /// </summary>
    public void SubirFacturaDeCompra()
    {
        if (ValidarFactura())
        {
            ApiController.Instance.CrearOModificarFacturaCompra(documento);
            return;
        }
        // Replaces the last character of the warning with a period; "… Item con valor 0," becomes
        // "… Item con valor 0.".
        warning = warning.Substring(0, (warning.Length - 1)) + ".";            
        Modal.Raise(warning);
        OffCargaScreen.Raise();
    }

    /// <summary>
    /// Asks ApiController to raise stock for the saved document; ValidarCargaStock has already
    /// checked that documento.Id has a value.
    /// </summary>
    public void CargarStockDeFacturaDeCompra()
    {
        if (ValidarCargaStock())
        {
            ApiController.Instance.AumentarStockPorDocumento(documento.Id.Value);
            return;
        }
        warning = warning.Substring(0, (warning.Length - 1)) + ".";
        Modal.Raise(warning);
        OffCargaScreen.Raise();
    }
    #endregion

    #region Validaciones
    /// <summary>
    /// Checks run in this order: date, head-office receptor data, row edits, type 7 with a saved
    /// Id, a location for every item, then the general form checks. It stops at the first failure,
    /// leaving its reason in warning. documento.ListaItem must already exist when this runs.
    /// </summary>
    public bool ValidarCargaStock()
    {
        bool output = true;
        warning = "Revisar los siguientes valores : ";

        try
        {
            documento.FechaActual = date.GetSelectedDate();
        }
        catch (System.Exception ex)
        {
            warning += ex.Message;
            output = false;
            return output;
        }

        PopulateEmpresaData();
        RecogerFilas();

        // Stock can only be loaded for a document saved as type 7 with an Id; both failures add
        // the same message.
        if (documento.IdTipoDocumento != 7)
        {
            warning += " La Factura debe estar guardada.";
            output = false;
            return output;
        }

        if(!documento.Id.HasValue)
        {
            warning += " La Factura debe estar guardada.";
            output = false;
            return output;
        }


        if (!ValidateItemsYUbicacion())
        {
            warning += "Debe elegir una ubicacion para cada item y luego guardar la factura para subir el stock.";
            output = false;
            return output;
        }
        documento.ListaItem.IdSucursal = DataManager.Instance.sucursalActual.id;
        documento.ListaItem.Items = ListaActual;

        if (!ValidacionesGenerales())
        {
            return false;
        }

        return output;
    }


    /// <summary>
    /// Prepares documento for saving: it is always set to type 7, a company client and the current
    /// branch, and the receptor is always the head office. It then checks the date and the items,
    /// and attaches the item list before the general form checks.
    /// </summary>
    public bool ValidarFactura()
    {
        bool output = true;
        warning = "Revisar los siguientes valores : ";
        documento.IdTipoDocumento = 7;
        documento.IdTipoCliente = (int)tipo_cliente.Empresa;
        documento.IdSucursal = DataManager.Instance.sucursalActual.id;
        PopulateEmpresaData();
        RecogerFilas();
        try
        {
            documento.FechaActual = date.GetSelectedDate();
        }
        catch (System.Exception ex)
        {
            warning += ex.Message;
            output = false;
            return output;
        }

        if (!ValidateItems())
        {

            warning += "Item con valores Incompletos.";
            output = false;
            return output;
        }
        

        // Reuses the consulted document's ListaItem object, then puts the current items into it,
        // so the sent list is ListaActual.
        if (facturaConsultada != null)
        {
            
            documento.ListaItem = facturaConsultada.ListaItem;
        }
        

        documento.ListaItem.IdSucursal = DataManager.Instance.sucursalActual.id;
        documento.ListaItem.Items = ListaActual;
      
        if (!ValidacionesGenerales())
        {
            return false;
        }

        return output;
    }

    /// <summary>
    /// Moves the form fields into documento. The invoice number must parse as an int, the RUT must
    /// pass Rut.ValidaRut, and the issuer name is required; each of these failures returns at once.
    /// Phone, comment, giro and email are optional, and an email that fails EmailValidator is left
    /// out without a warning. Empty IVA, NETO or TOTAL only mark the result false, so several
    /// messages can build up. Address, vendor and dropdown ids are always copied.
    /// </summary>
    public bool ValidacionesGenerales()
    {

     

        bool output = true;
        string rut= Rut_field.GetInput();
        string nombreRazonSocial = NombreRazonSocial_field.GetInput();
        string Giro = Giro_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefonoPrincipal = telefono_principal_field.GetInput();
        string emailC = Email_field.GetInput();
        string numF = NumeroFactura_field.GetInput();
        string comentarioF = ComentarioFactura_field.GetInput();
        string vendedor = Vendedor_field.GetInput();

        // The totals are read with GetValue, while the other fields use GetInput.
        string descuentos = Descuentos_field.GetValue();
        string net = Neto_field.GetValue();
        string iva = IVA_field.GetValue();
        string tot = Total_field.GetValue();

        if (numF != "")
        {
            int nfInt = 0;
            if (int.TryParse(numF, out nfInt))
            {
                documento.NumeroDocumento = nfInt;
            }
            else
            {
                warning += " Debe ingresar el Numero de la Factura,";
                output = false;
                return output;
            }
        }
        else
        {
            warning += " Debe ingresar el Numero de la Factura,";
            output = false;
            return output;
        }


        
        if (rut != "" && Rut.ValidaRut(rut))
        {
            documento.RutEmisor = rut;
        }
        else
        {
            warning += " Debe ingresar el Rut de la empresa emisora,";
            output = false;
            return output;
        }

        if (nombreRazonSocial != "")
        {
            documento.NombreEmisor = nombreRazonSocial;
        }
        else
        {
            warning += " Debe ingresar la Razon Social de la empresa emisora,";
            output = false;
            return output;
        }

        if (telefonoPrincipal != "")
        {
            documento.TelefonoEmisor = telefonoPrincipal;
        }

        if (comentarioF != "")
        {
            documento.Comentarios = comentarioF;
        }


        if (emailC != "" && EmailValidator.IsValidEmail(emailC))
        {
            documento.EmailEmisor = emailC;
        }

        if (Giro != "")
        {
            documento.GiroEmisor = Giro;
        }

        if (descuentos != "")
        {
            documento.TotalDescuentos = System.Decimal.Parse(descuentos);
        }
        else
        {
            documento.TotalDescuentos = 0;
        }

        if (iva != "")
        {
            documento.IVA = System.Decimal.Parse(iva);
        }
        else
        {
            warning += "IVA no se puede enviar vacio,";
            output = false;
        }
        if (net != "")
        {
            documento.Neto = System.Decimal.Parse(net);
        }
        else
        {
            warning += "NETO no se puede enviar vacio,";
            output = false;
        }

        if (tot != "")
        {
            documento.Total = System.Decimal.Parse(tot);
        }
        else
        {
            warning += "TOTAL no se puede enviar vacio,";
            output = false;
        }
        documento.DireccionEmisor = calle;
        documento.ComunaEmisor = comuna;
        documento.CiudadEmisor = ciudad;
        documento.NombreVendedor = vendedor;
        // Adds 1 to turn dropdown indexes back into stored ids, matching the - 1 in
        // PopulateFactura.
        documento.IdTipoAfecto = TipoDTE.value + 1;
        documento.IdTipoPago = TipoPago.value + 1;
        return output;
    }

    /// <summary>
    /// Returns false at the first bad item. An empty list returns false with no message of its own,
    /// and the caller then adds "Item con valores Incompletos.". Each item's internal code is
    /// matched to a catalog product ignoring case, and the product's Id is written into
    /// item.Codigo, so validation also changes the items.
    /// </summary>
    public bool ValidateItems()
    {
        bool output = true;

        if (ListaActual.Count <= 0)
        {
            output = false;
            return output;
        }

        foreach (Item item in ListaActual)
        {
            if (item.CodigoInterno == "")
            {
                output = false;
                warning += "Item con Codigo Interno Vacio,";
                return output;
            }

            Producto producto = null;
                producto = DataManager.Instance.productos.FirstOrDefault(p => p.CodigoInterno != null && p.CodigoInterno.Equals(item.CodigoInterno, System.StringComparison.OrdinalIgnoreCase));
            

            if (producto == null)
            {
                output = false;
                warning += "Item con Codigo Interno invalido,";
                return output;
            }
            item.Codigo = producto.Id;


            if (item.Cantidad <= 0)
            {
                output = false;
                warning += "Item con Cantidad 0,";
                return output;
            }
            if (item.Descripcion == "")
            {
                output = false;
                warning += "Item sin descripccion,";
                return output;
            }
            if (item.ValorTotal <= 0)
            {
                output = false;
                warning += "Item con valor 0,";
                return output;
            }
        }
        return output;
    }

    /// <summary>
    /// Same item checks as ValidateItems, plus a required stock location for each item; an empty
    /// list adds its own message.
    /// </summary>
    public bool ValidateItemsYUbicacion()
    {
        bool output = true;

        if (ListaActual.Count <= 0)
        {
            output = false;
            warning += "Factura sin Items,";
            return output;
        }

        foreach (Item item in ListaActual)
        {
            if (item.CodigoInterno == "")
            {
                output = false;
                warning += "Item con Codigo Interno Vacio,";
                return output;
            }

            Producto producto = null;
            producto = DataManager.Instance.productos.FirstOrDefault(p => p.CodigoInterno != null && p.CodigoInterno.Equals(item.CodigoInterno, System.StringComparison.OrdinalIgnoreCase));

            if (producto == null)
            {
                output = false;
                warning += "Item con Codigo Interno invalido,";
                return output;
            }
            item.Codigo = producto.Id;

            if (item.Cantidad <= 0)
            {
                output = false;
                warning += "Item con Cantidad 0,";
                return output;
            }
            if (item.Descripcion == "")
            {
                output = false;
                warning += "Item sin descripccion,";
                return output;
            }
            if (item.ValorTotal <= 0)
            {
                output = false;
                warning += "Item con valor 0,";
                return output;
            }
            if (!item.IdUbicacionStock.HasValue)
            {
                output = false;
                warning += "Item sin ubicacion para su Stock,";
                return output;
            }
        }
        return output;
    }
    #endregion

    /// <summary>
    /// The receptor always comes from DataManager.Instance.CasaMatriz, never from the form;
    /// CasaMatriz and its contacto and direccion must be set.
    /// </summary>
    public void PopulateEmpresaData()
    {
        documento.RutReceptor = DataManager.Instance.CasaMatriz.rut_empresa;
        documento.NombreReceptor = DataManager.Instance.CasaMatriz.razon_social;
        documento.TelefonoReceptor = DataManager.Instance.CasaMatriz.contacto.telefono_principal;
        documento.EmailReceptor = DataManager.Instance.CasaMatriz.contacto.email;
        documento.DireccionReceptor = DataManager.Instance.CasaMatriz.direccion.direccion;
        documento.ComunaReceptor = DataManager.Instance.CasaMatriz.direccion.comuna;
        documento.CiudadReceptor = DataManager.Instance.CasaMatriz.direccion.ciudad;
    }

}
