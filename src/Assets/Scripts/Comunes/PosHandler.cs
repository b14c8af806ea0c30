/*
 * Keeps the point-of-sale cart. Adding a product or service adds or grows a line, and every change
 * recomputes line values and totals, then stores the cart in DataManager.CarroActual. A loaded
 * voucher locks the cart against additions and makes GetStock return null. A loaded quotation is
 * copied into a new, editable cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Carro de venta del POS. Precios con IVA incluido.
public class PosHandler : MonoBehaviour
{
    /// <summary>
    /// ActualizarCarro recomputes all four together. TOTAL is the IVA-inclusive sum after every
    /// discount, and TOTAL_DESCUENTOS adds the line discounts and the additional discount.
    /// </summary>
    public decimal NETO;
    public decimal IVA;
    public decimal TOTAL;
    public decimal TOTAL_DESCUENTOS;

    public float descuentoAdicional = 0; // porcentaje 0-100 sobre el total
    public bool afecto = true;
    public GameEventStringSO Modal;

    private ListaItem carro = new ListaItem();
    private bool reservado = false; // voucher cargado: su stock ya fue descontado

    public bool Afecto()
    {
        return afecto;
    }

    public float GetDescuentoAdicional()
    {
        return descuentoAdicional;
    }

    public void LimpiarCarro()
    {
        carro = new ListaItem();
        // Clearing also lifts the voucher lock and drops the additional discount, so the next sale
        // starts editable at full price.
        reservado = false;
        descuentoAdicional = 0;
        // Venta nueva: el documento guardado, pagado o cargado antes no se reutiliza (solo una cotizacion cargada se convierte)
        if (DataManager.Instance != null)
        {
            DataManager.Instance.documentoConsultado = new Documento();
        }
        ActualizarCarro();
    }

    // Voucher cargado para pago
    public void CargarLista(ListaItem lista)
    {
        // The given list itself becomes the cart, and the lock blocks any later additions.
        carro = lista;
        reservado = true;
        ActualizarCarro();
    }

    // Cotizacion cargada para modificar o convertir en voucher
    public void CargarListaCotizacion(ListaItem lista)
    {
        // Builds a new ListaItem and a new list of Clone() results, so adding or removing lines
        // leaves the caller's list unchanged.
        carro = new ListaItem { IdListaItem = lista.IdListaItem, Comentario = lista.Comentario, Items = lista.Items.Select(i => i.Clone()).ToList() };
        reservado = false;
        ActualizarCarro();
    }

    public ListaItem ObtenerListaActual()
    {
        ActualizarCarro(); // totales al dia aunque cambie descuentoAdicional
        // An empty cart is returned as null.
        return carro.Items.Count > 0 ? carro : null;
    }

    public void AgregarProductoACarro(int idProducto, int idUbicacionStock)
    {
        if (reservado)
        {
            Modal.Raise("El voucher cargado no se puede modificar.");
            return;
        }
        ProductoResultado p = DataManager.Instance.productosVenta.Find(x => x.Id == idProducto && x.IdUbicacionStock == idUbicacionStock);
        // A line matches only on type 1, the same product and the same stock location, so one
        // product taken from two locations gives two lines.
        Item item = carro.Items.Find(i => i.IdTipoItem == 1 && i.Codigo == idProducto && i.IdUbicacionStock == idUbicacionStock);
        int cantidad = (item != null ? item.Cantidad : 0) + 1;
        // The check uses the quantity after adding one, and a missing product or a null TotalStock
        // also rejects. For example, with stock 2 and 2 already in the cart, 3 > 2 fails.
        if (p == null || cantidad > p.TotalStock.GetValueOrDefault())
        {
            Modal.Raise("No hay stock suficiente del producto en la ubicacion seleccionada.");
            return;
        }
        if (item != null)
        {
            item.Cantidad = cantidad;
        }
        else
        {
            carro.Items.Add(new Item { IdTipoItem = 1, Codigo = idProducto, CodigoInterno = p.CodigoInterno ?? "", Descripcion = p.DescripcionProducto, Cantidad = 1, PrecioUnitario = p.Precio, IdUbicacionStock = idUbicacionStock, Estado = true });
        }
        ActualizarCarro();
    }

    public void AgregarServicioACarro(int idServicio)
    {
        if (reservado)
        {
            Modal.Raise("El voucher cargado no se puede modificar.");
            return;
        }
        Servicio s = DataManager.Instance.ObtenerServicioPorId(idServicio);
        // Services have no stock check, so adding one again only raises the quantity.
        Item item = carro.Items.Find(i => i.IdTipoItem == 2 && i.Codigo == idServicio);
        if (item != null)
        {
            item.Cantidad++;
        }
        else
        {
            carro.Items.Add(new Item { IdTipoItem = 2, Codigo = idServicio, Descripcion = s.Nombre, Cantidad = 1, PrecioUnitario = s.Precio, Estado = true });
        }
        ActualizarCarro();
    }

    // Reserva de stock de los productos del carro (null si no hay nada que reservar)
    public List<Stock> GetStock(int idSucursal)
    {
        if (reservado) return null;
        // Only product lines (type 1) produce movements, each with a negated quantity: 3 units
        // become Cantidad -3.
        List<Stock> stock = carro.Items.Where(i => i.IdTipoItem == 1).Select(i => new Stock
        {
            IdProducto = i.Codigo.Value,
            IdSucursal = idSucursal,
            IdUbicacionStock = i.IdUbicacionStock.GetValueOrDefault(),
            Cantidad = -i.Cantidad,
            IdTipoOperacion = 2 // salida por venta
        }).ToList();
        return stock.Count > 0 ? stock : null;
    }

    private void ActualizarCarro()
    {
        TOTAL = 0;
        TOTAL_DESCUENTOS = 0;
        foreach (Item item in carro.Items)
        {
            item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;
            item.ValorTotal = (item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault()) * item.Cantidad;
            TOTAL += item.ValorTotal;
            TOTAL_DESCUENTOS += item.DescuentoTotal.Value;
        }
        if (descuentoAdicional > 0)
        {
            // The percentage applies to the total already net of line discounts: 10 on 11900
            // removes 1190 and leaves 10710.
            decimal descuento = TOTAL * (decimal)(descuentoAdicional / 100f);
            TOTAL_DESCUENTOS += descuento;
            TOTAL -= descuento;
        }
        // Prices carry 19% IVA, so NETO is TOTAL / 1.19 rounded to two decimals and IVA takes the
        // remainder: 11900 gives 10000 and 1900.
        NETO = Math.Round(TOTAL / 1.19M, 2);
        IVA = TOTAL - NETO;

        // Puede llamarse antes de que exista la sesion (Awake de VoucherHandler)
        DataManager dm = DataManager.Instance;
        if (dm == null) return;
        if (dm.sucursalActual != null) carro.IdSucursal = dm.sucursalActual.id;
        // Every recompute stores the cart in DataManager, with the branch id set only when a
        // branch is loaded.
        dm.CarroActual = carro;
    }
}
