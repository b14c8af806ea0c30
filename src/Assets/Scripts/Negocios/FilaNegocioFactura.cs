/*
 * Drives one row of the purchase-invoice pricing grid. Starting from the net unit cost, it adds
 * freight, ley rep and credit to get a total cost. It applies margin and variation to suggest a
 * price with IVA, and splits the entered final price into neto and IVA. All values use a fixed
 * es-CL culture, and every setter ends in AutoCalcularValor, which refreshes the computed texts.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

// Fila de precios de un item de factura de compra ("negocio")
public class FilaNegocioFactura : MonoBehaviour
{
    public TMP_Text Number_Text;
    public TMP_Text CodInterno_Text;
    public TMP_Text Descripcion_Text;
    public TMP_Text PrecioUnitario_Text;
    public TMP_Text CostoTotal_Text;
    public TMP_Text Sugerido_Text;
    public TMP_Text Neto_Text;
    public TMP_Text IVA_Text;
    public TMP_Text PrecioFinalActual_Text;
    public TMP_Text PrecioUnitarioAnterior_Text;

    public TMP_InputField fletePorcentaje_Input;
    public TMP_InputField fleteValor_Input;
    public TMP_InputField leyRepPorcentaje_Input;
    public TMP_InputField leyRepValor_Input;
    public TMP_InputField creditoPorcentaje_Input;
    public TMP_InputField margen_Input;
    public TMP_InputField variacionPorcentaje_Input;
    public TMP_InputField precioFinal_Input;

    public NegocioFacturaHandler Handler;
    public int idProducto;
    public string codigoInterno;

    private decimal precioUnitario = 0;
    /// <summary>
    /// A fixed culture formats and parses with '.' for thousands and ',' for decimals whatever the
    /// thread culture, so 1234.5 shows as 1.234,50 in N2.
    /// </summary>
    private static readonly CultureInfo cl = new CultureInfo("es-CL");

    private TMP_InputField[] Inputs()
    {
        // This array order is the Tab order, because TabNavigation cycles in the order fields were
        // added.
        return new[] { fletePorcentaje_Input, fleteValor_Input, leyRepPorcentaje_Input, leyRepValor_Input, creditoPorcentaje_Input, margen_Input, variacionPorcentaje_Input, precioFinal_Input };
    }

    public void AgregarNavegacion()
    {
        Handler.navigation.AgregarInputFields(Inputs());
    }

    private void OnDisable()
    {
        // Unregisters the same eight fields, so the shared navigation list drops them while this
        // row is disabled.
        Handler.navigation.QuitarInputFields(Inputs());
    }

    public void SetId(int id)
    {
        idProducto = id;
    }

    public void SetCodigoInterno(string codigo)
    {
        codigoInterno = codigo;
        CodInterno_Text.text = codigo;
    }

    public void SetDescripcion(string descripcion)
    {
        Descripcion_Text.text = descripcion;
    }

    public void SetPrecioUnitario(decimal precio)
    {
        precioUnitario = precio;
        PrecioUnitario_Text.text = precio.ToString("N0", cl);
        // A new base cost changes every derived figure, so they are all recomputed here.
        AutoCalcularValor();
    }

    public void MostrarPrecioFinalActual(decimal precioFinal)
    {
        PrecioFinalActual_Text.text = precioFinal.ToString("N0", cl);
    }

    public void MostrarPrecioUnitarioAnterior(decimal costoFacturaNeto)
    {
        PrecioUnitarioAnterior_Text.text = costoFacturaNeto.ToString("N0", cl);
    }

    // SETTERS (aplicar a todos)
    public void SetFletePorcentaje(decimal valor) { SetInput(fletePorcentaje_Input, valor, "N2"); }
    public void SetFleteValor(decimal valor) { SetInput(fleteValor_Input, valor, "N0"); }
    public void SetLeyRepPorcentaje(decimal valor) { SetInput(leyRepPorcentaje_Input, valor, "N2"); }
    public void SetLeyRepValor(decimal valor) { SetInput(leyRepValor_Input, valor, "N0"); }
    public void SetCreditoPorcentaje(decimal valor) { SetInput(creditoPorcentaje_Input, valor, "N2"); }
    public void SetVariacionPorcentaje(decimal valor) { SetInput(variacionPorcentaje_Input, valor, "N2"); }

    private void SetInput(TMP_InputField input, decimal valor, string formato)
    {
        // Writes without firing onValueChanged, so the recalculation that follows is done
        // explicitly.
        input.SetTextWithoutNotify(valor.ToString(formato, cl));
        AutoCalcularValor();
    }

    // GETTERS
    public decimal GetFleteValor() { return Leer(fleteValor_Input); }
    public decimal GetFletePorcentaje() { return Leer(fletePorcentaje_Input); }
    public decimal GetLeyRepValor() { return Leer(leyRepValor_Input); }
    public decimal GetLeyRepPorcentaje() { return Leer(leyRepPorcentaje_Input); }
    public decimal GetCreditoPorcentaje() { return Leer(creditoPorcentaje_Input); }
    public decimal GetVariacionPorcentaje() { return Leer(variacionPorcentaje_Input); }
    public decimal GetPrecioUnitario() { return precioUnitario; }
    public decimal GetPrecioFinal() { return Leer(precioFinal_Input); }
    /// <summary>
    /// The final price includes 19% IVA: 11900 gives neto 10000.00 and IVA 1900.00.
    /// </summary>
    public decimal GetNeto() { return Math.Round(GetPrecioFinal() / 1.19M, 2); }
    public decimal GetIVA() { return GetPrecioFinal() - GetNeto(); }

    // Costo base = costo neto unitario de la factura
    public decimal GetCostoTotal()
    {
        decimal costoBase = precioUnitario;
        // Each charge is a fixed value plus a percentage of the base, and credit is a percentage
        // only. For example, base 1000 with freight of 5% plus 50 and credit of 2% gives 1000 +
        // 100 + 0 + 20 = 1120.
        decimal flete = GetFleteValor() + costoBase * GetFletePorcentaje() / 100;
        decimal leyRep = GetLeyRepValor() + costoBase * GetLeyRepPorcentaje() / 100;
        decimal credito = costoBase * GetCreditoPorcentaje() / 100;
        return costoBase + flete + leyRep + credito;
    }

    // Precio final sugerido (con IVA)
    private decimal GetSugerido()
    {
        // Margin and variation compound on the total cost before IVA. For example, 1120 with 30%
        // margin and 0% variation is 1456 net, and 1456 × 1.19 = 1732.64, which rounds to 1733.
        decimal neto = GetCostoTotal() * (1 + Leer(margen_Input) / 100) * (1 + GetVariacionPorcentaje() / 100);
        return Math.Round(neto * 1.19M, 0);
    }

    private decimal Leer(TMP_InputField input)
    {
        // Empty or unparseable text counts as 0 rather than failing, and '1.234,5' reads as
        // 1234.5.
        return decimal.TryParse(input.text, NumberStyles.Number, cl, out decimal valor) ? valor : 0;
    }

    public void CargarSugeridoComoPrecioFinal()
    {
        // Copies the rounded suggestion into the editable final price, which then feeds neto and
        // IVA.
        precioFinal_Input.SetTextWithoutNotify(GetSugerido().ToString("N0", cl));
        AutoCalcularValor();
    }

    public void AutoCalcularValor()
    {
        // Only the display texts change here; this refresh never overwrites the final price input.
        CostoTotal_Text.text = GetCostoTotal().ToString("N0", cl);
        Sugerido_Text.text = GetSugerido().ToString("N0", cl);
        Neto_Text.text = GetNeto().ToString("N2", cl);
        IVA_Text.text = GetIVA().ToString("N2", cl);
    }
}
