using UnityEngine;

// Cargo permitido para habilitar botones (ver Desabiltiadora)
public class SOCargo : ScriptableObject
{
    public string Cargo;
}
