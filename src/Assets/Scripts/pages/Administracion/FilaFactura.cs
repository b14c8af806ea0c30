/*
 * Holds one editable line of a purchase invoice form: product codes, description, unit price,
 * discounts, quantity, computed line value and stock location. Each edit handler parses or
 * reformats its field, AutoCalcularValor recomputes the line value from price, quantity and both
 * discounts, and changes to the value end in Handler.CalcularTotales so the owning FacturaHandler
 * can recompute the invoice totals. BuscarProductoYActualizar fills codes and description from
 * DataManager's product list and writes the product id into the Item bound by VincularItem, which
 * must therefore run first. Numbers are shown in es-CL style with dots between thousands, and the
 * getters strip those dots before parsing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaFactura : MonoBehaviour
{
    public TMP_Text Number_Text;
    public TMP_InputField CodInterno_Input;
    public TMP_InputField CodProveedor_Input;
    public TMP_InputField Descripcion_Input;
    public TMP_InputField PrecioUnitario_Input;
    public TMP_InputField Descuento_Input;
    public TMP_InputField Descuento_Porcentaje_Input;
    public TMP_InputField Cantidad_Input;
    public TMP_InputField Valor_Input;
    public TMP_InputField[] Inputs;
    /// <summary>
    /// Set only by a successful product search and null until then.
    /// </summary>
    public int? idProducto;

    /// <summary>
    /// Last parsed values; GetPrecioUnitario and GetTotal fall back to these when the field text
    /// does not parse.
    /// </summary>
    private decimal precioUnitario = 0;
    private decimal totalDescuento = 0;
    private decimal valorTotal = 0;
    private string Descripcion = "";
    private string codInterno = "";
    private string codProveedor = "";
    /// <summary>
    /// Kept at 1 or more by every method here that changes it.
    /// </summary>
    public int cantidadItem = 1;

    /// <summary>
    /// Same order as the dropdown entries, so a dropdown index maps straight to a location id.
    /// </summary>
    private List<DropdownOption> ubicacionOptions = new List<DropdownOption>();
    public TMP_Dropdown Ubicacion;

    public FacturaHandler Handler;
    [SerializeField] public Image Background;
    public GameEventStringSO Modal;

    public Button Quitar;
    public Button Buscar;
    public Item ItemAsociado { get; private set; }

    public void VincularItem(Item item)
    {
        ItemAsociado = item;
    }

    private void OnEnable()
    {
        // Locations are reloaded each time the row is enabled, so a reused row picks up the
        // current branch's list.
        PoblarUbicaciones();
    }

    public void AgregarNavegacion()
    {
        // Must be called for the row's inputs to join the handler's navigation; OnDisable removes
        // them again.
        Handler.navigation.AgregarInputFields(Inputs);
    }

    private void Start()
    {
        Cantidad_Input.text = cantidadItem.ToString();
    }

    private void OnDisable()
    {
        Handler.navigation.QuitarInputFields(Inputs); 
    }

    // Método para poblar el dropdown con ubicaciones
    public void PoblarUbicaciones()
    {
        int idSucursal = DataManager.Instance.sucursalActual.id;

        // Convertir las ubicaciones en una lista de DropdownOption
        List<UbicacionStock> ubicaciones = DataManager.Instance
            .ObtenerUbicacionesPorSucursal(idSucursal)
            .ToList();

        // With no locations the method returns early, so the dropdown and ubicacionOptions keep
        // whatever they held before.
        if (ubicaciones.Count <= 0)
        {
            Debug.LogWarning($"No se encontraron ubicaciones activas para la sucursal con ID {idSucursal}.");
            return;
        }
        Ubicacion.ClearOptions();
        ubicacionOptions.Clear();
        List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();

        foreach (UbicacionStock ubicacion in ubicaciones)
        {
            DropdownOption option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
            ubicacionOptions.Add(option);
            dropdownOptions.Add(new TMP_Dropdown.OptionData(option.Text));
        }

        Ubicacion.AddOptions(dropdownOptions);

        if (ubicacionOptions.Count > 0)
        {
            // The first location is preselected and RefreshShownValue updates the caption to
            // match.
            Ubicacion.value = 0;
            Ubicacion.RefreshShownValue();
        }
    }

    // Método para obtener el ID de la ubicación seleccionada
    public int? ObtenerIdUbicacionSeleccionada()
    {
        int index = Ubicacion.value;
        // Returns null when the dropdown index has no matching entry, for example before any
        // location has been loaded.
        if (index >= 0 && index < ubicacionOptions.Count)
        {
            return ubicacionOptions[index].Id;
        }
        return null;
    }

    // Método para establecer la ubicación en el dropdown basado en el ID de la ubicación
    public void EstablecerUbicacionPorId(int idUbicacion)
    {
        int index = ubicacionOptions.FindIndex(option => option.Id == idUbicacion);
        // An id not in the list leaves the current selection unchanged.
        if (index >= 0)
        {
            Ubicacion.value = index;
            Ubicacion.RefreshShownValue();
        }
    }

    public void ClearFields()
    {
        Descripcion_Input.text = "";
        PrecioUnitario_Input.text = "";
        Descuento_Input.text = "";
        Descuento_Porcentaje_Input.text = "";
        Cantidad_Input.text = "";
        Valor_Input.text = "";
    }

    //GETTERS
    public decimal GetPrecioUnitario()
    {
        // Dots are removed before parsing so the es-CL text 12.500 reads as 12500; on a parse
        // failure the last cached price is returned.
        if (decimal.TryParse(PrecioUnitario_Input.text.Replace(".", ""), out decimal parsedPrecio))
        {
            precioUnitario = parsedPrecio;
        }
        return precioUnitario;
    }

    public decimal GetTotalDescuento()
    {
        decimal fixedDiscount = GetFixedDiscount();
        decimal discPercent = GetDiscountPercentageValue();
        decimal precioUnit = GetPrecioUnitario();
        int quantity = cantidadItem;

        // Fixed discount plus the percentage applied to price times quantity: price 1.000,
        // quantity 3, 10 percent and a fixed 200 give 300 + 200 = 500.
        decimal discountFromPercent = precioUnit * (discPercent / 100m) * quantity;
        return fixedDiscount + discountFromPercent;
    }

    public decimal GetTotal()
    {
        // Reads the shown line value with dots stripped; unparsable text returns the cached value.
        if (decimal.TryParse(Valor_Input.text.Replace(".", ""), out decimal parsedTotal))
        {
            valorTotal = parsedTotal;
        }
        return valorTotal;
    }

    public void BloquearEdicion()
    {
        Ubicacion.interactable = false;
        Quitar.interactable = false;
        Buscar.interactable = false;

        // Every field listed in Inputs is locked along with the dropdown and buttons.
        foreach (var input in Inputs)
        {
            input.interactable = false;
        }
    }

    public int GetCantidadItem()
    {
        return cantidadItem;
    }

    // Unidades de compra
    public void IncrementarCantidad()
    {
        cantidadItem++;
        Cantidad_Input.text = cantidadItem.ToString();
    }

    public void DecrementarCantidad()
    {
        // Never drops below 1.
        cantidadItem = Mathf.Max(1, cantidadItem - 1);
        Cantidad_Input.text = cantidadItem.ToString();

    }

    // Logica de validacion de entradas de texto
    public void UpdateCantidad(string text)
    {
        // Zero or negative entries become 1 and the field is rewritten; text that is not an
        // integer is logged and leaves the quantity unchanged.
        if (int.TryParse(text, out int newValue))
        {
            cantidadItem = Mathf.Max(1, newValue);
            Cantidad_Input.text = cantidadItem.ToString();
            AutoCalcularValor();
        }
        else
        {
            Debug.LogError("El texto ingresado no es un número válido.");
        }
    }

    public void UpdatePrecioUnitario(string text)
    {
        // Formatting runs first so AutoCalcularValor reads the reformatted price text.
        UpdateNumericFieldWithCaret(text, ref precioUnitario, PrecioUnitario_Input);
        AutoCalcularValor();
    }

    public void UpdateDescuento(string text)
    {
        // Parsed with es-CL rules, so dots are thousands separators; the field is rewritten
        // without raising its change event, and invalid text becomes 0.
        if (decimal.TryParse(text, NumberStyles.Number, new CultureInfo("es-CL"), out decimal result))
        {
            totalDescuento = result;
            Descuento_Input.SetTextWithoutNotify(result.ToString("N0", new CultureInfo("es-CL")));
        } else
        {
            totalDescuento = 0;
            Descuento_Input.SetTextWithoutNotify("0");
        }

        // The totalDescuento set above is then recomputed by AutoCalcularValor from both discount
        // fields.
        AutoCalcularValor();
    }

    public void UpdateDescuentoPorcentaje(string text)
    {
        // The percentage is read and capped inside AutoCalcularValor, so the text argument is not
        // needed here.
        AutoCalcularValor();
    }

    public void UpdateValor(string text)
    {
        // A value typed by hand is kept as is: only the invoice totals are recomputed, not the
        // line's price or discount.
        UpdateNumericFieldWithCaret(text, ref valorTotal, Valor_Input);
        Handler.CalcularTotales();
    }

    /// <summary>
    /// Keeps only the digits of text, so dots, commas and signs are dropped and the result is a
    /// whole number. The number is rewritten in es-CL format and the caret moves by the change in
    /// length: typing 12345 with the caret at 5 gives 12.345 and caret 6. Empty text or a number
    /// too large for long sets the field to 0.
    /// </summary>
    private void UpdateNumericFieldWithCaret(string text, ref decimal field, TMP_InputField inputField)
    {
        int previousCaretPosition = inputField.stringPosition;
        string numericText = "";

        foreach (char c in text)
        {
            if (char.IsDigit(c))
            {
                numericText += c;
            }
        }

        if (long.TryParse(numericText, out long result))
        {
            field = result;
            string formattedText = field.ToString("N0", new CultureInfo("es-CL"));
            int lengthDifference = formattedText.Length - text.Length;

            inputField.SetTextWithoutNotify(formattedText);

            int adjustedCaretPosition = previousCaretPosition + lengthDifference;
            // Clamped so the caret never lands outside the new text.
            inputField.stringPosition = Mathf.Clamp(adjustedCaretPosition, 0, inputField.text.Length);
        }
        else
        {
            field = 0;
            inputField.text = "0";
            inputField.stringPosition = 1;
            Debug.Log("Numero invalido");
        }
    }

    // Método para calcular automáticamente el valor basado en el precio unitario, la cantidad y los descuentos
    public void AutoCalcularValor()
    {

        decimal precio = GetPrecioUnitario();
        int cantidad = cantidadItem;

        // A zero or negative price resets both discount fields to 0 before they are read below, so
        // such a line carries no discount.
        if (precio <= 0)
        {
            Descuento_Input.SetTextWithoutNotify("0");
            Descuento_Porcentaje_Input.SetTextWithoutNotify("0");

        }

        decimal fixedDiscount = GetFixedDiscount();
        decimal discountPercent = GetDiscountPercentageValue();

        // Example: price 1.000, quantity 3, a fixed 200 and 10 percent give a discount of 500 and
        // a line value of 3.000 - 500 = 2.500.
        decimal discountFromPercent = precio * (discountPercent / 100m) * cantidad;
        decimal totalComputedDiscount = fixedDiscount + discountFromPercent;
        totalDescuento = totalComputedDiscount;

        decimal baseTotal = precio * cantidad;
        valorTotal = baseTotal - totalComputedDiscount;
        // Written without raising the field's change event, then the invoice totals are refreshed.
        Valor_Input.SetTextWithoutNotify(valorTotal.ToString("N0", new CultureInfo("es-CL")));

        Handler.CalcularTotales();
    }

    //Busqueda en la base data local
    public void SetDescripcion(string desc)
    {
        Descripcion = desc;
        Descripcion_Input.text = desc;
    }

    public string GetDescripcion()
    {
        return Descripcion;
    }

    public void SetCodigoInterno(string cod)
    {
        codInterno = cod;
        CodInterno_Input.text = cod;
    }

    public string GetCodigoInterno()
    {
        // Reads the input text directly, trimmed, while GetCodigoProveedor returns the value last
        // stored by SetCodigoProveedor.
        return CodInterno_Input.text.Trim();
    }

    public void SetCodigoProveedor(string cod)
    {
        codProveedor = cod;
        CodProveedor_Input.text = cod;
    }

    public string GetCodigoProveedor()
    {
        return codProveedor;
    }

    /// <summary>
    /// Searches in three steps, each only if the previous found nothing: both codes matching, then
    /// the internal code alone, then the supplier code alone. Comparisons ignore case, the first
    /// match in DataManager's product list wins, and an empty code skips its steps.
    /// </summary>
    public void BuscarProductoYActualizar()
    {
        string codigoInterno = CodInterno_Input.text.Trim();
        string codigoProveedor = CodProveedor_Input.text.Trim();

        Producto producto = null;

        if (!string.IsNullOrEmpty(codigoInterno) && !string.IsNullOrEmpty(codigoProveedor))
        {
            producto = DataManager.Instance.productos
                .FirstOrDefault(p => p.CodigoInterno != null &&p.CodigoProveedor != null &&
                                     p.CodigoInterno.Equals(codigoInterno, System.StringComparison.OrdinalIgnoreCase) &&
                                     p.CodigoProveedor.Equals(codigoProveedor, System.StringComparison.OrdinalIgnoreCase));
        }

        if (producto == null && !string.IsNullOrEmpty(codigoInterno))
        {
            producto = DataManager.Instance.productos
                .FirstOrDefault(p => p.CodigoInterno != null && p.CodigoInterno.Equals(codigoInterno, System.StringComparison.OrdinalIgnoreCase));
        }

        if (producto == null && !string.IsNullOrEmpty(codigoProveedor))
        {
            producto = DataManager.Instance.productos
                .FirstOrDefault(p => p.CodigoProveedor != null && p.CodigoProveedor.Equals(codigoProveedor, System.StringComparison.OrdinalIgnoreCase));
        }
        if (producto != null)
        {
            // Null codes on the product are shown as empty text.
            SetCodigoProveedor(producto.CodigoProveedor ?? string.Empty);
            SetCodigoInterno(producto.CodigoInterno ?? string.Empty);
            SetDescripcion(producto.DescripcionProducto);
            idProducto = producto.Id;
            // ItemAsociado must have been set by VincularItem before a search succeeds.
            ItemAsociado.Codigo = idProducto;
        }
        else
        {
            Modal.Raise("No se encontró un producto que coincida con los criterios de búsqueda.");
        }
    }

    public void EliminarFila()
    {
        // Does nothing when the row has no handler.
        Handler?.RemoverFila(this);
    }

    public decimal GetFixedDiscount()
    {
        // Dots are stripped and the rest parsed; text that does not parse counts as no fixed
        // discount.
        if (decimal.TryParse(Descuento_Input.text.Replace(".", ""), out decimal fixedDiscount))
        {
            return fixedDiscount;
        }
        return 0;
    }

    public decimal GetDiscountPercentageValue()
    {
        // Parsed with es-CL rules, so 12,5 reads as 12.5 percent; values above 100 are capped at
        // 100 and the field rewritten to match.
        if (decimal.TryParse(Descuento_Porcentaje_Input.text, NumberStyles.Number, new CultureInfo("es-CL"), out decimal discountPercent))
        {
            if (discountPercent > 100)
            {
                discountPercent = 100;
                Descuento_Porcentaje_Input.SetTextWithoutNotify("100");
            }
            return discountPercent;
        }
        return 0;
    }
}
