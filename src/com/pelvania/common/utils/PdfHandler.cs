using System.Collections;
using System.IO;
using com.pelvania.common.server;
using UnityEngine;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// Keeps the projects' marker PDFs in step with their projects.
    /// </summary>
    public class PdfHandler : Singleton<PdfHandler>
    {
        /// <summary>
        /// Deletes the project's "<name><id>_markers.pdf" in Utils.pdf_path ("New Project" for an
        /// empty name, as PMainHandler names it); one that cannot be deleted is queued in
        /// PPrefs_pdfsToDelete as PMainHandler queues it.
        /// </summary>
        public IEnumerator DeletePdf(Project _project)
        {
            string name = string.IsNullOrEmpty(_project.name) ? "New Project" : _project.name;
            string pdfFile = Utils.pdf_path + name + _project.id.ToString() + "_markers.pdf";
            if (File.Exists(pdfFile))
            {
                try
                {
                    File.Delete(pdfFile);
                }
                catch (System.Exception _error)
                {
                    Debug.LogError(_error.Message);
                    PlayerPrefs.SetString(Prefs.PPrefs_pdfsToDelete, PlayerPrefs.GetString(Prefs.PPrefs_pdfsToDelete) + $"{pdfFile};;");
                }
            }
            yield break;
        }
    }
}
