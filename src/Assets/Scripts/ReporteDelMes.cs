/*
 * Shows the amounts collected per day at DataManager's current branch, for the month and year
 * picked in a DatePicker, as a paged list with per-method totals and a net figure after
 * withdrawals. SolicitarListaVentas raises the loading event and asks ApiController for the daily
 * totals. ActualizarListaVentas then takes DataManager.importesDelMesPorDia, requests the month's
 * withdrawals, and draws the first page and the totals. SumarTotalEnRetiros redraws everything and
 * adds the withdrawal and net texts from DataManager.retirosDelMes. Paging runs through one
 * Paginacion object shared by both buttons, and amounts are shown through the es-ES culture with
 * no decimals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Scripting.Entities.Comun.ViewModels.Venta;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReporteDelMes : MonoBehaviour
{
    /// <summary>
    /// Raised when the monthly request is sent so a loading screen can show.
    /// </summary>
    public GameEventSO OnCargaScreen;
    [SerializeField]
    private TMP_Text OutConsultaText;

    public FilaVentaMes filaVenta;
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
    public List<TotalesRecaudadosPorDiaViewModel> importesRegistrados = new List<TotalesRecaudadosPorDiaViewModel>();
    public List<TotalesRecaudadosPorDiaViewModel> importesActuales = new List<TotalesRecaudadosPorDiaViewModel>();
    
    public DatePicker date;
    
    decimal Retiros;

    /// <summary>
    /// Handlers added here are removed in OnDisable, so re-enabling the object does not register
    /// them twice.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        Retiros = 0;
    }
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    
    /// <summary>
    /// Destroys every row under ventasTransform except the child at index 0. Destroy is deferred to
    /// the end of the frame, so childCount stays fixed during the loop.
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
    
    // le llega la respueta de retiros
    public void SumarTotalEnRetiros()
    {
        // Relists and recomputes the per-method totals first. CalcularTotalesConRetiros then
        // writes the monthly withdrawal and net figures.
        ListarVentas();
        CalcularYActualizarTotales();
        CalcularTotalesConRetiros();
    }
    public void CalcularTotalesConRetiros()
    {
        decimal sumaTotal = 0M;
        
        // Iterar sobre cada elemento en importesActuales y sumar los valores correspondientes
        foreach (var item in importesActuales)
        {
            sumaTotal += item.TotalRecaudado;
        }
        
        // Relies on DataManager.retirosDelMes already holding the withdrawals for the selected
        // month.
        decimal totalRetiros = SumarMontos(DataManager.Instance.retirosDelMes);
        // Net for the month is collected minus withdrawn, e.g. 900000 - 120000 = 780000, shown in
        // the TotalDiario text.
        decimal totalDiario = sumaTotal-totalRetiros;
        
        // Actualizar los textos en pantalla con los resultados
        TotalGeneral.text = sumaTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalRetiros.text = totalRetiros.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDiario.text = totalDiario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
    
    // Logica peticion totales
    public void SolicitarListaVentas()
    {
        OnCargaScreen.Raise();
        // Branch id, month and year identify the period. The results are read later, in
        // ActualizarListaVentas, from DataManager.importesDelMesPorDia.
        ApiController.Instance.ObtenerTotalesRecaudadosPorDia(DataManager.Instance.sucursalActual.id, date.GetSelectedMonth(), date.GetSelectedYear());
    }
    // le llega la respueta de los totales del mes
    public void ActualizarListaVentas()
    {
        // The withdrawals request is sent before drawing, but the list and per-method totals here
        // do not depend on it. The net texts wait for SumarTotalEnRetiros.
        SolicitarRetirosMes();
        importesRegistrados = DataManager.Instance.importesDelMesPorDia;
        // Both fields end up referencing the same list object held by DataManager.
        importesActuales = importesRegistrados;
        ListarVentas();
        CalcularYActualizarTotales();
    }

    public void SolicitarRetirosMes()
    {
        ApiController.Instance.TraerRetirosPorMes(DataManager.Instance.sucursalActual.id, date.GetSelectedMonth(), date.GetSelectedYear());
    }
    
    public void ListarVentas()
    {
        LimpiarListaVentas();
        
        // An empty month shows 0 in the counters, disables both buttons and builds no Paginacion.
        if (importesActuales.Count == 0) {
            RespuestaConsulta("0 Ventas encontradas.");
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            totalElementosText.text = "0";
            botonPaginaSiguiente.interactable = false;
            botonPaginaAnterior.interactable = false;
            return;
        }
        InicializarPaginacion(importesActuales.Count); 
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total) {
        // A new Paginacion starts on page 1, so every fresh query returns to the first page.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    
    public void ActualizarPagina()
    {
        LimpiarListaVentas();

        // Repeated because the page buttons reach this method directly, without ListarVentas.
        if (importesActuales.Count == 0) {
            RespuestaConsulta("No hay Ventas disponibles.");
            return;
        }
        
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();
        // The end index is clamped to the list size, so with 31 days and 10 per page an end of 40
        // becomes 31 instead of reading past the list.
        final = Mathf.Min(final, importesActuales.Count); 

        for (int i = inicio; i < final; i++) {
            TotalesRecaudadosPorDiaViewModel pago = importesActuales[i];
            FilaVentaMes fila = Instantiate(filaVenta, ventasTransform);
            
            // Numbers count across pages, so with 10 per page the first row of page 3 is 21.
            int pos = i + 1;
            PopularDatosVenta(pos,fila, pago);
            // Stripe colour follows the list index, not the position on the page.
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
    
    private void PopularDatosVenta(int pos, FilaVentaMes f, TotalesRecaudadosPorDiaViewModel p)
    {
        f.Numero.text = pos.ToString();
        // Day number with the abbreviated Spanish month name, taken from the es-ES culture.
        f.Fecha.text = p.Fecha.ToString("dd MMM", CultureInfo.GetCultureInfo("es-ES"));
        // N0 rounds to whole units with period thousands separators, e.g. 2500000.4 becomes
        // 2.500.000.
        f.TotalEfectivo.text = p.Efectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalDebito.text = p.TarjetaDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCredito.text = p.TarjetaCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalTranferencias.text = p.TransferenciaBancaria.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCtaCorriente.text = p.CuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCheque.text = p.Cheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalGeneral.text = p.TotalRecaudado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    public void RespuestaConsulta(string mensaje)
    {
        // The message is also written to the Unity console.
        Debug.Log("RespuestaConsulta " +mensaje);
        OutConsultaText.text = mensaje;
    }
    
    public void CalcularYActualizarTotales()
    {
        // Sums each method over every day in importesActuales, not only the visible page. An empty
        // list writes 0 to every total.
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
            sumaTotal += item.TotalRecaudado;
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
    
    /// <summary>
    /// Adds each withdrawal's Monto. An empty list gives 0, and a null list throws at the foreach.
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
