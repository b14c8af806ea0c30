using UnityEngine;

public class Desabiltiadora : MonoBehaviour
{
    public SOCargo[] cargosPermitidos;
    /// <summary>
    /// Only ever hides the object and never re-enables it. A missing DataManager or missing
    /// credentials also hide it.
    /// </summary>
    public void VerificarCredenciales()
    {
        if(DataManager.Instance == null || DataManager.Instance.Credenciales == null)
        {
            gameObject.SetActive(false);
            return;
        }
        // Verifica si el cargo del objeto actual esta dentro de los permitidos
        string cargoColaborador = DataManager.Instance.Credenciales.cargo;
        bool habilitar = false;

        foreach(var cargo in cargosPermitidos)
        {
            // Case-sensitive ordinal match. Null entries are skipped, and an empty list hides the
            // object.
            if (cargo != null && cargo.Cargo == cargoColaborador)
            {
                habilitar = true;
                break;
            }
        }
        // Si el cargo del colaborador no esta permitido el boton de desactiva
        if (!habilitar)
        {
            gameObject.SetActive(false);
        }
    }
}
