using UnityEngine;

public class OTHandler : MonoBehaviour
{
    public int tareasPendientes;

    // -1 si no hay OT cargada
    public int IdEstadoOT()
    {
        OrdenDeTrabajo orden = DataManager.Instance.ordenConsultada;
        return orden != null ? orden.IdEstadoOT : -1;
    }

    // Supervisor elegido en VistaSupervisor para la OT cargada
    public void ActualizarSupervisor(int idColaborador)
    {
        DataManager.Instance.ordenConsultada.IdSupervisor = idColaborador;
    }

    public void CompletarTarea()
    {
        tareasPendientes = Mathf.Max(0, tareasPendientes - 1);
        if (tareasPendientes == 0)
        {
            Debug.Log("Carga de OT completa");
        }
    }
}
