/*
 * Shows the purchase invoices that contain one product at the current branch, and derives that
 * product's last invoice cost, weighted average cost and stock value from them. SolicitarFacturas
 * stores the product id and asks ApiController for the invoices. ListarFacturas is expected to run
 * once DataManager.facturasIngresadas holds them: it sorts them newest first, computes both costs
 * and draws the first page. Paging lives in a Paginacion object that ActualizarPagina reads to
 * build one row per invoice into facturasContent. LimpiarFormulario, run on every enable, empties
 * the list, the costs, the product id and the paging.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using System.Globalization;
using UnityEngine.UI;
using System;
using Newtonsoft.Json;


public class FacturasNegocioHandler : MonoBehaviour
{

    [Header("Factura")]
    [Space]
    public TMP_InputField CostoUltimaFacturaText;
    public TMP_InputField CostoPromedioPonderadoText;
    public TMP_InputField ValorEnStockText;
    public GameObject PanelCargaFactura;
    public Transform facturasContent;
    public FilaFacturaProducto filaFacturaProducto;
    [SerializeField] private TMP_Text facturasOutText;
    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText; // Texto para mostrar la página actual
    [SerializeField] private TMP_Text TotalPaginasText; // Texto que displays el numero total de paginas
    [SerializeField] private TMP_Text totalElementosText; // Muestra el numero toal de registros

    // Botones para moverse a la siguiente y anterior página
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Rows per page, passed to every Paginacion this handler creates.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;
    /// <summary>
    /// Replaced rather than reused: InicializarPaginacion builds one for each listing and
    /// LimpiarDatosPaginacion builds one with zero items, which the clear in OnEnable sets before
    /// any page is drawn.
    /// </summary>
    private Paginacion paginacion = null;

    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Product whose lines are searched in each invoice; set by SolicitarFacturas and reset to 0 by
    /// LimpiarFormulario.
    /// </summary>
    private int idProducto;
    private decimal CostoUltimaFactura;
    private decimal CostoPromedioPonderado;
    private decimal ValorTotalEnStock;
    public StockNegocioHandler stockHandler;

    /// <summary>
    /// Invoices of the current listing, newest first; ActualizarPagina pages through this list.
    /// </summary>
    private List<Documento> facturasConsultadas = new List<Documento>();


    public decimal GetCostoPromedioPonderado()
    {
        return CostoPromedioPonderado;
    }
    public decimal GetCostoUltimaFactura()
    {
        return CostoUltimaFactura;
    }


    /// <summary>
    /// Listeners are added here and removed in OnDisable so repeated enables do not stack duplicate
    /// handlers; the form starts empty each time the panel opens.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);   
        LimpiarFormulario();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        
    }
    public void SolicitarFacturas(int id)
    {
        idProducto = id;
        PanelCargaFactura.SetActive(true);
        // The request only starts the load; the invoices are read later by ListarFacturas from
        // DataManager.
        ApiController.Instance.ObtenerFacturasPorProductoYSucursal(DataManager.Instance.sucursalActual.id, id);
    }

    public void ListarFacturas()
    {
        LimpiarLista(facturasContent);

        // With no invoices the form is cleared, which also resets idProducto to 0, and no paging
        // is built.
        if (DataManager.Instance.facturasIngresadas.Count == 0)
        {
            facturasOutText.text = "0 Facturas de Compra encontradas.";
            LimpiarFormulario();
            CostoUltimaFactura = 0;
            CostoPromedioPonderado = 0;
            ValorTotalEnStock = 0;
            return;
        }

        // Sorted newest first so page 1 starts with the latest invoice and row numbers follow that
        // order.
        facturasConsultadas = DataManager.Instance.facturasIngresadas
            .OrderByDescending(f => f.FechaEmision)
            .ToList();
        
        // Both costs read facturasConsultadas, so they must be computed after it is replaced and
        // before the Update calls that print them.
        CostoPromedioPonderado = CalcularCostoPromedioPonderado(idProducto);
        CostoUltimaFactura = CalcularPrecioUltimaFactura(idProducto);

        UpdateCostoUltimaFactura();
        UpdateCostoPromedioPonderado();

        facturasOutText.text = "";
        InicializarPaginacion(facturasConsultadas.Count);
        ActualizarPagina();
    }
    /// <summary>
    /// Weighted average unit cost across every matching line of every invoice: the sum of quantity
    /// times unit price divided by the total quantity. For example 10 units at 1.000 and 5 at 1.300
    /// give 16.500 / 15 = 1.100. Returns 0 when no line matches, which also avoids a division by
    /// zero.
    /// </summary>
    private decimal CalcularCostoPromedioPonderado(int idProducto)
    {
        decimal totalCosto = 0;
        int totalCantidad = 0;

        foreach (var documento in facturasConsultadas)
        {
            foreach (var item in documento.ListaItem.Items.Where(item => item.Codigo == idProducto))
            {
                totalCosto += item.Cantidad * item.PrecioUnitario;
                totalCantidad += item.Cantidad;
            }
        }

        return totalCantidad > 0 ? totalCosto / totalCantidad : 0;
    }

    /// <summary>
    /// Unit price of the first matching line in the newest invoice that contains the product;
    /// invoices without it are skipped and 0 is returned when none has it.
    /// </summary>
    private decimal CalcularPrecioUltimaFactura(int idProducto)
    {
        foreach (var documento in facturasConsultadas.OrderByDescending(f => f.FechaEmision))
        {
            var item = documento.ListaItem.Items.FirstOrDefault(i => i.Codigo == idProducto);
            if (item != null)
            {
                return item.PrecioUnitario;
            }
        }
        return 0;
    }

    /// <summary>
    /// Stock quantity from stockHandler times the cached weighted average cost, so ListarFacturas
    /// must have run for the current product; after a clear the cost is 0 and so is the result.
    /// </summary>
    public decimal CalcularValorTotalStock()
    {
        var stock = stockHandler.CalcularStockTotal();
        ValorTotalEnStock = stock * CostoPromedioPonderado;
        return ValorTotalEnStock;
    }

    public void ActualizarPagina()
    {
        // Reached after a clear or an empty listing; the form is reset instead of reading the
        // paging state.
        if(facturasConsultadas.Count == 0)
        {
            LimpiarFormulario();
            return;
        }

        LimpiarLista(facturasContent);

        // Each button is enabled only when there is a page to move to in its direction.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The end index is capped at the list size, so a range past the last invoice is cut short.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), facturasConsultadas.Count); i++)
        {
            var DatosFactura = facturasConsultadas[i];
            var fila = Instantiate(filaFacturaProducto, facturasContent);
            // Row numbers are the 1-based position in the whole sorted list, not within the page.
            int pos = i + 1;
            PopulateDatosFactura(pos, fila, DatosFactura);
        }

        ActualizarTextoPaginacion();
    }

    private void PopulateDatosFactura(int pos, FilaFacturaProducto f, Documento d)
    {
        // Invoices without an id get a disabled button, since there is no document id to raise.
        if (d.Id.HasValue)
        {
            f.SetId(d.Id.Value);
            f.boton.interactable = true;
        } else {
            f.boton.interactable = false;
        }

        f.Numero.text = pos.ToString();
        f.NumeroFactura.text = d.NumeroDocumento.ToString();
        f.Proveedor.text = d.NombreEmisor;
        // FechaEmision must have a value here, as .Value is read without a check.
        f.Fecha.text = d.FechaEmision.Value.ToString("dd-MM-yyyy");

        // Price and quantity cells are filled only when the invoice has a line for the current
        // product; otherwise they keep the prefab's text.
        Item item = ObtenerItemPorCodigo(d, idProducto);
        if (item != null)
        {
            f.PrecioUnitario.text = item.PrecioUnitario.ToString("N0", new CultureInfo("es-CL"));
            f.Cantidad.text = item.Cantidad.ToString();
        }

    }

    private Item ObtenerItemPorCodigo(Documento documento, int idProducto)
    {
        return documento.ListaItem.Items.FirstOrDefault(item => item.Codigo == idProducto);
    }

    #region paginacion

    // Actualiza los textos de paginación UI 
    private void ActualizarTextoPaginacion()
    {
        // Reads the page numbers as Paginacion holds them after the last move or reset.
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void SiguientePagina()
    {
        // Paging bounds are left to Paginacion; the page is redrawn after every move.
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
        // Each new listing starts at page 1.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    #endregion
    public void LimpiarFormulario()
    {
        facturasConsultadas = new List<Documento>();

        LimpiarLista(facturasContent);
        CostoUltimaFactura = 0;
        CostoPromedioPonderado = 0;
        ValorTotalEnStock = 0;
        CostoUltimaFacturaText.text = "";
        CostoPromedioPonderadoText.text = "";
        idProducto = 0;

        UpdateCostoUltimaFactura();
        UpdateCostoPromedioPonderado();

        LimpiarDatosPaginacion();
    }

    public void LimpiarDatosPaginacion()
    {
        // A zero-item Paginacion keeps paginacion non-null, so later paging calls still have an
        // object to read.
        paginacion = new Paginacion(0, elementosPorPagina, 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false; // Deshabilitar botones al inicio
    }

    public void LimpiarLista(Transform content)
    {
        // Child 0 is kept and every later child destroyed. Unity's Destroy takes effect at the end
        // of the frame, so childCount does not shrink during the loop and each child is reached.
        if(content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
        
    }

    public void UpdateCostoUltimaFactura()
    {
        // The field leaves read-only only for the write and is locked again right after it, so the
        // user cannot edit the shown value.
        CostoUltimaFacturaText.readOnly = false;
        CostoUltimaFacturaText.text = FormatToThousands(CostoUltimaFactura);
        CostoUltimaFacturaText.readOnly = true;
    }

    public void UpdateCostoPromedioPonderado()
    {
        CostoPromedioPonderadoText.readOnly = false;
        CostoPromedioPonderadoText.text = FormatToThousands(CostoPromedioPonderado);
        CostoPromedioPonderadoText.readOnly = true;
    }

    public void UpdateValorTotalStock()
    {
        ValorEnStockText.readOnly = false;
        // The stock value is recomputed on each call from the current stock and the cached average
        // cost.
        ValorEnStockText.text = FormatToThousands(CalcularValorTotalStock());
        ValorEnStockText.readOnly = true;
    }

    // Formatea el valor en miles
    private string FormatToThousands(decimal value)
    {
        // Whole number grouped with the es-CL separator, a dot: 1234567 becomes 1.234.567 and any
        // fraction is rounded away.
        return value.ToString("N0", new CultureInfo("es-CL"));
    }
}
