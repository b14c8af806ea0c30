/*
 * Holds one payment line: a payment type dropdown, a receipt text and an amount, each cached in a
 * private field that the getters return. Changing the type or the amount calls
 * PagoHandler.CalcularTotales so the owning handler recomputes its totals.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaImporte : MonoBehaviour
{
    private string comprobante = "";
    private int tipoPago = 0;
    private decimal abono = 0;
    public TMP_InputField ComprobanteInput;
    public TMP_InputField AbonoInput;
    public TMP_Dropdown TipoPago;
    public PagoHandler PagoHandler; // Referencia al controlador de pago

    private void Awake()
    {
        abono = 0;
        comprobante = "";
        tipoPago = 0;
    }
    private void OnEnable()
    {
        // Only the input texts are cleared here; the cached amount, receipt and type are reset in
        // Awake.
        ComprobanteInput.text = "";
        AbonoInput.text = "";
    }

    // Métodos para actualizar valores
    public void OnDropdownTipoPagoChange(int _tipoPago)
    {
        tipoPago = _tipoPago;
        Debug.Log("Tipo Pago : " + tipoPago);
        PagoHandler.CalcularTotales();
    }

    // Método para obtener valores
    public int GetTipoPago()
    {
        // Converts the zero-based dropdown index to a type number starting at 1, so the first
        // option gives 1.
        return tipoPago + 1;
    }

    public string GetComprobante()
    {
        return comprobante;
    }

    public decimal GetAbono()
    {
        return abono;
    }

    public void UpdateComprobante(string text)
    {
        comprobante = text;
    }

    public void UpdateAbono(string text)
    {
        // Keeps only digits, stores them as a whole amount and rewrites the field in es-CL format
        // with the caret shifted by the change in length; text with no digits sets the amount to
        // 0.
        int previousCaretPosition = AbonoInput.stringPosition;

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
            abono = result;

            string formattedText = result.ToString("N0", new CultureInfo("es-CL"));

            int lengthDifference = formattedText.Length - text.Length;

            AbonoInput.text = formattedText;

            int adjustedCaretPosition = previousCaretPosition + lengthDifference;
            AbonoInput.stringPosition = Mathf.Clamp(adjustedCaretPosition, 0, AbonoInput.text.Length);
        }
        else
        {
            abono = 0;
            AbonoInput.text = "0";
        }

        PagoHandler.CalcularTotales(); // Actualizar los totales
    }

    // Método para eliminar la fila
    public void EliminarFila()
    {
        // Without a handler the row is not removed.
        if(PagoHandler != null)
        {
            PagoHandler.RemoverImporte(this);
        }
    }

}
