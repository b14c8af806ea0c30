/*
 * Builds the view model for creating or modifying a document from a Documento, copying emitter,
 * receiver, seller, totals and classification fields one to one. Only the discount total is
 * changed on the way.
 */
using ExcelDataReader;
using System.Collections.Generic;
using UnityEngine;

public static class DocumentoMapper
{
    /// <summary>
    /// A null documento throws on the first property read. A null TotalDescuentos becomes 0 through
    /// GetValueOrDefault, while every other field is passed through as-is.
    /// </summary>
    public static AltaOModificacionDocumentoViewModel ConvertirADocumentoViewModel(Documento documento)
    {
        // ListaItem is assigned directly rather than rebuilt item by item.
        return new AltaOModificacionDocumentoViewModel
        {
            // Mapear el Id
            Id = documento.Id,

            // Mapear campos del emisor y receptor
            RutEmisor = documento.RutEmisor,
            NombreEmisor = documento.NombreEmisor,
            RutReceptor = documento.RutReceptor,
            NombreReceptor = documento.NombreReceptor,
            GiroEmisor = documento.GiroEmisor,
            GiroReceptor = documento.GiroReceptor,
            ComunaEmisor = documento.ComunaEmisor,
            ComunaReceptor = documento.ComunaReceptor,
            CiudadEmisor = documento.CiudadEmisor,
            CiudadReceptor = documento.CiudadReceptor,
            DireccionEmisor = documento.DireccionEmisor,
            DireccionReceptor = documento.DireccionReceptor,
            EmailEmisor = documento.EmailEmisor,
            EmailReceptor = documento.EmailReceptor,
            TelefonoEmisor = documento.TelefonoEmisor,
            TelefonoReceptor = documento.TelefonoReceptor,

            // Mapear información del vendedor y comentarios
            IdVendedor = documento.IdVendedor,
            NombreVendedor = documento.NombreVendedor,
            Comentarios = documento.Comentarios,

            // Mapear información de la cotización
            TotalDescuentos = documento.TotalDescuentos.GetValueOrDefault(),
            Neto = documento.Neto,
            Iva = documento.Iva,       
            Total = documento.Total,
            FechaVencimiento = documento.FechaVencimiento,
            IdTipoDocumento = documento.IdTipoDocumento,
            IdSucursal = documento.IdSucursal,
            IdTipoCliente = documento.IdTipoCliente,


            // Listas de ítems del documento
            ListaItem = documento.ListaItem  // Lista de items adicionales del documento
        };
    }
}
