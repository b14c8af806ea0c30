using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConfirmationModal : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private GameObject modalPanel;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button cancelButton;

    // Callbacks
    private System.Action onConfirm;
    private System.Action onCancel;

    /// <summary>
    /// The panel is hidden here, so ShowModal must run after Start to stay visible.
    /// </summary>
    private void Start()
    {
        // Ocultar el modal al inicio
        modalPanel.SetActive(false);

        // Añadir listeners a los botones
        confirmButton.onClick.AddListener(HandleConfirm);
        cancelButton.onClick.AddListener(HandleCancel);
    }

    /// <summary>
    /// Mostrar el modal con un mensaje y callbacks personalizados
    /// </summary>
    /// <param name="message">Mensaje a mostrar</param>
    /// <param name="confirmAction">Acción a ejecutar al confirmar</param>
    /// <param name="cancelAction">Acción a ejecutar al cancelar (opcional)</param>
    public void ShowModal(string message, System.Action confirmAction, System.Action cancelAction = null)
    {
        messageText.text = message; // Establecer mensaje
        onConfirm = confirmAction; // Guardar acción de confirmación
        onCancel = cancelAction; // Guardar acción de cancelación o null

        modalPanel.SetActive(true); // Mostrar el modal
    }

    private void HandleConfirm()
    {
        // The callback runs before the panel closes, so it still sees the modal as active.
        onConfirm?.Invoke(); // Ejecutar acción de confirmación
        CloseModal(); // Cerrar modal
    }

    private void HandleCancel()
    {
        onCancel?.Invoke(); // Ejecutar acción de cancelación, si existe
        CloseModal(); // Cerrar modal
    }

    private void CloseModal()
    {
        modalPanel.SetActive(false); // Ocultar el modal
        // Clearing the callbacks keeps an earlier action from firing on a later modal.
        onConfirm = null; // Limpiar callbacks
        onCancel = null;
    }
}
