/*
 * Builds a PDF with sharpPDF, one image per page, and writes it to a path the user picks.
 * CreatePDF must run first, because it creates the document and the page size that AddImage uses.
 * SavePDF drops the document after writing, so each export starts with a new CreatePDF.
 */
using UnityEngine;

public class ExportPDF
{
    string docName;
    sharpPDF.pdfDocument pdf;

    Vector2 pageSize;

    public void CreatePDF(string mapName, Vector2 paperSize, bool landscape)
    {
        docName = mapName;
        pdf = new sharpPDF.pdfDocument(docName, "Quavobex");
        // PDF units are 1/72 inch, so paper size is in inches, and landscape swaps the sides: 8.5
        // by 11 gives 792 by 612 points.
        pageSize = new Vector2(Mathf.CeilToInt(landscape ? paperSize.y * 72 : paperSize.x * 72 ), Mathf.CeilToInt(landscape ? paperSize.x * 72 : paperSize.y * 72 ));
    }

    public void AddImage(byte[] image, Vector2 imageSize, int DPI, float margin)
    {
        // The margin in inches sets the image offset, and the drawn size is pixels over DPI: 3000
        // pixels at 300 DPI draws 720 points wide.
        pdf.addPage((int)pageSize.y, (int)pageSize.x).newAddImage(image, Mathf.FloorToInt(72f * margin), Mathf.FloorToInt(72f * margin), (int)imageSize.x, (int)imageSize.y, (int)((imageSize.x / DPI) * 72), (int)((imageSize.y / DPI) * 72));

    }

    public string SavePDF()
    {
        if (docName.IndexOf('/') != -1 || docName.IndexOf('\\') != -1)
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(FilePathLocation.exportPath + docName)))
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FilePathLocation.exportPath + docName));

        try
        {
            // Open a browser to choose a place to save to
            string path = FilesManager.OpenSaveFileBrowser(docName, "pdf");

            // A cancelled browser gives null or empty, which is returned without writing. An
            // IOException is rethrown to the outer handler's already-open alert, and any other
            // failure returns null.
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    pdf.createPDF(path);
                    pdf = null;
                }
                catch (System.UnauthorizedAccessException)
                {
                    PromptManager.AlertPrompt("Your OS is not allowing your map to be saved to this location.\nTry saving to a different folder");
                    pdf = null;

                    return null;
                }
                catch (System.IO.IOException)
                {
                    pdf = null;
                    throw;
                }
                catch (System.Exception)
                {
                    pdf = null;
                    return null;
                }
            }

            return path;
        }
        catch (System.IO.IOException)
        {
            PromptManager.AlertPrompt("This PDF is already open\nPlease close it and try exporting again");
            return null;
        }
    }
}
