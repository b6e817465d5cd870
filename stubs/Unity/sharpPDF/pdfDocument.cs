// Stand-in for the sharpPDF library (with the project's newAddImage): writes a PDF whose pages hold JPEG images.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace sharpPDF
{
    /// <summary>
    /// A PDF 1.4 file: one page per addPage, each drawing its images as JPEG XObjects
    /// (DCTDecode).
    /// </summary>
    public class pdfDocument
    {
        readonly string title;
        readonly string author;
        readonly List<pdfPage> pages = new List<pdfPage>();

        public pdfDocument(string title, string author)
        {
            this.title = title ?? "";
            this.author = author ?? "";
        }

        /// <summary>A new page, size in points (1/72 inch).</summary>
        public pdfPage addPage(int height, int width)
        {
            pdfPage page = new pdfPage(width, height);
            pages.Add(page);
            return page;
        }

        public void createPDF(string outputPath)
        {
            using (FileStream file = File.Create(outputPath))
            {
                Write(file);
            }
        }

        void Write(Stream output)
        {
            List<long> offsets = new List<long>();
            MemoryStream body = new MemoryStream();
            Ascii(body, "%PDF-1.4\n%\xE2\xE3\xCF\xD3\n");

            // Object numbers: 1 catalog, 2 page tree, 3 info, then per page: page, contents, images.
            int next = 4;
            List<int> pageIds = new List<int>();
            foreach (pdfPage p in pages)
            {
                pageIds.Add(next);
                next += 2 + p.images.Count;
            }

            Obj(body, offsets, 1, "<< /Type /Catalog /Pages 2 0 R >>");
            StringBuilder kids = new StringBuilder();
            foreach (int id in pageIds) kids.Append(id).Append(" 0 R ");
            Obj(body, offsets, 2, "<< /Type /Pages /Kids [ " + kids + "] /Count " + pages.Count + " >>");
            Obj(body, offsets, 3, "<< /Title " + Text(title) + " /Author " + Text(author) + " /Producer (sharpPDF stand-in) >>");

            for (int i = 0; i < pages.Count; i++)
            {
                pdfPage p = pages[i];
                int id = pageIds[i];
                StringBuilder xobjects = new StringBuilder();
                StringBuilder content = new StringBuilder();
                for (int j = 0; j < p.images.Count; j++)
                {
                    pdfImage img = p.images[j];
                    xobjects.Append("/Im").Append(j).Append(' ').Append(id + 2 + j).Append(" 0 R ");
                    content.Append("q ").Append(img.drawWidth).Append(" 0 0 ").Append(img.drawHeight).Append(' ')
                        .Append(img.x).Append(' ').Append(img.y).Append(" cm /Im").Append(j).Append(" Do Q\n");
                }
                Obj(body, offsets, id, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + p.width + " " + p.height + "] /Resources << /XObject << " + xobjects + ">> >> /Contents " + (id + 1) + " 0 R >>");
                byte[] stream = Encoding.ASCII.GetBytes(content.ToString());
                StreamObj(body, offsets, id + 1, "<< /Length " + stream.Length + " >>", stream);
                for (int j = 0; j < p.images.Count; j++)
                {
                    pdfImage img = p.images[j];
                    StreamObj(body, offsets, id + 2 + j, "<< /Type /XObject /Subtype /Image /Width " + img.pixelWidth + " /Height " + img.pixelHeight
                        + " /ColorSpace " + img.colorSpace + " /BitsPerComponent 8 /Filter /DCTDecode /Length " + img.jpeg.Length + " >>", img.jpeg);
                }
            }

            long xref = body.Length;
            StringBuilder table = new StringBuilder("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long o in offsets) table.Append(o.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            table.Append("trailer\n<< /Size ").Append(offsets.Count + 1).Append(" /Root 1 0 R /Info 3 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            Ascii(body, table.ToString());
            body.WriteTo(output);
        }

        static void Obj(MemoryStream s, List<long> offsets, int id, string dictionary)
        {
            Mark(s, offsets, id);
            Ascii(s, id + " 0 obj\n" + dictionary + "\nendobj\n");
        }

        static void StreamObj(MemoryStream s, List<long> offsets, int id, string dictionary, byte[] data)
        {
            Mark(s, offsets, id);
            Ascii(s, id + " 0 obj\n" + dictionary + "\nstream\n");
            s.Write(data, 0, data.Length);
            Ascii(s, "\nendstream\nendobj\n");
        }

        static void Mark(MemoryStream s, List<long> offsets, int id)
        {
            while (offsets.Count < id) offsets.Add(0);
            offsets[id - 1] = s.Length;
        }

        static void Ascii(Stream s, string text)
        {
            byte[] b = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        static string Text(string s)
        {
            return "(" + s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")";
        }
    }

    public class pdfPage
    {
        internal readonly int width;
        internal readonly int height;
        internal readonly List<pdfImage> images = new List<pdfImage>();

        internal pdfPage(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Project addition: draws a JPEG of pixelWidth x pixelHeight pixels at (x, y) points from
        /// the page's lower-left corner, drawWidth x drawHeight points large. Other data throws
        /// ArgumentException.
        /// </summary>
        public void newAddImage(byte[] jpeg, int x, int y, int pixelWidth, int pixelHeight, int drawWidth, int drawHeight)
        {
            images.Add(new pdfImage(jpeg, x, y, pixelWidth, pixelHeight, drawWidth, drawHeight));
        }
    }

    class pdfImage
    {
        internal readonly byte[] jpeg;
        internal readonly int x, y, pixelWidth, pixelHeight, drawWidth, drawHeight;
        internal readonly string colorSpace;

        internal pdfImage(byte[] jpeg, int x, int y, int pixelWidth, int pixelHeight, int drawWidth, int drawHeight)
        {
            if (jpeg == null || jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
            {
                throw new ArgumentException("sharpPDF: the image is not JPEG data");
            }
            this.jpeg = jpeg;
            this.x = x;
            this.y = y;
            this.pixelWidth = pixelWidth;
            this.pixelHeight = pixelHeight;
            this.drawWidth = drawWidth;
            this.drawHeight = drawHeight;
            colorSpace = Components(jpeg) == 1 ? "/DeviceGray" : Components(jpeg) == 4 ? "/DeviceCMYK" : "/DeviceRGB";
        }

        /// <summary>Colour components named in the JPEG's frame header (3 if none is found).</summary>
        static int Components(byte[] d)
        {
            int i = 2;
            while (i + 9 < d.Length && d[i] == 0xFF)
            {
                byte marker = d[i + 1];
                int length = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    return d[i + 9];
                }
                i += 2 + length;
            }
            return 3;
        }
    }
}
