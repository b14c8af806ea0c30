/*
 * Body for creating or editing an order de trabajo. It holds client, vehicle, state, supervisor
 * and branch ids, entry and exit data, estimated time, service value, the item cart and the
 * service operators.
 */
using System;
using System.Collections.Generic;

public class AltaOrdenDeTrabajoViewModel
{
    /// <summary>
    /// Id, exit date and both mileages are nullable, so they may be left empty.
    /// </summary>
    public int? Id { get; set; }
    public int IdCliente { get; set; }
    public string RutCliente { get; set; }
    public int IdTipoCliente { get; set; }
    public int IdVehiculo { get; set; }
    public int IdEstadoOT { get; set; }
    public int IdSupervisor { get; set; }
    public int IdSucursal { get; set; }
    public string Comentario { get; set; }
    public string ComentarioSalida { get; set; }
    public DateTime FechaEntrada { get; set; }
    public DateTime? FechaSalida { get; set; }
    public int TiempoEstimado { get; set; }
    public decimal ValorServicios { get; set; }
    public string Solicitante { get; set; }
    public int? Kilometraje { get; set; }
    public int? KilometrajeSalida { get; set; }
    public ListaItem Carro { get; set; }
    public List<OperadorServicio> OperadoresServicios { get; set; } = new List<OperadorServicio>();
}
