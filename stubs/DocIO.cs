// Stand-in for Syncfusion DocIO (Syncfusion.DocIO, Syncfusion.DocIO.DLS), which is not served here: the
// members that the Word export calls, kept as a small document model and written as a real .docx through
// DocumentFormat.OpenXml. Sizes are in points, as the callers give them.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO
{
    /// <summary>
    /// Only Docx exists here, while Syncfusion's FormatType also lists other formats such as Doc
    /// and Rtf.
    /// </summary>
    public enum FormatType
    {
        Docx
    }
}

namespace Syncfusion.DocIO.DLS
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }

    public class WordDocument : IDisposable
    {
        private readonly List<WSection> sections = new List<WSection>();

        public IWSection AddSection()
        {
            var section = new WSection();
            sections.Add(section);
            return section;
        }

        /// <summary>
        /// The formatType argument is ignored and a .docx package is always written, while
        /// Syncfusion's Save writes the format it is given.
        /// </summary>
        public void Save(Stream stream, FormatType formatType)
        {
            using (var package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                var body = new W.Body();
                foreach (var section in sections)
                {
                    foreach (var item in section.Items)
                    {
                        body.Append(item is WTable table ? table.ToOpenXml() : ((WParagraph)item).ToOpenXml());
                    }
                    body.Append(section.PageSetup.ToOpenXml());
                }
                package.AddMainDocumentPart().Document = new W.Document(body);
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Syncfusion's WordDocument.Dispose releases the
        /// document's resources.
        /// </summary>
        public void Dispose()
        {
        }

        internal static int Twips(float points)
        {
            return (int)Math.Round(points * 20);
        }
    }

    public interface IWSection
    {
        WPageSetup PageSetup { get; }
        IWTable AddTable();
        WParagraph AddParagraph();
    }

    internal class WSection : IWSection
    {
        internal readonly List<object> Items = new List<object>();

        public WPageSetup PageSetup { get; } = new WPageSetup();

        public IWTable AddTable()
        {
            var table = new WTable();
            Items.Add(table);
            return table;
        }

        public WParagraph AddParagraph()
        {
            var paragraph = new WParagraph();
            Items.Add(paragraph);
            return paragraph;
        }
    }

    /// <summary>
    /// An A4 page, so that the 760-point tables fit between 37-point margins in landscape.
    /// </summary>
    public class WPageSetup
    {
        public Spacing Margins { get; } = new Spacing();
        public PageOrientation Orientation { get; set; }

        internal W.SectionProperties ToOpenXml()
        {
            var landscape = Orientation == PageOrientation.Landscape;
            var margin = WordDocument.Twips(Margins.All);
            // The page size is fixed at A4 here, whereas Syncfusion's WPageSetup has a PageSize
            // that can be set.
            return new W.SectionProperties(
                new W.PageSize { Width = landscape ? 16838U : 11906U, Height = landscape ? 11906U : 16838U, Orient = landscape ? W.PageOrientationValues.Landscape : W.PageOrientationValues.Portrait },
                new W.PageMargin { Top = margin, Bottom = margin, Left = (uint)margin, Right = (uint)margin });
        }
    }

    public class Spacing
    {
        public float All { get; set; }
    }

    public interface IWTable
    {
        WTableCell this[int row, int column] { get; }
        TableFormat TableFormat { get; }
        void ResetCells(int rows, int columns);
        void AddRow();
        void ApplyVerticalMerge(int column, int startRow, int endRow);
    }

    public class TableFormat
    {
        public Spacing Paddings { get; } = new Spacing();
    }

    internal class WTable : IWTable
    {
        private readonly List<List<WTableCell>> rows = new List<List<WTableCell>>();

        public TableFormat TableFormat { get; } = new TableFormat();

        public WTableCell this[int row, int column] => rows[row][column];

        public void ResetCells(int rows, int columns)
        {
            this.rows.Clear();
            for (int r = 0; r < rows; r++)
            {
                this.rows.Add(Enumerable.Range(0, columns).Select(c => new WTableCell()).ToList());
            }
        }

        /// <summary>
        /// A new row has as many cells as the last one, with the same widths.
        /// </summary>
        public void AddRow()
        {
            rows.Add(rows.Last().Select(c => new WTableCell { Width = c.Width }).ToList());
        }

        public void ApplyVerticalMerge(int column, int startRow, int endRow)
        {
            for (int r = startRow; r <= endRow && endRow > startRow; r++)
            {
                rows[r][column].Merge = r == startRow ? W.MergedCellValues.Restart : W.MergedCellValues.Continue;
            }
        }

        internal W.Table ToOpenXml()
        {
            var padding = WordDocument.Twips(TableFormat.Paddings.All);
            W.BorderType Border<T>() where T : W.BorderType, new() => new T { Val = W.BorderValues.Single, Size = 4 };
            var table = new W.Table(new W.TableProperties(
                new W.TableBorders(Border<W.TopBorder>(), Border<W.LeftBorder>(), Border<W.BottomBorder>(), Border<W.RightBorder>(), Border<W.InsideHorizontalBorder>(), Border<W.InsideVerticalBorder>()),
                new W.TableLayout { Type = W.TableLayoutValues.Fixed },
                new W.TableCellMarginDefault(new W.TopMargin { Width = padding.ToString(), Type = W.TableWidthUnitValues.Dxa }, new W.TableCellLeftMargin { Width = (short)padding, Type = W.TableWidthValues.Dxa },
                    new W.BottomMargin { Width = padding.ToString(), Type = W.TableWidthUnitValues.Dxa }, new W.TableCellRightMargin { Width = (short)padding, Type = W.TableWidthValues.Dxa })));
            table.Append(new W.TableGrid(rows[0].Select(c => new W.GridColumn { Width = WordDocument.Twips(c.Width).ToString() })));
            foreach (var row in rows)
            {
                table.Append(new W.TableRow(row.Select(c => c.ToOpenXml())));
            }
            return table;
        }
    }

    public class WTextBody
    {
        private readonly List<WParagraph> paragraphs = new List<WParagraph>();

        public WParagraph LastParagraph => paragraphs.LastOrDefault();

        public WParagraph AddParagraph()
        {
            var paragraph = new WParagraph();
            paragraphs.Add(paragraph);
            return paragraph;
        }

        internal IEnumerable<W.Paragraph> ParagraphsToOpenXml()
        {
            return paragraphs.Any() ? paragraphs.Select(p => p.ToOpenXml()) : new[] { new W.Paragraph() };
        }
    }

    public class WTableCell : WTextBody
    {
        public float Width { get; set; }
        public CellFormat CellFormat { get; } = new CellFormat();
        internal W.MergedCellValues? Merge;

        internal W.TableCell ToOpenXml()
        {
            var properties = new W.TableCellProperties(new W.TableCellWidth { Width = WordDocument.Twips(Width).ToString(), Type = W.TableWidthUnitValues.Dxa });
            if (Merge != null)
            {
                properties.Append(new W.VerticalMerge { Val = Merge.Value });
            }
            var alignment = CellFormat.VerticalAlignment == VerticalAlignment.Middle ? W.TableVerticalAlignmentValues.Center : CellFormat.VerticalAlignment == VerticalAlignment.Bottom ? W.TableVerticalAlignmentValues.Bottom : W.TableVerticalAlignmentValues.Top;
            properties.Append(new W.TableCellVerticalAlignment { Val = alignment });
            var cell = new W.TableCell(properties);
            cell.Append(ParagraphsToOpenXml());
            return cell;
        }
    }

    public class CellFormat
    {
        public VerticalAlignment VerticalAlignment { get; set; }
    }

    public class WParagraph
    {
        private readonly List<WTextRange> ranges = new List<WTextRange>();

        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

        public IWTextRange AppendText(string text)
        {
            var range = new WTextRange { Text = text };
            ranges.Add(range);
            return range;
        }

        internal W.Paragraph ToOpenXml()
        {
            var justification = ParagraphFormat.HorizontalAlignment == HorizontalAlignment.Center ? W.JustificationValues.Center : ParagraphFormat.HorizontalAlignment == HorizontalAlignment.Right ? W.JustificationValues.Right : W.JustificationValues.Left;
            var paragraph = new W.Paragraph(new W.ParagraphProperties(new W.Justification { Val = justification }));
            paragraph.Append(ranges.Select(r => r.ToOpenXml()));
            return paragraph;
        }
    }

    public class ParagraphFormat
    {
        public HorizontalAlignment HorizontalAlignment { get; set; }
    }

    public interface IWTextRange
    {
        CharacterFormat CharacterFormat { get; }
    }

    internal class WTextRange : IWTextRange
    {
        public string Text;
        public CharacterFormat CharacterFormat { get; } = new CharacterFormat();

        /// <summary>
        /// A line break in the text becomes a break in the run.
        /// </summary>
        internal W.Run ToOpenXml()
        {
            var properties = new W.RunProperties();
            if (CharacterFormat.FontName != null)
            {
                properties.Append(new W.RunFonts { Ascii = CharacterFormat.FontName, HighAnsi = CharacterFormat.FontName, ComplexScript = CharacterFormat.FontName });
            }
            if (CharacterFormat.Bold)
            {
                properties.Append(new W.Bold());
            }
            if (CharacterFormat.FontSize > 0)
            {
                properties.Append(new W.FontSize { Val = ((int)Math.Round(CharacterFormat.FontSize * 2)).ToString() });
            }
            var run = new W.Run(properties);
            var lines = (Text ?? "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    run.Append(new W.Break());
                }
                run.Append(new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            return run;
        }
    }

    public class CharacterFormat
    {
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public bool Bold { get; set; }
    }
}
