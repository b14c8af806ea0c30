/*
 * Line-item models shared by documents and work orders. A ListaItem groups Items and starts active
 * with an empty list, Item can copy itself, and Pago records a payment against a document, cash
 * box and item list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ListaItem
{
    public int? IdListaItem { get; set; }
    public List<Item> Items { get; set; } = new List<Item>();
    /// <summary>
    /// Estado and the item list start set, so a new list is active and can take items at once.
    /// </summary>
    public string? Comentario { get; set; }   
    public bool Estado { get; set; } = true;
    public DateTime FechaModificacion { get; set; }
    public int IdSucursal { get; set; }
}

[Serializable]
public class Item
{
    public int? Id { get; set; }
    public int IdTipoItem { get; set; }
    public int? Codigo { get; set; }
    public string CodigoInterno { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    public int Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal? DescuentoUnitario { get; set; }
    public decimal ValorTotal { get; set; }
    public bool Estado { get; set; } = true;
    public decimal? DescuentoTotal { get; set; }
    public int? IdUbicacionStock { get; set; }

    /// <summary>
    /// Copies every field one by one. All the fields are value types, nullable value types or
    /// immutable strings, so editing the copy never changes the original.
    /// </summary>
    public Item Clone()
    {
        return new Item
        {
            Id = this.Id,
            IdTipoItem = this.IdTipoItem,
            Codigo = this.Codigo,
            CodigoInterno = this.CodigoInterno,
            Descripcion = this.Descripcion,
            Cantidad = this.Cantidad,
            PrecioUnitario = this.PrecioUnitario,
            DescuentoUnitario = this.DescuentoUnitario,
            ValorTotal = this.ValorTotal,
            Estado = this.Estado,
            DescuentoTotal = this.DescuentoTotal,
            IdUbicacionStock = this.IdUbicacionStock
        };
    }
}


/// <summary>
/// Links a paid amount to a document, collaborator, branch, cash box, item list and payment state
/// by id.
/// </summary>
[Serializable]
public class Pago
{
    public int Id { get; set; }
    public int IdDocumento { get; set; }
    public int IdColaborador { get; set; }
    public int IdSucursal { get; set; }
    public decimal TotalPagado { get; set; }
    public int IdCaja { get; set; }
    public int IdListaItem { get; set; }
    public int IdEstadoPago { get; set; }
    public DateTime FechaModificacion { get; set; }
}
