/*
 * Loads sale prices for the items of a consulted purchase document. It asks ApiController for the
 * latest negocios of the current sucursal for the document's products, and NegociosRecibidos
 * builds one FilaNegocioFactura row per item under ItemsTransform. Paging only toggles row
 * visibility, so every row stays alive with its inputs, and the Apply methods and validation reach
 * all of them. CargarPreciosDeFacturaDeCompra validates each row into a
 * NegocioFacturaCargaViewModel and sends the whole list through ApiController.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NegocioFacturaHandler : MonoBehaviour
{
  private Documento facturaConsultada = new Documento();

  [Header("Porcentajes")]
  [Space]
  public TMP_InputField flete_porcentaje_Input;
  public TMP_InputField credito_porcentaje_Input;
  public TMP_InputField leyRep_porcentaje_Input;
  public TMP_InputField margen_porcentaje_Input;
  public TMP_InputField variacion_porcentaje_Input;

  [Header("Valores")]
  [Space]
  [SerializeField] private Campo Flete_field;
  [SerializeField] private Campo LeyRep_field;

  [SerializeField] private TMP_Text Output_Text;
  [SerializeField] private TMP_Text NumeroDocumento_Text;
  [SerializeField] private TMP_Text EmisorDocumento_Text;
  /// <summary>
  /// One row per item, in item order, so an index here matches the same index in itemsEnFactura.
  /// </summary>
  List<FilaNegocioFactura> FilasUI = new List<FilaNegocioFactura>();
  /// <summary>
  /// Rebuilt by ValidarCargaNegocio on each upload attempt.
  /// </summary>
  List<NegocioFacturaCargaViewModel> CargaDePrecios = new List<NegocioFacturaCargaViewModel>();
  public FilaNegocioFactura filaNegocio;
  private NegociosPorSucursalYProductosViewModel NegociosAConsultar = new NegociosPorSucursalYProductosViewModel();

  [Header("Paginacion Servicios")]
  [Space]
  [SerializeField] private TMP_Text paginaActualText;
  [SerializeField] private TMP_Text TotalPaginasText;
  [SerializeField] private TMP_Text totalElementosText;
  [SerializeField] private Button botonPaginaSiguiente;
  [SerializeField] private Button botonPaginaAnterior;
  /// <summary>
  /// Set in the inspector; 50 is only the default.
  /// </summary>
  [SerializeField] private int elementosPorPagina = 50;
  private List<Item> itemsEnFactura = new List<Item>();
  private Paginacion paginacion;
  public Transform ItemsTransform;

  [Header("Eventos")]
  [Space]
  [SerializeField] public GameEventStringSO Modal;
  private string warning;
  [SerializeField] public GameEventSO OffCargaScreen;
  [SerializeField] public GameEventSO OnCargaScreen;
  public Color oddColor;
  public Color evenColor;
  public TabNavigation navigation;
  private void OnEnable()
  {
    botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
    botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
  }

  private void OnDisable()
  {
    botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
    botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
  }

  public void PopulateItemList()
  {
    // Holds the document's own item list, not a copy.
    itemsEnFactura = DataManager.Instance.documentoConsultado.ListaItem.Items;
    NumeroDocumento_Text.text = DataManager.Instance.documentoConsultado.NumeroDocumento.ToString();
    EmisorDocumento_Text.text = DataManager.Instance.documentoConsultado.NombreEmisor.ToString();
    CargaDePrecios = new List<NegocioFacturaCargaViewModel>();
    // An empty document sends no request and only logs an error; existing rows are left untouched.
    if (itemsEnFactura.Count > 0)
    {
      SolicitarNegocios();
    }
    else
    {
      Debug.LogError("factura con items vacia");
    }
  }

  public void SolicitarNegocios()
  {

    NegociosAConsultar.IdSucursal = DataManager.Instance.sucursalActual.id;
    // The request object is reused, so product ids are cleared first; otherwise ids from an
    // earlier document would also be sent.
    NegociosAConsultar.IdProductos.Clear();
    foreach (Item item in itemsEnFactura)
    {
      NegociosAConsultar.IdProductos.Add(item.Codigo.Value);
    }
    ApiController.Instance.ObtenerUltimosNegocios(NegociosAConsultar);

  }

  public void NegociosRecibidos()
  {
    // Una fila por item de la factura; las de otras paginas quedan ocultas con lo ingresado, para validarlas y subirlas todas
    LimpiarLista(ItemsTransform);
    FilasUI.Clear();
    InicializarPaginacion(itemsEnFactura.Count);
    ActualizarPagina();
  }

  public void ActualizarPagina()
  {

    botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
    botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

    // The loop starts at FilasUI.Count. After NegociosRecibidos clears the list, the first call
    // creates a row for every item, and later page changes create none.
    for (int i = FilasUI.Count; i < itemsEnFactura.Count; i++)
    {
      Item item = itemsEnFactura[i];
      FilaNegocioFactura fila = Instantiate(filaNegocio, ItemsTransform);
      int numero = i + 1;
      PopularDatosItem(fila, item, numero);
      fila.Handler = this;
      fila.AgregarNavegacion();
      FilasUI.Add(fila);

    }

    for (int i = 0; i < FilasUI.Count; i++)
    {
      // A row shows when its index lies in the range Paginacion reports. For example, with 120
      // items and 50 per page, if Paginacion gives 50 and 100 for page 2, rows 50 to 99 show.
      bool enPagina = i >= paginacion.ObtenerIndiceInicio() && i < paginacion.ObtenerIndiceFinal();
      FilasUI[i].gameObject.SetActive(enPagina);
      if (enPagina) FilasUI[i].AgregarNavegacion();
    }

    ActualizarTextoPaginacion();
  }

  public void LimpiarLista(Transform content)
  {
    // Keeps the first child (index 0) and destroys the rest. Destroy takes effect later in the
    // frame, so childCount does not shrink during the loop.
    if (content.childCount > 1)
    {
      for (int i = 1; i < content.childCount; i++)
      {
        Destroy(content.GetChild(i).gameObject);
      }
    }
  }

  private void PopularDatosItem(FilaNegocioFactura f, Item i, int index)
  {
    int id = i.Codigo.Value;
    f.SetId(id);
    f.idProducto = id;
    f.Number_Text.text = index.ToString();
    f.SetCodigoInterno(i.CodigoInterno);
    f.SetDescripcion(i.Descripcion);
    f.SetPrecioUnitario(i.PrecioUnitario);
    // Current final price and previous net invoice cost are looked up in DataManager by product
    // id, next to the invoice's own unit price.
    f.MostrarPrecioFinalActual(DataManager.Instance.ObtenerPrecioFinal(id));
    f.MostrarPrecioUnitarioAnterior(DataManager.Instance.ObtenerCostoFacturaNeto(id));
  }


  public void InicializarPaginacion(int total)
  {
    // Created anew on each load and sized to the item count.
    paginacion = new Paginacion(total, elementosPorPagina);
    totalElementosText.text = total.ToString();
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


  public void ApplyFleteToAll()
  {
    // Percentage and fixed value are parsed and applied independently. Input that does not parse
    // in the current culture is skipped and leaves rows unchanged. Every row is updated, including
    // those on hidden pages.
    float porcentaje = 0;
    if (float.TryParse(flete_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out porcentaje))
    {
      foreach (FilaNegocioFactura f in FilasUI)
      {
        f.SetFletePorcentaje((decimal)porcentaje);
      }
    }

    float valor = 0;
    if (float.TryParse(Flete_field.GetValue(), NumberStyles.Any, CultureInfo.CurrentCulture, out valor))
    {
      foreach (FilaNegocioFactura f in FilasUI)
      {
        f.SetFleteValor((decimal)valor);
      }
    }
  }

  public void ApplyLeyRepToAll()
  {
    float porcentaje = 0;
    if (float.TryParse(leyRep_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out porcentaje))
    {
      foreach (FilaNegocioFactura f in FilasUI)
      {
        f.SetLeyRepPorcentaje((decimal)porcentaje);
      }
    }

    float valor = 0;
    if (float.TryParse(LeyRep_field.GetValue(), NumberStyles.Any, CultureInfo.CurrentCulture, out valor))
    {
      foreach (FilaNegocioFactura f in FilasUI)
      {
        f.SetLeyRepValor((decimal)valor);
      }
    }
  }

  public void ApplyCreditoToAll()
  {
    float result = 0;
    if (float.TryParse(credito_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
    {
      foreach (FilaNegocioFactura f in FilasUI)
      {
        f.SetCreditoPorcentaje((decimal)result);
      }
    }
  }

  public void ApplyMargenToAll()
  {
    float result = 0;
    if (float.TryParse(margen_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
    {
      foreach (FilaNegocioFactura f in FilasUI)
      {
        // Margen goes in as text formatted with es-CL "N2" (25 becomes "25,00"), and the row then
        // recalculates from that text rather than through a setter.
        f.margen_Input.text = result.ToString("N2", new CultureInfo("es-CL"));
        f.AutoCalcularValor();

      }
    }
  }

  public void CargarSugeridoComoPrecioFinalEnTodos()
  {
    foreach (FilaNegocioFactura f in FilasUI)
    {
      f.CargarSugeridoComoPrecioFinal();
    }
  }

  public void ApplyVariacionToAll()
  {
    float result = 0;
    if (float.TryParse(variacion_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
    {
      foreach (FilaNegocioFactura f in FilasUI)
      {
        f.SetVariacionPorcentaje((decimal)result);
      }
    }
  }

  /// <summary>
  /// Same clearing as LimpiarLista, but always on ItemsTransform.
  /// </summary>
  public void LimpiarListaItems()
  {
    if (ItemsTransform.childCount > 1)
    {
      for (int i = 1; i < ItemsTransform.childCount; i++)
      {
        Destroy(ItemsTransform.GetChild(i).gameObject);
      }
    }
  }

  //ServiciosPost
  public void CargarPreciosDeFacturaDeCompra()
  {

    // On failure no request is sent, and the loading screen event is switched off.
    if (ValidarCargaNegocio())
    {
      ApiController.Instance.CargarNegocioFactura(CargaDePrecios);
    }
    else
    {
      warning = warning.Substring(0, warning.Length - 1) + ".";
      Modal.Raise(warning);
      OffCargaScreen.Raise();
    }
  }

  /// <summary>
  /// Builds one upload entry per row, in row order, and stops at the first row whose final price is
  /// 0 or below its total cost, so the warning names one product. CargaDePrecios then holds only
  /// the rows before that one, and the caller does not send it.
  /// </summary>
  public bool ValidarCargaNegocio()
  {
    bool DatosValidos = true;
    warning = "Revisar los siguientes valores : ";
    CargaDePrecios.Clear();

    foreach (FilaNegocioFactura f in FilasUI)
    {
      NegocioFacturaCargaViewModel n = new NegocioFacturaCargaViewModel();

      n.IdProducto = f.idProducto;
      // Every entry uses the current sucursal from DataManager.
      n.IdSucursal = DataManager.Instance.sucursalActual.id;
      n.Flete = f.GetFleteValor();
      n.FletePorcentaje = f.GetFletePorcentaje();
      n.LeyRep = f.GetLeyRepValor();
      n.LeyRepPorcentaje = f.GetLeyRepPorcentaje();
      n.CreditoPorcentaje = f.GetCreditoPorcentaje();
      n.CostoFacturaNeto = f.GetPrecioUnitario();
      n.CostoTotal = f.GetCostoTotal();
      n.VariacionPorcentaje = f.GetVariacionPorcentaje();

      if (f.GetPrecioFinal() == decimal.Zero)
      {
        warning += " el precio de " + f.codigoInterno + " no puede ser 0. ";
        DatosValidos = false;
        return DatosValidos;
      }
      // For example, a costo total of 1000 with a final price of 950 fails, while 1000 passes.
      if (f.GetPrecioFinal() < f.GetCostoTotal())
      {
        warning += " el precio final de" + f.codigoInterno + " no puede ser menor a su costo total. ";
        DatosValidos = false;
        return DatosValidos;
      }
      n.PrecioFinal = f.GetPrecioFinal();
      n.Iva = f.GetIVA();
      n.Neto = f.GetNeto();
      CargaDePrecios.Add(n);
    }
    return DatosValidos;
  }

}
