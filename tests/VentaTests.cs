using System.Linq;
using Xunit;

public class VentaTests : Prueba
{
    [Fact]
    public void VentaCompleta_CarroVoucherPagoYReporteDelDia()
    {
        escena.Abrir(escena.Vouchers);
        FilaProductoVenta filtro = Filas<FilaProductoVenta>(escena.PosProductos).First(f => f.CodInterno.text == "FIL-001");
        filtro.Agregar();
        filtro.Agregar();
        Filas<FilaProductoVenta>(escena.PosProductos).First(f => f.CodInterno.text == "BUJ-001").Agregar();
        Assert.Equal(2 * 8990 + 3490, escena.Pos.TOTAL);

        escena.Documento.gameObject.SetActive(true);
        escena.Documento.FormularioAltaVoucher();
        Escribir(escena.DocumentoConsulta, "Contenido", "12345678-5");
        Click(escena.DocumentoConsulta, "BotonConsulta");
        Assert.Equal("Juan Pérez Soto", Campo<Campo>(escena.Documento, "NombreRazonSocial_field").GetInput());
        escena.Documento.GenerarVoucher();
        string numero = Datos.documentoConsultado.NumeroDocumento.ToString();

        FilaVoucher fila = Filas<FilaVoucher>(escena.Vouchers).Single(f => f.Numero.text == numero);
        fila.Seleccionar();
        escena.Vouchers.ValidarVoucher();
        Assert.True(escena.Pago.gameObject.activeSelf);

        escena.Pago.AgregarImporte();
        var importes = Filas<FilaImporte>(escena.Pago);
        importes[0].UpdateComprobante("E-1");
        importes[0].UpdateAbono("10000");
        importes[1].OnDropdownTipoPagoChange(2);
        importes[1].UpdateComprobante("TC-77");
        importes[1].UpdateAbono((2 * 8990 + 3490 - 10000).ToString());
        escena.Pago.RegistrarPago();
        Assert.Equal("Pago registrado y documento actualizado con éxito.", escena.UltimoMensaje);
        Assert.Equal(2, Datos.documentoConsultado.IdTipoDocumento);

        escena.Abrir(escena.ReporteDia);
        FilaVenta venta = Filas<FilaVenta>(escena.ReporteDia).Last();
        Assert.Equal("10.000", venta.TotalEfectivo.text);
        Assert.Equal("11.470", venta.TotalCredito.text);
    }
}
