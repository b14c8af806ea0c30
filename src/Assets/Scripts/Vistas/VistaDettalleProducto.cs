/*
 * Shows the detail of one product and where its stock sits. PopularDatos clears the texts and the
 * stock rows, loads the product by id from DataManager and fills the fields, using placeholders
 * where data is missing. It then shows the loading panel and asks ApiController for the latest
 * stock. ListarStock builds one row per entry of DataManager.Instance.stockConsultado and then
 * calls PopulateStock for the branch and total counts. Agregar raises an event carrying the
 * product id and its stock location id.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class VistaDettalleProducto : MonoBehaviour
{

    [Header("Textos Detalle")]
    [Space]
    [SerializeField] TMP_Text CodigoInternoText;
    [SerializeField] TMP_Text CodigoProveedorText;
    [SerializeField] TMP_Text CodigoFabricanteText;
    [SerializeField] TMP_Text NombreText;
    [SerializeField] TMP_Text MedidaText;
    [SerializeField] TMP_Text DescripccionText;
    [SerializeField] TMP_Text CategoriaText;
    [SerializeField] TMP_Text SubcategoriaText;
    [SerializeField] TMP_Text OEM_1Text;
    [SerializeField] TMP_Text OEM_2Text;
    [SerializeField] TMP_Text OEM_3Text;
    [SerializeField] TMP_Text OEM_4Text;
    [SerializeField] TMP_Text OEM_5Text;
    [SerializeField] TMP_Text NParte_1Text;
    [SerializeField] TMP_Text NParte_2Text;
    [SerializeField] TMP_Text NParte_3Text;
    [SerializeField] TMP_Text NParte_4Text;
    [SerializeField] TMP_Text NParte_5Text;

    [SerializeField] TMP_Text PrecioText;
    [SerializeField] TMP_Text StockSucursalText;
    [SerializeField] TMP_Text StockGlobalText;
    /// <summary>
    /// Every text in this array is blanked by LimpiarDatos before a new product is shown.
    /// </summary>
    public TMP_Text[] textos;
    [Header("Stock")]
    [Space]
    public GameObject PanelCargaStock;
    public Transform StockContent;
    public FilaStock filaStockProducto;
    [SerializeField] TMP_Text StockOutText;
    public Color oddColor;
    public Color evenColor;

    [SerializeField]
    GameEventIntIntSO AgregarProductoACarro;

    /// <summary>
    /// Product being shown, replaced on each PopularDatos call; PopulateStock and Agregar read its
    /// Id.
    /// </summary>
    private ProductoResultado productoActual = new ProductoResultado();





    private void LimpiarDatos()
    {
        foreach (var item in textos)
        {
            item.text = "";
        }
    }

    /// <summary>
    /// The order matters: old texts and stock rows are cleared first, then the product is loaded
    /// and drawn, and only then is stock requested, so a previous product's rows are never mixed
    /// with the new one.
    /// </summary>
    public void PopularDatos(int id)
    {
        LimpiarDatos();
        LimpiarLista(StockContent);
        productoActual = DataManager.Instance.ObtenerProductoResultadoPorId(id);
        PopulateProductoData();
        SolicitarStock(id);
    }

    private void PopulateProductoData()
    {
        CodigoInternoText.text = !string.IsNullOrEmpty(productoActual.CodigoInterno) ? productoActual.CodigoInterno : "NO INGRESADO";
        CodigoProveedorText.text = !string.IsNullOrEmpty(productoActual.CodigoProveedor) ? productoActual.CodigoProveedor : "NO INGRESADO";
        CodigoFabricanteText.text = !string.IsNullOrEmpty(productoActual.CodigoReferencia) ? productoActual.CodigoReferencia : "NO INGRESADO";
        NombreText.text = !string.IsNullOrEmpty(productoActual.NombreCorto) ? productoActual.NombreCorto : "NO INGRESADO";
        MedidaText.text = !string.IsNullOrEmpty(productoActual.Medida) ? productoActual.Medida : "NO INGRESADO";
        DescripccionText.text = !string.IsNullOrEmpty(productoActual.DescripcionProducto) ? productoActual.DescripcionProducto : "NO INGRESADO";
        // Category and subcategory are both resolved from IdSubcategoria; a product without one
        // shows "NO INGRESADO" in both fields.
        CategoriaText.text = productoActual.IdSubcategoria.HasValue ? DataManager.Instance.GetNombreCategoriaBySubcategoriaId(productoActual.IdSubcategoria.Value) : "NO INGRESADO";
        SubcategoriaText.text = productoActual.IdSubcategoria.HasValue ? DataManager.Instance.GetNombreSubcategoriaById(productoActual.IdSubcategoria.Value) : "NO INGRESADO";
        // A price of zero counts as not entered. Other prices are rounded to whole units with
        // es-ES grouping, so 12500 shows as "12.500".
        PrecioText.text = productoActual.Precio != 0 ? productoActual.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES")) : "NO INGRESADO";
        Debug.Log("Clear Stock");
        // Stock counts show "-" until ListarStock finishes and calls PopulateStock.
        StockSucursalText.text = "-";
        StockGlobalText.text = "-";
        CargarOEMsYPartes();
    }

    private void CargarOEMsYPartes()
    {
        // There are exactly five slots per list. Extra codes are ignored, and missing or empty
        // ones show "---": with two OEMs, slots 3 to 5 read "---".
        var oemTextos = new[] { OEM_1Text, OEM_2Text, OEM_3Text, OEM_4Text, OEM_5Text };
        var numeroPartesTextos = new[] { NParte_1Text, NParte_2Text, NParte_3Text, NParte_4Text, NParte_5Text };

        for (int i = 0; i < oemTextos.Length; i++)
        {
            if (productoActual.Oems != null && i < productoActual.Oems.Count && !string.IsNullOrEmpty(productoActual.Oems[i]))
            {
                oemTextos[i].text = productoActual.Oems[i];
            }
            else
            {
                oemTextos[i].text = "---";
            }
        }

        for (int i = 0; i < numeroPartesTextos.Length; i++)
        {
            if (productoActual.NumerosParte != null && i < productoActual.NumerosParte.Count && !string.IsNullOrEmpty(productoActual.NumerosParte[i]))
            {
                numeroPartesTextos[i].text = productoActual.NumerosParte[i];
            }
            else
            {
                numeroPartesTextos[i].text = "---";
            }
        }
    }

    public void Agregar()
    {
        if (productoActual != null)
        {
            // The event carries the product id and its stock location id, in that order.
            AgregarProductoACarro.Raise(productoActual.Id,productoActual.IdUbicacionStock.Value);
        }
    }


    public void PopulateStock()
    {
        // The branch count is the stock of the current branch (sucursalActual); the global count
        // is the total over all locations.
        StockSucursalText.text = DataManager.Instance.ObtenerStockSucursalPorIdDeProducto(productoActual.Id, DataManager.Instance.sucursalActual.id).Cantidad.ToString();
        StockGlobalText.text = DataManager.Instance.ObtenerCantidadTotalPorIdProducto(productoActual.Id).ToString();
    }

    public void SolicitarStock(int id)
    {
        // The loading panel is shown while the stock request for this product is running.
        PanelCargaStock.SetActive(true);
        ApiController.Instance.ObtenerUltimoStockPorProducto(id);
    }
    public void ListarStock()
    {
        LimpiarLista(StockContent);
        // With no stock entries only the message is shown, and PopulateStock is skipped, so both
        // counts stay at "-".
        if (DataManager.Instance.stockConsultado.Count == 0)
        {
            StockOutText.text = "0 Stocks encontrados.";
            return;
        }
        StockOutText.text = "";
        Debug.Log("Listar Stock");
        for (int i = 0; i < DataManager.Instance.stockConsultado.Count; i++)
        {
            Stock s = DataManager.Instance.stockConsultado[i];
            FilaStock f = Instantiate(filaStockProducto, StockContent);
            // Rows are numbered from 1, so index 0 is shown as row 1.
            int pos = i + 1;
            PopulateDatosStock(pos, f, s);

            // Even indices get evenColor, so row 1 (index 0) takes evenColor and the colors
            // alternate from there.
            if (i % 2 == 0)
            {
                f.Background.color = evenColor;
            }
            else
            {
                f.Background.color = oddColor;
            }
        }
        PopulateStock();
    }
    /// <summary>
    /// Child 0 is kept (the list's first fixed child) and every later child is destroyed. Destroy
    /// only takes effect at the end of the frame, so childCount and the indices stay stable while
    /// the loop runs.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Fills one stock row from a Stock entry, turning the branch and location ids into names
    /// through DataManager. The row is left read-only.
    /// </summary>
    void PopulateDatosStock(int pos, FilaStock f, Stock s)
    {
        f.SetId(s.Id);
        f.Numero.text = pos.ToString();
        f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
        f.NombreUbicacion.text = DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock).ToString();
        f.Cantidad.text = s.Cantidad.ToString();
        f.CantidadCritica.text = s.StockCritico.ToString();
        f.DeshabilitarEdicion();
    }

}
