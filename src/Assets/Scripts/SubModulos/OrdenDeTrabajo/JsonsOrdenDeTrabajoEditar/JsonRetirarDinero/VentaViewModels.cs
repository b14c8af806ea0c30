// ReporteDelDia y ReporteDelMes usan este namespace; los view models quedan globales
namespace Scripting.Entities.Comun.ViewModels.Venta
{
}
