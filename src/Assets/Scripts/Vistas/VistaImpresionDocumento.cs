/*
 * Fills a printable view from DataManager.Instance.documentoConsultado. It writes the document
 * type, number and issue date, the emitter and receptor data, and the totals rounded to whole
 * units with es-ES grouping. It then removes the old item rows and creates one FilaItem under
 * ItemsTransform for each item of the document.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

/// <summary>
/// Esta clase muestra los datos de emisor y receptor de un documento para su impresión
/// </summary>
public class VistaImpresionDocumento : MonoBehaviour
{
    Documento documento = new Documento();

    [Header("Textos Emisor")]
    [Space]

    [SerializeField] TMP_Text TipoDocumento;
    [SerializeField] TMP_Text FechaEmision;
    [SerializeField] TMP_Text NDocumento;
    [Header("Textos Emisor")]
    [Space]
    [SerializeField] TMP_Text RutEmisorText;
    [SerializeField] TMP_Text RazonSocialEmisorText;
    [SerializeField] TMP_Text GiroEmisorText;
    [SerializeField] TMP_Text DireccionEmisorText;
    [SerializeField] TMP_Text ComunaEmisorText;
    [SerializeField] TMP_Text CiudadEmisorText;
    [SerializeField] TMP_Text TelefonoEmisorText;
    [SerializeField] TMP_Text EmailEmisorText;


    [Header("Textos Emisor")]
    [Space]

    [SerializeField] TMP_Text RutReceptorText;
    [SerializeField] TMP_Text NombreReceptorText;
    [SerializeField] TMP_Text DireccionReceptorText;
    [SerializeField] TMP_Text ComunaReceptorText;
    [SerializeField] TMP_Text CiudadReceptorText;
    [SerializeField] TMP_Text TelefonoReceptorText;
    [SerializeField] TMP_Text EmailReceptorText;


    ListaItem CarroActual = new ListaItem();

    [Header("Textos Totales")]
    [Space]

    [SerializeField] TMP_Text TotalItems;
    [SerializeField] TMP_Text NetoText;
    [SerializeField] TMP_Text TotalText;
    [SerializeField] TMP_Text TotalDescuentosText;
    [SerializeField] TMP_Text IVAText;
    public GameEventSO OnCargaScreen;

    public FilaItem filaItem;
    public Transform ItemsTransform;

    string warning;
    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] TMP_Text paginaActualText;
    [SerializeField] TMP_Text TotalPaginasText;
    [SerializeField] TMP_Text totalElementosText;
    [SerializeField] Button botonPaginaSiguiente;
    [SerializeField] Button botonPaginaAnterior;

    private Paginacion paginacion;

    public void PopulateDocument()
    {
        documento = DataManager.Instance.documentoConsultado;
        RutEmisorText.text = documento.RutEmisor;
        RazonSocialEmisorText.text = documento.NombreEmisor;
        GiroEmisorText.text = documento.GiroEmisor;
        DireccionEmisorText.text = documento.DireccionEmisor;
        ComunaEmisorText.text = documento.ComunaEmisor;
        CiudadEmisorText.text = documento.CiudadEmisor;
        TelefonoEmisorText.text = documento.TelefonoEmisor;
        EmailEmisorText.text = documento.EmailEmisor;
        RutReceptorText.text = documento.RutReceptor;
        NombreReceptorText.text = documento.NombreReceptor;
        DireccionReceptorText.text = documento.DireccionReceptor;
        ComunaReceptorText.text = documento.ComunaReceptor;
        CiudadReceptorText.text = documento.CiudadReceptor;
        TelefonoReceptorText.text = documento.TelefonoReceptor;
        EmailReceptorText.text = documento.EmailReceptor;
        // One es-ES culture is used for every amount, so 12500 prints as "12.500".
        CultureInfo cultura = CultureInfo.GetCultureInfo("es-ES");
        // The type name comes from NombreTipoDocumento; the number is printed as stored.
        TipoDocumento.text = NombreTipoDocumento(documento.IdTipoDocumento);
        NDocumento.text = documento.NumeroDocumento.ToString();
        // A document without an issue date shows an empty date text.
        FechaEmision.text = documento.FechaEmision.HasValue ? documento.FechaEmision.Value.ToString("dd-MM-yyyy HH:mm") : "";
        NetoText.text = documento.Neto.ToString("N0", cultura);
        IVAText.text = documento.Iva.ToString("N0", cultura);
        TotalText.text = documento.Total.ToString("N0", cultura);
        // A missing total discount is printed as 0.
        TotalDescuentosText.text = documento.TotalDescuentos.GetValueOrDefault().ToString("N0", cultura);
        TotalItems.text = documento.ListaItem.Items.Count.ToString();
        // Old rows are removed before new ones are created, so calling this again does not
        // duplicate items.
        LimpiarItems();
        foreach (Item item in documento.ListaItem.Items)
        {
            PopularDatosItem(Instantiate(filaItem, ItemsTransform), item);
        }
    }

    /// <summary>
    /// Ids 1, 2, 4 and 5 have names, and any other id, such as 3, prints as "DOCUMENTO".
    /// VistaDocumento creates types 4 and 5.
    /// </summary>
    private string NombreTipoDocumento(int idTipoDocumento)
    {
        switch (idTipoDocumento)
        {
            case 1: return "FACTURA";
            case 2: return "BOLETA";
            case 4: return "COTIZACION";
            case 5: return "VOUCHER DE VENTA";
            default: return "DOCUMENTO";
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount and the indices do not shift
    /// during the loop.
    /// </summary>
    private void LimpiarItems()
    {
        // El primer hijo es el encabezado de la lista
        for (int i = 1; i < ItemsTransform.childCount; i++)
        {
            Destroy(ItemsTransform.GetChild(i).gameObject);
        }
    }
    /// <summary>
    /// Prints the item's stored ValorTotal without recalculating it; price and value use the same
    /// es-ES whole-unit format as the totals.
    /// </summary>
    private void PopularDatosItem(FilaItem f, Item i)
    {
        f.CodInterno.text = i.CodigoInterno;
        f.Descripcion.text = i.Descripcion;
        f.PrecioUnitario.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.cantidad.text = i.Cantidad.ToString();
        f.Valor.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

}
