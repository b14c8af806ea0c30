/*
 * Collects payment lines for the document in DataManager.Instance.documentoAEmitir and turns them
 * into a PagoViewModel sent through ApiController. FormularioDePago loads the document total and
 * adds the first FilaImporte row, and each row keeps a reference back to this handler.
 * CalcularTotales rebuilds Importes and TotalAbonado from the rows and refreshes the totals text.
 * RegistrarPago runs ValidarPago, which recalculates, checks the comment, the lines and the
 * totals, and fills Pago. It then either submits Pago or shows the collected warning through the
 * Modal event. ResetValues on enable clears this state, so FormularioDePago must run before
 * validating.
 */
using ExcelDataReader.Log;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;


public class PagoHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text OutText;
    public VoucherHandler VoucherHandler;
    AltaOModificacionDocumentoViewModel documentoActual;
    [Header("Importes")]

    [Space]
    public TMP_InputField totalAPagarText;
    public TMP_InputField saldoPendienteText;
    public TMP_InputField pagoComentariosText;
    [SerializeField] private TMP_Text totalAbonadoText;
    public Transform importesContent;
    public FilaImporte filaImporte;
    public Color oddColor;
    public Color evenColor;
    /// <summary>
    /// Row components in the order they were added. RecogerImportes reads them, and removals go
    /// through RemoverImporte so this list matches the rows on screen.
    /// </summary>
    List<FilaImporte> ImportesUI = new List<FilaImporte>();
    List<ImporteViewModel> Importes = new List<ImporteViewModel>();
    PagoViewModel Pago = new PagoViewModel();
    /// <summary>
    /// TotalAbonado is the sum of the row amounts. SaldoPendiente is TotalAPagar minus it, set to 0
    /// in CalcularTotales when overpaid.
    /// </summary>
    decimal TotalAPagar;
    decimal TotalAbonado;
    decimal SaldoPendiente;
    [Header("Eventos")]

    [Space]
    public GameEventStringSO Modal;
    string warning;
    public PosHandler PosHandler;
    private void OnEnable()
    {
        ResetValues();
    }
    /// <summary>
    /// Replaces the view model and the lists but leaves the row objects in the scene.
    /// FormularioDePago destroys those through LimpiarLista.
    /// </summary>
    public void ResetValues()
    {
        Importes.Clear();
        ImportesUI.Clear();
        ImportesUI = new List<FilaImporte>();
        documentoActual = new AltaOModificacionDocumentoViewModel();
       
        Importes = new List<ImporteViewModel>();
       Pago = new PagoViewModel();
        TotalAPagar = 0;
        TotalAbonado = 0;
        SaldoPendiente= 0;
    }
    public void FormularioDePago()
    {
        ResetValues();
        LimpiarLista(importesContent);
        OutText.text = "";
        
        // The totals come from the document to emit, so it must be set in DataManager before this
        // runs.
        documentoActual = DataManager.Instance.documentoAEmitir;
        TotalAPagar = documentoActual.Total;
        SaldoPendiente = TotalAPagar;

        
        UpdateTotalesText();
       
        AgregarImporte();
    }

    public void LimpiarLista(Transform content)
    {
        // Starts at index 1, so the first child of content stays. Destroy is deferred to the end
        // of the frame, so childCount doesn't change while looping.
        for (int i = 1; i < content.childCount; i++)
        {
          
            Destroy(content.GetChild(i).gameObject);
        }
    }

    public void AgregarImporte()
    {
        // The row gets a back reference so it can reach this handler.
        FilaImporte fila = Instantiate(filaImporte, importesContent);
        fila.PagoHandler = this;
        ImportesUI.Add(fila);
        
    }

    public void CalcularTotales()
    {
        RecogerImportes();
        // With a total of 10.000 and rows summing 12.000, this gives -2.000, which is reset to 0
        // below. Rows summing 7.000 leave 3.000 pending with a warning.
        SaldoPendiente = TotalAPagar - TotalAbonado;

        if (TotalAbonado > TotalAPagar)
        {
            Debug.LogWarning("TotalAbonado : " + TotalAbonado + "TotalAPagar : " + TotalAPagar);
            OutText.text = "Los importes no puden ser mayores que el Total a Pagar.";
            SaldoPendiente = 0;
        }
        else if (TotalAbonado < TotalAPagar)
        {
            Debug.LogWarning("TotalAbonado : " + TotalAbonado + "TotalAPagar : " + TotalAPagar);
            OutText.text = "Los importes no puden ser menores que el Total a Pagar.";
        }
        else if (TotalAbonado == TotalAPagar)
        {
            SaldoPendiente = 0;
            OutText.text = "";
        }
      
        UpdateTotalesText();
    }

    public void RecogerImportes()
    {

        // Importes is rebuilt from the rows on every call, so repeated calls don't add duplicate
        // entries.
        decimal sumatoria = 0;
        TotalAbonado = 0;
        SaldoPendiente = 0;
        Importes.Clear();
        foreach (FilaImporte fila in ImportesUI)
        {
            ImporteViewModel importe = new ImporteViewModel();
            importe.IdTipoPago = fila.GetTipoPago();
            importe.Monto = fila.GetAbono();
            importe.NumeroComprobante = fila.GetComprobante();
            
            Importes.Add(importe);
            sumatoria = sumatoria + fila.GetAbono();
            Debug.Log("Sumatoria" + sumatoria);
        }
        TotalAbonado = sumatoria;
       
    }

    public void UpdateTotalesText()
    {
        UpdateTotalCopiable();
        UpdateRemanenteCopiable();
        totalAbonadoText.text = FormatToThousands(TotalAbonado);
    }

    public void UpdateTotalCopiable()
    {
        // The value is written into an input field and locked again, so the field stays read-only
        // for the user.
        totalAPagarText.readOnly = false;
        totalAPagarText.text = FormatToThousands(TotalAPagar);
        totalAPagarText.readOnly = true;
    }

    public void UpdateRemanenteCopiable()
    {
        saldoPendienteText.readOnly = false;
        saldoPendienteText.text = FormatToThousands(SaldoPendiente);
        saldoPendienteText.readOnly = true;
    }

    public void RemoverImporte(FilaImporte fila)
    {
        
        // Totals are recalculated even when the row wasn't in the list.
        if (ImportesUI.Contains(fila))
        {
            ImportesUI.Remove(fila);
              Destroy(fila.gameObject);
           
        }
        CalcularTotales();
    }

    public bool ValidarPago()
    {
        // Recalculates first so Importes and TotalAbonado reflect the rows as they are now.
        CalcularTotales();
        bool validado = true;

        // Each failed check appends a clause ending in a comma. RegistrarPago trims the last comma
        // and adds a period.
        warning = "Revisar los siguientes valores : ";
        if(VoucherHandler.GetTipoDocumento() == 1 && string.IsNullOrEmpty(pagoComentariosText.text))
        {
            warning += " Debe ingresar el numero de Factura en comentario,";
            validado = false;

        }//verificar que el numero de factura tenga menos de 50 caracteres para recortarlo
        else if (VoucherHandler.GetTipoDocumento() == 1 && !string.IsNullOrEmpty(pagoComentariosText.text)) 
        {
            // Only for document type 1: keeps at most the first 50 characters, so a 60-character
            // comment is cut to 50.
            string comentario = pagoComentariosText.text.Length > 50 ? pagoComentariosText.text.Substring(0,50) : pagoComentariosText.text;
            Pago.PagoComentarios = comentario;
        }
        if (Importes.Count == 0)
        {
            warning += "Debe agregar y completar al menos un importe,";
            validado = false;
        }
        // Uses exact decimal equality with the document total, so any difference fails validation.
        if (TotalAbonado != documentoActual.Total)
        {
            warning += " El Total abonado y el Total a Pagar deben coincidir,";
            validado = false;
        }
        else
        {
            Pago.TotalPagado = documentoActual.Total;
        }
        if (Importes.Count == 0)
        {
            validado = false;
        }
        else
        {
            // Stops at the first row with an empty receipt number, so the message is added once.
            foreach (FilaImporte fila in ImportesUI)
            {
                if (fila.GetComprobante() == "")
                {
                    warning += "Debe ingresar comprobate para el importe,";
                    validado = false;
                    break;
                }
            }
        }
        
        // Pago is filled whether or not validation passed. Only the check in RegistrarPago decides
        // whether it is sent.
        Pago.Importes = Importes;
        Pago.IdCaja = DataManager.Instance.CajaActual.Id;
        Pago.IdColaborador = DataManager.Instance.Credenciales.id;
        Pago.IdEstadoPago = 2;


        // Id.Value requires the document to carry an Id.
        Pago.IdDocumento = documentoActual.Id.Value;
        Pago.RutEmisor = documentoActual.RutEmisor;
        Pago.NombreEmisor = documentoActual.NombreEmisor;
        Pago.RutReceptor = documentoActual.RutReceptor;
        Pago.NombreReceptor = documentoActual.NombreReceptor;
        Pago.GiroEmisor = documentoActual.GiroEmisor;
        Pago.GiroReceptor = documentoActual.GiroReceptor;
        Pago.ComunaEmisor = documentoActual.ComunaEmisor;
        Pago.ComunaReceptor = documentoActual.ComunaReceptor;
        Pago.CiudadEmisor = documentoActual.CiudadEmisor;
        Pago.CiudadReceptor = documentoActual.CiudadReceptor;
        Pago.DireccionEmisor = documentoActual.DireccionEmisor;
        Pago.DireccionReceptor = documentoActual.DireccionReceptor;
        Pago.EmailEmisor = documentoActual.EmailEmisor;
        Pago.EmailReceptor = documentoActual.EmailReceptor;
        Pago.TelefonoEmisor = documentoActual.TelefonoEmisor;
        Pago.TelefonoReceptor = documentoActual.TelefonoReceptor;
        Pago.IdVendedor = documentoActual.IdVendedor;
        Pago.NombreVendedor = documentoActual.NombreVendedor;
        Pago.Comentarios = documentoActual.Comentarios;
        Pago.Neto = documentoActual.Neto;
        Pago.IVA = documentoActual.Iva;
        Pago.Total = documentoActual.Total;
        Pago.FechaVencimiento = documentoActual.FechaVencimiento;
        Pago.IdSucursal = documentoActual.IdSucursal;
        Pago.TotalDescuentos = documentoActual.TotalDescuentos;
        
        Pago.IdTipoDocumento = VoucherHandler.GetTipoDocumento();
        // IdTipoAfecto depends on the PosHandler flag and the document type. For types other than
        // 1 or 2 it keeps whatever Pago already held.
        if (PosHandler.Afecto())
        {
           if(VoucherHandler.GetTipoDocumento() == 2)
            {
                Pago.IdTipoAfecto = 9;
            }else if(VoucherHandler.GetTipoDocumento() == 1)
            {
                Pago.IdTipoAfecto = 1;
            }
        }
        else
        {
            if (VoucherHandler.GetTipoDocumento() == 2)
            {
                Pago.IdTipoAfecto = 8;
            }
            else if (VoucherHandler.GetTipoDocumento() == 1)
            {
                Pago.IdTipoAfecto = 2;
            }
        }

        return validado;
    }

    public void RegistrarPago()
    {
        if (ValidarPago())
        {
            
            // On success the whole Pago, including the Importes list, goes to the API.
            ApiController.Instance.RegistrarPagoYActualizarDocumento(Pago);
        }
        else
        {
            
            // Drops the trailing comma from the last appended clause and ends the message with a
            // period.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }
    public void LimpiarTotales()
    {
        // Leaves both fields editable until the next Update call locks them again.
        totalAPagarText.readOnly = false;
        saldoPendienteText.readOnly = false;
        totalAPagarText.text = "";
        totalAbonadoText.text = "";
        saldoPendienteText.text = "";
        pagoComentariosText.text = "";
    }
    string FormatToThousands(decimal value)
    {
        
        // N0 with es-CL gives no decimals and dot group separators: 1234567 becomes 1.234.567.
        return value.ToString("N0", new CultureInfo("es-CL"));
    }
}
