/*
 * Shows one month of per-day collected totals for the current branch and cash register as pages of
 * rows, plus month totals by payment method and the total left after withdrawals.
 * SolicitarListaVentas raises the loading event and dispatches the query for the DatePicker's
 * month and year. ActualizarListaVentas then dispatches the withdrawals query, takes
 * DataManager.importesDelMesPorDia, lists it from page 1 and sums it. Withdrawals are subtracted
 * only in SumarTotalEnRetiros, which reads DataManager.retirosDelMes, so that list must be filled
 * before it runs.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReporteDelMesCaja : MonoBehaviour
{
    public GameEventSO OnCargaScreen;

    [SerializeField] private TMP_Text OutConsultaText;

    /// <summary>
    /// Rows per page for each Paginacion built here. The default is 10, so a full month spans
    /// several pages.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;
    /// <summary>
    /// ActualizarListaVentas sets both lists to the same DataManager list object. importesActuales
    /// is what pagination and all the totals read.
    /// </summary>
    public List<TotalesRecaudadosPorDiaViewModel> importesRegistrados = new List<TotalesRecaudadosPorDiaViewModel>();
    public List<TotalesRecaudadosPorDiaViewModel> importesActuales = new List<TotalesRecaudadosPorDiaViewModel>();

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

    [Header("Paginacion Ventas")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    Paginacion paginacion;

    public Color oddColor;
    public Color evenColor;

    public Transform ventasTransform;

    public DatePicker date;
    decimal Retiros;


    private void OnEnable()
    {

        // Suscribirse al evento
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        Retiros = 0;
    }

    private void OnDisable()
    {
        // Darse de baja del evento
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);

    }

    public void LimpiarListaVentas()
    {
        // Child 0 is kept. Destroy is deferred until the end of the frame, so childCount stays
        // fixed during the loop and every later row is removed.
        if (ventasTransform.childCount > 1)
        {
            for (int i = 1; i < ventasTransform.childCount; i++)
            {
                Destroy(ventasTransform.GetChild(i).gameObject);
            }
        }
    }

    // Total General - Total Retiros
    public void SumarTotalEnRetiros()
    {

        // Order matters. ListarVentas resets to page 1, CalcularYActualizarTotales writes every
        // payment-method total, and CalcularTotalesConRetiros then rewrites TotalGeneral and fills
        // TotalRetiros and TotalDiario. Run alone, the last step would leave the payment-method
        // totals untouched.
        ListarVentas();

        CalcularYActualizarTotales();

        // Calcular totales con retiros 
        CalcularTotalesConRetiros();

    }

    /// <summary>
    /// Works from the whole month, not the current page. For example, days summing 500000 with
    /// withdrawals of 120000 show 500.000, 120.000 and 380.000. The result goes negative if
    /// withdrawals exceed collections.
    /// </summary>
    public void CalcularTotalesConRetiros()
    {
        decimal _totalGeneral = 0;


        foreach (var item in importesActuales)
        {
            _totalGeneral += item.TotalRecaudado;
        }
        // Throws if retirosDelMes is null, since SumarMontos enumerates it.
        decimal _retiros = SumarMontos(DataManager.Instance.retirosDelMes);
        decimal totalConRetiros = _totalGeneral - _retiros;

        TotalGeneral.text = _totalGeneral.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalRetiros.text = _retiros.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalDiario.text = totalConRetiros.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// Month and year are read from the DatePicker at the moment of the call and passed with the
    /// branch and cash register ids.
    /// </summary>
    public void SolicitarListaVentas()
    {
        // Muestra carga screen
        OnCargaScreen.Raise();

        // Despacha a las ventas a la consulta del ApiController
        // Ya actualiza sola en el evento
        ApiController.Instance.ObtenerTotalesRecaudadosPorDiaYCaja(DataManager.Instance.sucursalActual.id, date.GetSelectedMonth(), date.GetSelectedYear(), DataManager.Instance.CajaActual.Id);
    }

    public void ActualizarListaVentas()
    {
        // The withdrawals request is only dispatched here. Its result is not read in this method,
        // so the totals computed below exclude withdrawals.
        SolicitarRetirosMes();
        // Actualiza la lista de ventas
        importesRegistrados = DataManager.Instance.importesDelMesPorDia;
        // Both names refer to the same list object, not a copy, and nothing in this class filters
        // importesActuales.
        importesActuales = importesRegistrados;

        ListarVentas();
        CalcularYActualizarTotales();

    }

    public void SolicitarRetirosMes()
    {
        ApiController.Instance.TraerRetirosPorMesYCaja(DataManager.Instance.sucursalActual.id, DataManager.Instance.CajaActual.Id, date.GetSelectedMonth(), date.GetSelectedYear());
    }

    public void ListarVentas()
    {
        LimpiarListaVentas();

        // Verificar si hay datos a mostrar
        if (importesActuales.Count == 0)
        {
            // With an empty list no Paginacion is created, so zeros are shown, both page buttons
            // are disabled and the message goes to OutConsultaText.
            RespuestaConsulta("0 Ventas encontradas.");
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            totalElementosText.text = "0";
            botonPaginaSiguiente.interactable = false;
            botonPaginaAnterior.interactable = false;
            return;
        }

        // A new Paginacion at page 1 is built on every relist, using the current count.
        InicializarPaginacion(importesActuales.Count);

        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina,1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {
        LimpiarListaVentas(); // Limpiar la lista antes de añadir los nuevos elementos

        // Verificar si hay datos a mostrar
        if (importesActuales.Count == 0)
        {
            // This branch is reached only if importesActuales becomes empty after pagination was
            // built, because ListarVentas already returns early when it is empty.
            RespuestaConsulta("No hay Ventas disponibles.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        // Si el índice final es mayor que la cantidad de elementos, limitarlo al número total de elementos
        indiceFinal = Mathf.Min(indiceFinal, importesActuales.Count);

        // With 23 days, an end index of 30 would be cut to 23 by the Min above, so the loop never
        // reads past the list.
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            TotalesRecaudadosPorDiaViewModel v = importesActuales[i];
            FilaVentaMes instancia = Instantiate(filaVenta, ventasTransform);
            // pos is the 1-based absolute position, so numbering continues across pages: the entry
            // at index 10 shows 11.
            int pos = i + 1;
            PopularDatosVenta(pos, instancia, v);

            // Stripes follow the absolute index, so the colors alternate consistently from page to
            // page.
            if (i % 2 == 0)
            {
                instancia.Background.color = evenColor;
            }
            else
            {
                instancia.Background.color = oddColor;
            }
        }
        // Actualizar el texto de la paginación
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
        // The day is shown with the abbreviated Spanish month name. Amounts use N0 with es-ES:
        // rounded to whole units, with period thousand separators such as 45.000.
        f.Fecha.text = p.Fecha.ToString("dd MMM", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.TotalEfectivo.text = p.Efectivo.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.TotalDebito.text = p.TarjetaDebito.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCredito.text = p.TarjetaCredito.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.TotalTranferencias.text = p.TransferenciaBancaria.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCtaCorriente.text = p.CuentaCorriente.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCheque.text = p.Cheque.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.TotalGeneral.text = p.TotalRecaudado.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
    }
    /// <summary>
    /// Logs the message and shows it in OutConsultaText. In this class only the empty-list paths
    /// call it.
    /// </summary>
    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        OutConsultaText.text = mensaje;
    }

    public void CalcularYActualizarTotales()
    {

        decimal _totalGeneral = 0;
        decimal _totalEfectivo = 0;
        decimal _totalCredito = 0;
        decimal _totalDebito = 0;
        decimal _totalTransferencia = 0;
        decimal _totalCheque = 0;
        decimal _totalCtaCorriente = 0;

        // Each total covers every entry in importesActuales, not just the visible page.
        // TotalRetiros and TotalDiario are left alone here.
        foreach (var item in importesActuales)
        {
            _totalGeneral += item.TotalRecaudado;
            _totalEfectivo += item.Efectivo;
            _totalCredito += item.TarjetaCredito;
            _totalDebito += item.TarjetaDebito;
            _totalTransferencia += item.TransferenciaBancaria;
            _totalCheque += item.Cheque;
            _totalCtaCorriente += item.CuentaCorriente;
        }

        // Actualizar la UI
        TotalGeneral.text = _totalGeneral.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalEfectivo.text = _totalEfectivo.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalCredito.text = _totalCredito.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalDebito.text = _totalDebito.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalTranferencias.text = _totalTransferencia.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalCheque.text = _totalCheque.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalCtaCorriente.text = _totalCtaCorriente.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));

    }

    /// <summary>
    /// Sums Monto over the list. An empty list gives 0, and a null list makes the foreach throw a
    /// NullReferenceException.
    /// </summary>
    public decimal SumarMontos(List<RetiroResultViewModel> retiros)
    {
        decimal suma = 0; // Inicializamos la suma en 0

        // Recorremos la lista y sumamos el total de cada item
        foreach (var item in retiros)
        {
            suma += item.Monto;
        }

        return suma; // Devolvemos la suma total
    }
}
