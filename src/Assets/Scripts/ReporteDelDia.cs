/*
 * Shows one cash register's payments for the date picked in a DatePicker as a paged list of rows,
 * with per-method totals and a net figure after withdrawals. On Start, SolicitarListaVentas raises
 * the loading event and asks ApiController for the payments of DataManager's current register on
 * that date. ActualizarListaVentas then takes DataManager.importesDelDia, requests the day's
 * withdrawals, and draws the first page and the totals. SumarTotalEnRetiros redraws the list and
 * adds the withdrawal and net totals from DataManager.retirosDelDia. Both pagination buttons share
 * the Paginacion object built in InicializarPaginacion, and every amount is shown through the
 * es-ES culture with no decimals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Scripting.Entities.Comun.ViewModels.Venta;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReporteDelDia : MonoBehaviour
{
    /// <summary>
    /// Raised when a request starts so a loading screen can show. OffCargaScreen is raised only on
    /// the date-error paths in this class.
    /// </summary>
    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;
    /// <summary>
    /// Carries the text of a date error so it can be shown to the user.
    /// </summary>
    public GameEventStringSO Modal;
    [SerializeField]
    private TMP_Text OutConsultaText;

    public FilaVenta filaVenta;
    [Header("Textos Totales")]
    [Space]
    [SerializeField] private TMP_Text TotalGeneral;
    [SerializeField] private TMP_Text TotalCredito;
    [SerializeField] private TMP_Text TotalDebito;
    [SerializeField] private TMP_Text TotalEfectivo;
    [SerializeField] private TMP_Text TotalCtaCorriente;
    [SerializeField] private TMP_Text TotalCheque;
    [SerializeField] private TMP_Text TotalTranferencias;
    [SerializeField] private TMP_Text TotalRetiros;
    [SerializeField] private TMP_Text TotalDiario;

    [Header("Paginacion Ventas")] [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField]
    private TMP_Text totalElementosText;
    [SerializeField] 
    private Button botonPaginaSiguiente;
    [SerializeField] 
    private Button botonPaginaAnterior;
    [SerializeField]
    private int elementosPorPagina = 10;
    private Paginacion paginacion;

    public Color oddColor;
    public Color evenColor;

    public Transform ventasTransform;
    /// <summary>
    /// The page and total methods read importesActuales. After ActualizarListaVentas, both fields
    /// point to the same list object taken from DataManager.
    /// </summary>
    public List<PagosPorCajaYDiaViewModel> importesRegistrados = new List<PagosPorCajaYDiaViewModel>();
    public List<PagosPorCajaYDiaViewModel> importesActuales = new List<PagosPorCajaYDiaViewModel>();
    
    public DatePicker date;
    
    decimal Retiros;

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so disabling and re-enabling the object
    /// does not leave a button calling its handler twice. The totals are blanked until new data
    /// arrives.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        Retiros = 0;
        
        LimpiarTotales();
    }
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    private void Start()
    {
        SolicitarListaVentas();
    }
    
    /// <summary>
    /// Destroys every row under ventasTransform except the child at index 0, which is kept. Unity's
    /// Destroy takes effect at the end of the frame, so childCount does not shrink while the loop
    /// runs and each index from 1 up is visited.
    /// </summary>
    public void LimpiarListaVentas()
    {
        if (ventasTransform.childCount > 1)
        {
            for (int i = 1; i < ventasTransform.childCount; i++)
            {
                Destroy(ventasTransform.GetChild(i).gameObject);
            }
        }
    }
    
    public void SolicitarRetirosDiarios()
    {
        // If reading the picker fails, the message goes to the modal, the loading screen is
        // lowered and no request is sent.
        DateTime fechaSeleccionada = default(DateTime);
        try
        {
            fechaSeleccionada = date.GetSelectedDate();
                    
            Debug.Log("Fecha válida: " + fechaSeleccionada.ToShortDateString());
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Error en fecha seleccionada: " + ex.Message);
            Modal.Raise("Error en fecha seleccionada: "+ex.Message);
                    
            OffCargaScreen.Raise();
            return;
        }
        
        // Asks for the withdrawals of the current register on the same date used for the payments.
        ApiController.Instance.TraerRetirosPorCajaYDia(DataManager.Instance.CajaActual.Id, fechaSeleccionada);
    }

    // le llega la respueta de retiros
    public void SumarTotalEnRetiros()
    {
        // Rebuilds the list and per-method totals before CalcularTotalesConRetiros writes the
        // withdrawal and net texts. That method reads DataManager.retirosDelDia, so the
        // withdrawals must already be there.
        ListarVentas();
        CalcularYActualizarTotales();
        CalcularTotalesConRetiros();
    }
    
    // Logica peticion totales
    public void SolicitarListaVentas()
    {
        // The loading screen is raised before the date check so the error path can lower it again.
        OnCargaScreen.Raise();
        // Verificar que la fecha en el datetpicker sea válida
        DateTime fechaSeleccionada = default(DateTime);
        try
        {
            fechaSeleccionada = date.GetSelectedDate();
                    
            Debug.Log("Fecha válida: " + fechaSeleccionada.ToShortDateString());
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Error en fecha seleccionada: " + ex.Message);
            Modal.Raise("Error en fecha seleccionada: "+ex.Message);
                    
            OffCargaScreen.Raise();
            return;
        }
        // Only the request is sent here. The payments are read later, in ActualizarListaVentas,
        // from DataManager.importesDelDia.
        ApiController.Instance.ObtenerPagosPorCajaYDia(DataManager.Instance.CajaActual.Id, fechaSeleccionada);
    }
    // le llega la respueta del total del dia
    public void ActualizarListaVentas()
    {
        // The withdrawals request goes out first, but the list and totals drawn here do not wait
        // for it. The withdrawal and net texts are filled only in SumarTotalEnRetiros.
        SolicitarRetirosDiarios();
        importesRegistrados = DataManager.Instance.importesDelDia;
        // Both fields now refer to the same list, so importesActuales holds exactly the payments
        // received.
        importesActuales = importesRegistrados;
        ListarVentas();
        CalcularYActualizarTotales();
    }
    
    public void ListarVentas()
    {
        LimpiarListaVentas();
        
        // With no payments, the counters read 0, both buttons are disabled and no Paginacion is
        // built.
        if (importesActuales.Count == 0) {
            RespuestaConsulta("0 Ventas encontradas.");
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            totalElementosText.text = "0";
            botonPaginaSiguiente.interactable = false;
            botonPaginaAnterior.interactable = false;
            return;
        }
        // Each call starts a fresh Paginacion on page 1, so a new query always shows the first
        // page.
        InicializarPaginacion(importesActuales.Count); 
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total) {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    
    public void ActualizarPagina()
    {
        LimpiarListaVentas();

        // Checked again because the page buttons also reach this method without passing through
        // ListarVentas.
        if (importesActuales.Count == 0) {
            RespuestaConsulta("No hay Ventas disponibles.");
            return;
        }
        
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();
        // Clamps the end index to the list size so a short last page does not read past the end.
        // With 23 payments, an end of 30 becomes 23.
        final = Mathf.Min(final, importesActuales.Count); 

        for (int i = inicio; i < final; i++) {
            PagosPorCajaYDiaViewModel pago = importesActuales[i];
            FilaVenta fila = Instantiate(filaVenta, ventasTransform);
            
            // Row numbers count across pages: with 10 per page, the first row of page 2 is 11.
            int pos = i + 1;
            PopularDatosVenta(pos,fila, pago);
            // Stripes follow the list index, so the rows numbered 1, 3 and 5 get evenColor.
            if (i % 2 == 0) {
                fila.Background.color = evenColor;
            } else {
                fila.Background.color = oddColor;
            }
        }
        ActualizarTextoPaginacion();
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
    
    private void PopularDatosVenta(int pos, FilaVenta f, PagosPorCajaYDiaViewModel p)
    {
        f.SetId(p.IdDocumento);
        f.Numero.text = pos.ToString();
        // Time of payment in 24-hour form, such as 14:05.
        f.Hora.text = p.FechaHoraPago.ToString("HH:mm");
        f.Comprobantes.text = p.NumerosComprobante.ToString();
        // N0 with es-ES rounds to whole units and groups thousands with a period, so 1234567.6
        // shows as 1.234.568.
        f.TotalEfectivo.text = p.Efectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalDebito.text = p.TarjetaDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCredito.text = p.TarjetaCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalTranferencias.text = p.TransferenciaBancaria.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCtaCorriente.text = p.CuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCheque.text = p.Cheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalGeneral.text = p.TotalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    public void RespuestaConsulta(string mensaje)
    {
        OutConsultaText.text = mensaje;
    }
    
    public void CalcularYActualizarTotales()
    {
        // Sums each payment method over the whole of importesActuales, not only the visible page.
        // An empty list shows 0 in every total text. TotalRetiros and TotalDiario are not touched
        // here.
        decimal sumaTotal = 0M;
        decimal sumaEfectivo = 0M;
        decimal sumaTarjetaCredito = 0M;
        decimal sumaTarjetaDebito = 0M;
        decimal sumaTransferenciaBancaria = 0M;
        decimal sumaCheque = 0M;
        decimal sumaCuentaCorriente = 0M;

        // Iterar sobre cada elemento en importesActuales y sumar los valores correspondientes
        foreach (var item in importesActuales)
        {
            sumaTotal += item.TotalPagado;
            sumaEfectivo += item.Efectivo;
            sumaTarjetaCredito += item.TarjetaCredito;
            sumaTarjetaDebito += item.TarjetaDebito;
            sumaTransferenciaBancaria += item.TransferenciaBancaria;
            sumaCheque += item.Cheque;
            sumaCuentaCorriente += item.CuentaCorriente;
        }

        // Actualizar los textos en pantalla con los resultados
        TotalGeneral.text = sumaTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalEfectivo.text = sumaEfectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCredito.text = sumaTarjetaCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDebito.text = sumaTarjetaDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalTranferencias.text = sumaTransferenciaBancaria.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCheque.text = sumaCheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCtaCorriente.text = sumaCuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
    
    public void CalcularTotalesConRetiros()
    {
        decimal sumaTotal = 0M;
        
        // Iterar sobre cada elemento en importesActuales y sumar los valores correspondientes
        foreach (var item in importesActuales)
        {
            sumaTotal += item.TotalPagado;
        }
        
        decimal totalRetiros = SumarMontos(DataManager.Instance.retirosDelDia);
        // Net for the day is payments minus withdrawals, e.g. 150000 - 20000 = 130000. It goes
        // negative when withdrawals exceed the payments.
        decimal totalDiario = sumaTotal-totalRetiros;
        
        // Actualizar los textos en pantalla con los resultados
        TotalGeneral.text = sumaTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalRetiros.text = totalRetiros.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDiario.text = totalDiario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
    public void LimpiarTotales()
    {
        // Empty strings rather than 0, so no total shows until data has arrived.
        TotalGeneral.text = "";
        TotalEfectivo.text = "";
        TotalCredito.text = "";
        TotalDebito.text = "";
        TotalTranferencias.text = "";
        TotalCheque.text = "";
        TotalCtaCorriente.text = "";
        TotalRetiros.text = "";
        TotalDiario.text = "";
    }
    
    /// <summary>
    /// Adds the Monto of each withdrawal. An empty list gives 0, and a null list throws when the
    /// foreach starts.
    /// </summary>
    public decimal SumarMontos(List<RetiroResultViewModel> retiros)
    {
        decimal total = 0M;
        foreach (var retiro in retiros)
        {
            total += retiro.Monto;
        }
        return total;
    }
}
