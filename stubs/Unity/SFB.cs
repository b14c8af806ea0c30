// Stand-in for the UnityStandaloneFileBrowser plug-in (SFB).
using System;

namespace SFB
{
    /// <summary>
    /// Shows no dialog and ignores every argument, unlike the plug-in.
    /// </summary>
    public class StandaloneFileBrowser
    {
        // El diálogo lo "responde" la variable de entorno; vacío = cancelado.
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
            => Environment.GetEnvironmentVariable("SFB_SAVE_PATH") ?? "";
    }
}
