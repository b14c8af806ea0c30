/*
 * Moves stock between storage locations (ubicaciones) in two modes: a single product, with origin
 * and destination picked from cascading sucursal-then-ubicación dropdowns, or all items of a
 * consulted document moved together from the document's own location. OnEnable fills both sucursal
 * dropdowns and wires handlers that fill the matching ubicación dropdown and show the stock found
 * there. The Formulario methods switch which panels are visible and load the product or document
 * from DataManager. The Intentar methods validate, then either send a view model through
 * ApiController or raise the built warning on the Modal event. Validation writes the selected ids
 * into the shared view models, so it must run before anything is sent.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MoverStock : MonoBehaviour
{
  [SerializeField] private TMP_Text OutText;
  [SerializeField] private TMP_Text Destino_OutText;
  [SerializeField] private TMP_Text Origen_OutText;
  [SerializeField] private TMP_Text NDocumento_Text;
  [SerializeField] private TMP_Text UbiacionOrigenFactura_Text;
  [SerializeField] private TMP_Text Emisor_Text;
  public TMP_Text StockOrigen;
  public TMP_Text StockDestino;
  [SerializeField] private DropdownControllerWithSearch Origen_SucursalDropdown;
  [SerializeField] private DropdownControllerWithSearch Origen_UbicacionesDropdown;
  [SerializeField] private DropdownControllerWithSearch Destino_SucursalDropdown;
  [SerializeField] private DropdownControllerWithSearch Destino_UbicacionesDropdown;
  [SerializeField] private Campo CantidadAMover_field;
  [SerializeField] public GameEventStringSO Modal;
  [SerializeField] public GameEventSO OnCargaScreen;
  /// <summary>
  /// Built by the Validar methods: a fixed prefix plus one reason that ends in a comma, which the
  /// Intentar methods turn into a period.
  /// </summary>
  private string warning;

  private Producto ProductoSeleccionado = new Producto();

  public List<Stock> stockActual = new List<Stock>();

  /// <summary>
  /// Request for the single-product move. FormularioModificarStock sets its product id, and
  /// ValidarFormularioMoverStock sets its location ids and quantity.
  /// </summary>
  private MoverStockViewModel StockIngresado = new MoverStockViewModel();

  private Documento facturaConsultada = new Documento();
  /// <summary>
  /// Request for the whole-document move. It holds one entry per item plus the origin, and the
  /// destination is added only when validation passes.
  /// </summary>
  private MoverStockMultipleViewModel moverStockMultipleViewModel = new MoverStockMultipleViewModel();

  public GameObject Origen;
  public GameObject BotonMoverStock;
  public GameObject DocumentoOrigen;
  /// <summary>
  /// Destination chosen in document mode. It is reset to 0 when the document form opens and set
  /// only when ValidarFormularioMoverStockFactura passes. ActualizarDocumentoConStockTrasladado
  /// then writes it onto every item.
  /// </summary>
  private int IdUbicacionDestino;
  private void OnEnable()
  {
    // Ubicación dropdowns start with no options and are filled only once a sucursal is picked. The
    // listeners added here are removed in OnDisable, so re-enabling the object does not stack
    // duplicate handlers.
    PopulateDropdownOrigenSucursales();
    Origen_UbicacionesDropdown.InitializeWithNoOptions();
    Origen_SucursalDropdown.OnValueChanged.AddListener(OnSucursalOrigenDropdownValueChanged);
    Origen_UbicacionesDropdown.OnValueChanged.AddListener(OnOrigenUbicacionDropdownValueChanged);

    PopulateDropdownDestinoSucursales();
    Destino_UbicacionesDropdown.InitializeWithNoOptions();
    Destino_SucursalDropdown.OnValueChanged.AddListener(OnSucursalDestinoDropdownValueChanged);
    Destino_UbicacionesDropdown.OnValueChanged.AddListener(OnDestinoUbicacionDropdownValueChanged);
  }

  private void OnDisable()
  {
    Origen_SucursalDropdown.OnValueChanged.RemoveListener(OnSucursalOrigenDropdownValueChanged);
    Origen_UbicacionesDropdown.OnValueChanged.RemoveListener(OnOrigenUbicacionDropdownValueChanged);
    Destino_SucursalDropdown.OnValueChanged.RemoveListener(OnSucursalDestinoDropdownValueChanged);
    Destino_UbicacionesDropdown.OnValueChanged.RemoveListener(OnDestinoUbicacionDropdownValueChanged);
  }

  public void FormularioMoverSotckPorDocumento()
  {
    // Clearing this first means a document saved before a successful validation gets location 0,
    // not a destination left over from an earlier document.
    IdUbicacionDestino = 0;
    // Document mode hides the per-product origin picker and its move button, because the origin
    // comes from the document itself.
    Origen.SetActive(false);
    BotonMoverStock.SetActive(false);
    DocumentoOrigen.SetActive(true);
    facturaConsultada = DataManager.Instance.documentoConsultado;
    // A fresh view model keeps Productos from collecting the items of a previously opened
    // document.
    moverStockMultipleViewModel = new MoverStockMultipleViewModel();


    PopulateItems();

    PopulateOrigen();
  }
  public void ActualizarDocumentoConStockTrasladado()
  {
    // Points every item at the destination stored during validation, then saves the whole document
    // so its items record the new location.
    foreach (var item in facturaConsultada.ListaItem.Items)
    {
      item.IdUbicacionStock = IdUbicacionDestino;
    }
    Debug.Log("ActualizarDocumentoConStockTrasladado");
    ApiController.Instance.CrearOModificarDocumento(DocumentoMapper.ConvertirADocumentoViewModel(facturaConsultada));
  }

  private void PopulateOrigen()
  {
    // The first item's location is used as the origin for the whole document. This requires at
    // least one item whose IdUbicacionStock is set, since Value throws on null.
    int IdUbicacionStockDocumento = facturaConsultada.ListaItem.Items[0].IdUbicacionStock.Value;
    moverStockMultipleViewModel.IdUbicacionStockOrigen = IdUbicacionStockDocumento;
    moverStockMultipleViewModel.IdSucursalOrigen = facturaConsultada.IdSucursal;
    // Destination sucursal is set equal to the origin's; ValidarFormularioMoverStockFactura also
    // rejects any other destination sucursal.
    moverStockMultipleViewModel.IdSucursalDestino = facturaConsultada.IdSucursal;
    NDocumento_Text.text = facturaConsultada.NumeroDocumento.ToString();
    UbiacionOrigenFactura_Text.text = DataManager.Instance.ObtenerNombreUbicacionPorId(IdUbicacionStockDocumento);
    Emisor_Text.text = facturaConsultada.NombreEmisor.ToString();
  }

  private void PopulateItems()
  {
    foreach (Item item in facturaConsultada.ListaItem.Items)
    {
      // Each item becomes one product entry, using its Codigo as the product id with its full
      // invoiced quantity.
      moverStockMultipleViewModel.Productos.Add(new MovimientoProductoViewModel(item.Codigo.Value, item.Cantidad));
    }
  }
  public void FormularioModificarStock()
  {
    LimpiarFormulario();
    Origen.SetActive(true);
    BotonMoverStock.SetActive(true);
    DocumentoOrigen.SetActive(false);
    StockIngresado = new MoverStockViewModel();
    ProductoSeleccionado = DataManager.Instance.ProductoConsultado;
    StockIngresado.IdProducto = ProductoSeleccionado.Id;
    // This only shows a message; the form still opens when DataManager holds no stock.
    if (DataManager.Instance.stockConsultado.Count == 0)
    {
      OutText.text = "No hay Stock disponible para mover";
    }
  }

  public void SoliciartStock()
  {
    // Shows the loading screen before the request; this method does not hide it again.
    OnCargaScreen.Raise();
    ApiController.Instance.TraerTodosLosUltimosStock();
  }

  public void LimpiarFormulario()
  {
    CantidadAMover_field.LimpiarInput();
    Destino_OutText.text = "";
    Origen_OutText.text = "";
    StockOrigen.text = "0";
    StockDestino.text = "0";
    Origen_SucursalDropdown.CerrarDropdown();
    Origen_UbicacionesDropdown.CerrarDropdown();
    Destino_SucursalDropdown.CerrarDropdown();
    Destino_UbicacionesDropdown.CerrarDropdown();
  }

  public void IntentarMoverStock()
  {
    if (ValidarFormularioMoverStock())
    {
      ApiController.Instance.MoverStock(StockIngresado);
    }
    else
    {
      // Replaces the trailing comma of the reason with a period. For example, "Revisar los
      // siguientes valores :  Debe seleccionar Ubicacion de Destino," becomes "...Destino.".
      warning = warning.Substring(0, warning.Length - 1) + ".";
      Modal.Raise(warning);
    }
  }

  public void IntentarMoverFacturaStock()
  {
    if (ValidarFormularioMoverStockFactura())
    {
      ApiController.Instance.MoverStockMultiple(moverStockMultipleViewModel);
    }
    else
    {
      warning = warning.Substring(0, warning.Length - 1) + ".";
      Modal.Raise(warning);
    }
  }

  /// <summary>
  /// Checks run in order and return at the first failure, so the warning holds one reason. The
  /// order is: destination picked, destination different from the first item's location,
  /// destination sucursal equal to the document's. Only on success is the destination stored in
  /// IdUbicacionDestino and in the view model.
  /// </summary>
  public bool ValidarFormularioMoverStockFactura()
  {
    bool DatosValidos = true;
    warning = "Revisar los siguientes valores : ";

    // A SelectedId of -1 is rejected the same way as null.
    if (Destino_UbicacionesDropdown.SelectedId == null || Destino_UbicacionesDropdown.SelectedId == -1)
    {
      warning += " Debe seleccionar Ubicacion de Destino,";
      DatosValidos = false;
      return DatosValidos;
    }
    if (Destino_UbicacionesDropdown.SelectedId == facturaConsultada.ListaItem.Items[0].IdUbicacionStock.Value)
    {
      warning += " El Origen debe se diferente del Destino,";
      DatosValidos = false;
      return DatosValidos;
    }

    // Reads Value, so a destination sucursal must be selected at this point.
    if (Destino_SucursalDropdown.SelectedId.Value != facturaConsultada.IdSucursal)
    {
      warning += " El stock solo se puede mover dentro de una misma sucursal,";
      DatosValidos = false;
      return DatosValidos;
    }

    IdUbicacionDestino = Destino_UbicacionesDropdown.SelectedId.Value;
    moverStockMultipleViewModel.IdUbicacionStockDestino = IdUbicacionDestino;


    return DatosValidos;
  }
  /// <summary>
  /// Uses the same return-at-first-failure order as the document check: both locations picked,
  /// different from each other, origin has a stock record, then the quantity. Sucursal and location
  /// ids are copied into StockIngresado before the quantity is checked, so they are set even when
  /// validation fails on quantity.
  /// </summary>
  public bool ValidarFormularioMoverStock()
  {
    bool DatosValidos = true;
    warning = "Revisar los siguientes valores : ";
    string CantidadAMover = CantidadAMover_field.GetInput();



    if (Origen_UbicacionesDropdown.SelectedId == null || Origen_UbicacionesDropdown.SelectedId == -1)
    {
      warning += " Debe seleccionar Ubiacion de Origen,";
      DatosValidos = false;
      return DatosValidos;
    }

    if (Destino_UbicacionesDropdown.SelectedId == null || Destino_UbicacionesDropdown.SelectedId == -1)
    {
      warning += " Debe seleccionar Ubicacion de Destino,";
      DatosValidos = false;
      return DatosValidos;
    }

    // Both values are known non-null and not -1 here, so this compares the two selected ids
    // directly.
    if (Destino_UbicacionesDropdown.SelectedId == Origen_UbicacionesDropdown.SelectedId)
    {
      warning += " El Origen debe se diferente del Destino,";
      DatosValidos = false;
      return DatosValidos;
    }


    // An origin with no stock record is rejected. The destination is not looked up, and its
    // handler shows 0 for such locations.
    Stock stockOrigen = DataManager.Instance.ObtenerStockPorIdUbicacionStock(Origen_UbicacionesDropdown.SelectedId.Value);
    if (stockOrigen == null)
    {
      warning += " Debe selecionar ubicaciones validas,";
      DatosValidos = false;
      return DatosValidos;
    }
    StockIngresado.IdSucursalDestino = Destino_SucursalDropdown.SelectedId.Value;
    StockIngresado.IdUbicacionStockDestino = Destino_UbicacionesDropdown.SelectedId.Value;

    StockIngresado.IdSucursalOrigen = Origen_SucursalDropdown.SelectedId.Value;
    StockIngresado.IdUbicacionStockOrigen = Origen_UbicacionesDropdown.SelectedId.Value;


    // The quantity must parse as an int, be above 0 and not exceed the origin's stock. With 3 in
    // stock, "5" fails, "3" passes, "0" or "-1" ask for a positive value, and "" or "2.5" ask for
    // a whole number.
    if (CantidadAMover != "" && int.TryParse(CantidadAMover, out int CantidadParseada))
    {
      if (CantidadParseada > 0)
      {
        if (CantidadParseada > stockOrigen.Cantidad)
        {
          warning += " El Stock a Mover debe ser menor o igual que el Stock Disponible,";
          DatosValidos = false;
          return DatosValidos;
        }
        StockIngresado.Cantidad = CantidadParseada;
      }
      else
      {
        warning += " El Stock a Mover debe ser mayor que 0,";
        DatosValidos = false;
        return DatosValidos;
      }
    }
    else
    {
      warning += " Debe ingresar el Stock a Mover como numero entero,";
      DatosValidos = false;
      return DatosValidos;
    }
    return DatosValidos;
  }


  /// <summary>
  /// Lists every sucursal in DataManager, labelled by name and keyed by id. An empty list only
  /// shows a message and leaves the dropdown with no options.
  /// </summary>
  public void PopulateDropdownOrigenSucursales()
  {

    List<DropdownOption> dropdownOptions = new List<DropdownOption>();


    List<Sucursal> sucursales = DataManager.Instance.sucursales;
    if (sucursales == null || sucursales.Count == 0)
    {
      Debug.LogWarning("No hay sucursales disponibles");
      Origen_OutText.text = "No hay sucursales disponibles";
    }
    else
    {
      Origen_OutText.text = "";
    }
    foreach (Sucursal sucursal in sucursales)
    {
      DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
      dropdownOptions.Add(option);
    }

    Origen_SucursalDropdown.SetOptions(dropdownOptions);
  }
  /// <summary>
  /// A null selection leaves the ubicación dropdown as it was.
  /// </summary>
  private void OnSucursalOrigenDropdownValueChanged(int? selectedId)
  {
    if (selectedId != null)
    {
      PopulateOrigenDropdownUbicaciones();
    }


  }
  public void PopulateOrigenDropdownUbicaciones()
  {
    // Options are rebuilt from scratch for the currently selected origin sucursal, so choosing
    // another sucursal replaces them.
    Origen_UbicacionesDropdown.CerrarDropdown();
    List<DropdownOption> dropdownOptions = new List<DropdownOption>();

    int SucursalId = Origen_SucursalDropdown.SelectedId.Value;

    List<UbicacionStock> ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(SucursalId);
    if (ubicaciones == null || ubicaciones.Count == 0)
    {
      Debug.LogWarning("No hayubicaciones disponibles para esta sucursal");
      Origen_OutText.text = "No hay ubicaciones disponibles para esta sucursal";
    }
    else
    {
      Origen_OutText.text = "";
    }
    foreach (UbicacionStock ubicacion in ubicaciones)
    {
      DropdownOption option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
      dropdownOptions.Add(option);

    }

    Origen_UbicacionesDropdown.SetOptions(dropdownOptions);
  }

  private void OnOrigenUbicacionDropdownValueChanged(int? selectedId)
  {
    Debug.LogWarning("OnOrigenUbicacionDropdownValueChanged id :" + selectedId);
    if (selectedId != null)
    {
      // Shows the quantity on record for the chosen origin. If no record exists, the displayed
      // value stays as it was and only a log entry is written.
      Stock stockOrigen = DataManager.Instance.ObtenerStockPorIdUbicacionStock(selectedId.Value);
      if (stockOrigen != null)
      {
        StockOrigen.text = stockOrigen.Cantidad.ToString();
      }
      else
      {

        Debug.LogWarning("STOCK NULL : " + selectedId);
      }


    }
    else
    {
      StockOrigen.text = "NULL";
      Origen_OutText.text = "Debe selccionar una ubicacion con stock dispoble como origen";
    }
  }

  public void PopulateDropdownDestinoSucursales()
  {
    Destino_SucursalDropdown.CerrarDropdown();
    List<DropdownOption> dropdownOptions = new List<DropdownOption>();
    List<Sucursal> sucursales = DataManager.Instance.sucursales;
    if (sucursales == null || sucursales.Count == 0)
    {
      Debug.LogWarning("No hay sucursales disponibles");
      Destino_OutText.text = "No hay sucursales disponibles";
    }
    else
    {
      Destino_OutText.text = "";
    }
    foreach (Sucursal sucursal in sucursales)
    {
      DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
      dropdownOptions.Add(option);
    }
    Destino_SucursalDropdown.SetOptions(dropdownOptions);
  }

  private void OnSucursalDestinoDropdownValueChanged(int? selectedId)
  {
    if (selectedId != null)
    {
      PopulateDestinoDropdownUbicaciones();
    }
  }

  public void PopulateDestinoDropdownUbicaciones()
  {
    List<DropdownOption> dropdownOptions = new List<DropdownOption>();
    int SucursalId = Destino_SucursalDropdown.SelectedId.Value;
    List<UbicacionStock> ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(SucursalId);
    if (ubicaciones == null || ubicaciones.Count == 0)
    {
      Debug.LogWarning("No ha yubicaciones disponibles para esta sucursal");
      Destino_OutText.text = "No hay ubicaciones disponibles para esta sucursal";
    }
    else
    {
      Destino_OutText.text = "";
    }
    foreach (UbicacionStock ubicacion in ubicaciones)
    {
      DropdownOption option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
      dropdownOptions.Add(option);

    }
    Destino_UbicacionesDropdown.SetOptions(dropdownOptions);
  }

  private void OnDestinoUbicacionDropdownValueChanged(int? selectedId)
  {
    Debug.LogWarning("OnDestinoUbicacionDropdownValueChanged id :" + selectedId);
    if (selectedId != null)
    {
      // Unlike the origin, a destination with no stock record shows 0. ValidarFormularioMoverStock
      // places no stock requirement on the destination.
      Stock stockDestino = DataManager.Instance.ObtenerStockPorIdUbicacionStock(selectedId.Value);
      if (stockDestino != null)
      {
        StockDestino.text = stockDestino.Cantidad.ToString();

      }
      else
      {
        StockDestino.text = "0";
        Debug.LogWarning("STOCK NULL : " + selectedId);
      }

    }
    else
    {
      StockDestino.text = "NULL";
    }
  }
}
