/*
 * End-to-end sale tests: products go into the point-of-sale cart, a voucher is generated for a
 * customer found by RUT, the voucher is paid with one or more amounts, and the result is checked
 * in the voucher list, the print view and the daily report. Voucher() drives the document screen
 * and returns the new document number; Bujia() finds a product row by its internal code.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class VentaTests : Prueba
{
    /// <summary>
    /// The row is looked up again on every call instead of being kept.
    /// </summary>
    FilaProductoVenta Bujia() => Filas<FilaProductoVenta>(escena.PosProductos).First(f => f.CodInterno.text == "BUJ-001");

    // Voucher del carro actual para Juan Pérez; devuelve su número
    string Voucher()
    {
        escena.Documento.gameObject.SetActive(true);
        escena.Documento.FormularioAltaVoucher();
        // Writing an empty string first makes the next write change the field's text, even when an
        // earlier call left the same RUT there.
        Escribir(escena.DocumentoConsulta, "Contenido", "");
        Escribir(escena.DocumentoConsulta, "Contenido", "12345678-5");
        Click(escena.DocumentoConsulta, "BotonConsulta");
        // The RUT lookup must fill the name field before the voucher is generated.
        Assert.Equal("Juan Pérez Soto", Campo<Campo>(escena.Documento, "NombreRazonSocial_field").GetInput());
        escena.Documento.GenerarVoucher();
        return Datos.documentoConsultado.NumeroDocumento.ToString();
    }

    [Fact]
    public void VentaCompleta_CarroVoucherPagoYReporteDelDia()
    {
        escena.Abrir(escena.Vouchers);
        FilaProductoVenta filtro = Filas<FilaProductoVenta>(escena.PosProductos).First(f => f.CodInterno.text == "FIL-001");
        filtro.Agregar();
        filtro.Agregar();
        Bujia().Agregar();
        Assert.Equal(2 * 8990 + 3490, escena.Pos.TOTAL);

        string numero = Voucher();
        Assert.Equal("Venta de repuestos y servicio automotriz", Datos.documentoConsultado.GiroEmisor);
        // Un segundo voucher desde el carro vaciado es otro documento
        escena.Vouchers.VaciarVoucher();
        Bujia().Agregar();
        string segundo = Voucher();
        Assert.NotEqual(numero, segundo);
        EngineHost.Frame();
        // The list is read after a frame; both new numbers must appear in it.
        Assert.Equal(2, Filas<FilaVoucher>(escena.Vouchers).Count(f => f.Numero.text == numero || f.Numero.text == segundo));

        // Rows are matched on the number and the customer RUT together.
        Filas<FilaVoucher>(escena.Vouchers).Single(f => f.Numero.text == numero && f.RutCliente.text == "12345678-5").Seleccionar();
        Assert.Equal("Temuco Centro", Texto(escena.Vouchers, "SucursalText"));
        escena.Vouchers.ValidarVoucher();
        Assert.True(escena.Pago.gameObject.activeSelf);
        Assert.Equal("21.470", escena.Pago.saldoPendienteText.text);

        escena.Pago.AgregarImporte();
        var importes = Filas<FilaImporte>(escena.Pago);
        importes[0].UpdateComprobante("E-1");
        importes[0].UpdateAbono("10000");
        importes[1].OnDropdownTipoPagoChange(2);
        importes[1].UpdateComprobante("TC-77");
        importes[1].UpdateAbono((2 * 8990 + 3490 - 10000).ToString());
        escena.Pago.RegistrarPago();
        Assert.Equal("Pago registrado y documento actualizado con éxito.", escena.UltimoMensaje);
        // After payment the document for printing has type 2; the invoice in the next test has
        // type 1.
        Assert.Equal(2, Datos.documentoParaImpresion.IdTipoDocumento);
        // Tras el pago, la venta siguiente es un documento nuevo y la boleta queda
        int boleta = Datos.documentoParaImpresion.Id.Value;
        Bujia().Agregar();
        Voucher();
        // The next voucher gets a new id, and the paid document keeps type 2 in the stored list.
        Assert.NotEqual(boleta, Datos.documentoConsultado.Id);
        Assert.Equal(2, Datos.documentos.Single(d => d.Id == boleta).IdTipoDocumento);

        escena.Abrir(escena.ReporteDia);
        // The last row is taken as the sale just paid.
        FilaVenta venta = Filas<FilaVenta>(escena.ReporteDia).Last();
        Assert.Equal("10.000", venta.TotalEfectivo.text);
        Assert.Equal("11.470", venta.TotalCredito.text);
    }

    // Factura sin número en el comentario y abonos que no suman el total; corregido, el pago se registra y se muestra para imprimir.
    [Fact]
    public void Pago_FacturaSinNumeroYAbonoIncompleto_LuegoImprime()
    {
        escena.Abrir(escena.Vouchers);
        // Un voucher cargado y luego vaciado no se reescribe con la venta siguiente
        Filas<FilaVoucher>(escena.Vouchers).Single(f => f.Numero.text == "2" && f.RutCliente.text == "77234567-4").Seleccionar();
        escena.Vouchers.VaciarVoucher();
        Bujia().Agregar();
        // Customer type 0 is searched with a RUT written without a dash.
        escena.Vouchers.TipoCliente.value = 0;
        Escribir(escena.VoucherConsulta, "Contenido", "123456785");
        Click(escena.VoucherConsulta, "BotonConsulta");
        escena.Vouchers.ValidarVoucher();
        escena.Vouchers.VaciarVoucher();
        // The voucher is validated and then cleared before the day's list is requested again, so
        // that the same voucher can be reloaded from the list.
        escena.Vouchers.SolicitarVouchersDia();
        EngineHost.Frame();

        Filas<FilaVoucher>(escena.Vouchers).Single(f => f.Numero.text == "2" && f.RutCliente.text == "77234567-4").Seleccionar();
        // El email del voucher cargado no sigue si se borra o queda mal escrito
        Campo<Campo>(escena.Vouchers, "Email_field").SetInput("compras@transsur");
        escena.Vouchers.ValidarVoucher();
        Assert.Equal("Revisar los siguientes valores :  Email no válido.", escena.UltimoMensaje);
        Campo<Campo>(escena.Vouchers, "Email_field").SetInput("");
        // Document type 1 is an invoice, so the payment requires the invoice number in the
        // comment.
        escena.Vouchers.TipoDocumento.value = 1;
        escena.Vouchers.ValidarVoucher();
        FilaImporte importe = Filas<FilaImporte>(escena.Pago).Single();
        importe.UpdateComprobante("TR-5");
        importe.OnDropdownTipoPagoChange(3);
        // An amount of 60.000 against a total of 65.980 produces the second error together with
        // the missing invoice number.
        importe.UpdateAbono("60000");
        escena.Pago.RegistrarPago();
        Assert.Contains("Debe ingresar el numero de Factura en comentario", escena.UltimoMensaje);
        Assert.Contains("El Total abonado y el Total a Pagar deben coincidir", escena.UltimoMensaje);

        escena.Pago.pagoComentariosText.text = "Factura 881";
        // 65.980 matches the total, and the comment now contains the invoice number, so the
        // payment goes through.
        importe.UpdateAbono("65980");
        escena.Pago.RegistrarPago();
        Assert.Equal(1, Datos.documentoParaImpresion.IdTipoDocumento);
        Assert.Equal("", Datos.documentoParaImpresion.EmailReceptor);
        VistaImpresionDocumento v = escena.Impresion;
        Assert.True(v.gameObject.activeSelf);
        Assert.Equal(("RalRetro SpA", "77234567-4", "Transportes del Sur Ltda."),
            (Texto(v, "RazonSocialEmisorText"), Texto(v, "RutReceptorText"), Texto(v, "NombreReceptorText")));
        Assert.Equal(("FACTURA", "2", DateTime.Today.ToString("dd-MM-yyyy") + " 10:15"), (Texto(v, "TipoDocumento"), Texto(v, "NDocumento"), Texto(v, "FechaEmision")));
        // Net plus VAT gives the total: 55.445 + 10.535 = 65.980, with VAT equal to 19% of net,
        // rounded.
        Assert.Equal(("55.445", "10.535", "65.980"), (Texto(v, "NetoText"), Texto(v, "IVAText"), Texto(v, "TotalText")));
        FilaItem item = Filas<FilaItem>(v).Single();
        // One item line: quantity 2 at 32.990 each, for a line value of 65.980.
        Assert.Equal(("ACE-001", "2", "65.980"), (item.CodInterno.text, item.cantidad.text, item.Valor.text));
    }
}
