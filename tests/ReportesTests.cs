/*
 * Tests for the daily, monthly branch and monthly register reports and for the date picker,
 * comparing displayed totals with the seeded payments and withdrawals. N turns a dot-grouped
 * amount back into a number, so the sum of the row totals can be checked against the header total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ReportesTests : Prueba
{
    /// <summary>
    /// Dots are removed before parsing: "58.960" becomes 58960.
    /// </summary>
    static decimal N(string texto) => decimal.Parse(texto.Replace(".", ""));

    // Pagos y retiros de hoy en la Caja 1; el día 1 el seed se junta en hoy y se suman también los anteriores
    [Fact]
    public void ReporteDelDia_TotalesRetirosYPagoDeUnaVenta()
    {
        bool dia1 = DateTime.Today.Day == 1;
        escena.Abrir(escena.Vouchers);
        ReporteDelDia r = escena.ReporteDia;
        escena.Abrir(r);
        List<FilaVenta> filas = Filas<FilaVenta>(r);
        FilaVenta venta = filas.Single(f => f.Comprobantes.text.Contains("TC-7788"));
        Assert.Equal(("5.000", "15.000", "20.000"), (venta.TotalEfectivo.text, venta.TotalCredito.text, venta.TotalGeneral.text));
        // The header total must equal the sum of the TotalGeneral values on every row.
        Assert.Equal(filas.Sum(f => N(f.TotalGeneral.text)), N(Texto(r, "TotalGeneral")));
        // In both cases the daily total is general minus withdrawals: 20.000 − 10.000 = 10.000,
        // and 58.960 − 15.000 = 43.960.
        Assert.Equal(dia1 ? ("58.960", "15.000", "43.960") : ("20.000", "10.000", "10.000"), (Texto(r, "TotalGeneral"), Texto(r, "TotalRetiros"), Texto(r, "TotalDiario")));

        // Selecting a row requests that sale's payment; the payment that comes back belongs to
        // document 7.
        venta.Seleccionar();
        Assert.Equal("Pago obtenido con éxito.", escena.UltimoMensaje);
        Assert.Equal(7, Datos.pagoConsultado.IdDocumento);

        // A non-numeric day makes the picker fail, and the report shows the picker's message after
        // its own prefix.
        r.date.dayInput.text = "xx";
        r.SolicitarListaVentas();
        Assert.Equal("Error en fecha seleccionada: Fecha inválida: valores no numéricos.", escena.UltimoMensaje);
    }

    [Fact]
    public void ReporteDelMes_TotalesDeLaSucursalConRetiros()
    {
        ReporteDelMes r = escena.ReporteMes;
        escena.Abrir(r);
        r.SolicitarListaVentas();
        string[] totales = { "TotalGeneral", "TotalEfectivo", "TotalDebito", "TotalCredito", "TotalTranferencias", "TotalRetiros", "TotalDiario" };
        // The totals are consistent: 33.960 + 10.000 + 15.000 + 15.000 = 73.960, and 73.960 −
        // 18.000 = 55.960.
        Assert.Equal(new[] { "73.960", "33.960", "10.000", "15.000", "15.000", "18.000", "55.960" }, totales.Select(t => Texto(r, t)));
        // The header totals are checked before this frame; the rows are read only after one engine
        // frame has run.
        EngineHost.Frame();
        Assert.Equal(73960m, Filas<FilaVentaMes>(r).Sum(f => N(f.TotalGeneral.text)));
    }

    // La Caja 2 de la sucursal tiene un pago de 15.000 y un retiro de 3.000: entran en la sucursal, no en la Caja 1
    [Fact]
    public void ReporteDelMesCaja_TotalesDeLaCajaConRetiros()
    {
        escena.Abrir(escena.Vouchers);
        ReporteDelMesCaja r = escena.ReporteMesCaja;
        escena.Abrir(r);
        r.SolicitarListaVentas();
        Assert.Equal(("58.960", "15.000", "43.960"), (Texto(r, "TotalGeneral"), Texto(r, "TotalRetiros"), Texto(r, "TotalDiario")));
        ReporteDelMes sucursal = escena.ReporteMes;
        escena.Abrir(sucursal);
        sucursal.SolicitarListaVentas();
        Assert.Equal(("73.960", "18.000", "55.960"), (Texto(sucursal, "TotalGeneral"), Texto(sucursal, "TotalRetiros"), Texto(sucursal, "TotalDiario")));
    }

    [Fact]
    public void DatePicker_RechazaFechaFuturaEImposible()
    {
        escena.Abrir(escena.ReporteMes);
        DatePicker fecha = escena.ReporteMes.date;
        // With no date entered, the picker starts on today.
        Assert.Equal(DateTime.Today, fecha.GetSelectedDate());
        fecha.SetDate(DateTime.Today.AddDays(1));
        Assert.Equal("La fecha no puede ser futura.", Assert.Throws<Exception>(() => fecha.GetSelectedDate()).Message);
        // The day field is then set to 30 for a February date, which gives a day, month and year
        // combination that does not exist.
        fecha.SetDate(new DateTime(2024, 2, 1));
        fecha.dayInput.text = "30";
        Assert.Equal("Fecha inválida: combinación de día, mes y año no válida.", Assert.Throws<Exception>(() => fecha.GetSelectedDate()).Message);

        // Con dropdowns, el año en curso está en la lista
        fecha.usarInputFields = false;
        // Toggling the object off and on repeats its activation with dropdowns selected instead of
        // input fields.
        fecha.gameObject.SetActive(false);
        fecha.gameObject.SetActive(true);
        Assert.Equal(DateTime.Today, fecha.GetSelectedDate());
    }
}
