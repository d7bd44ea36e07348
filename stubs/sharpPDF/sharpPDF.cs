// Stand-in di sharpPDF (la libreria che scrive i PDF): solo i membri che chiama PrintScreen, passando a PdfSharpCore.
// Coordinate di sharpPDF: punti dall'angolo in basso a sinistra della pagina, y verso l'alto; il testo sulla sua linea
// di base, un'immagine dal suo angolo in basso a sinistra (alla sua misura in pixel), una tabella dall'angolo in alto a sinistra.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using sharpPDF.Enumerators;

namespace sharpPDF
{
	public class pdfDocument
	{
		private readonly PdfDocument _documento = new PdfDocument();

		private readonly List<pdfPage> _pagine = new List<pdfPage>();

		static pdfDocument()
		{
			GlobalFontSettings.FontResolver = new DejaVuFontResolver();
		}

		public pdfDocument(string title, string author, bool flag)
		{
			_documento.Info.Title = title;
			_documento.Info.Author = author;
		}

		/// <summary>Aggiunge una pagina dell'altezza e della larghezza date (punti).</summary>
		public pdfPage addPage(int height, int width)
		{
			PdfPage pagina = _documento.AddPage();
			pagina.Height = XUnit.FromPoint(height);
			pagina.Width = XUnit.FromPoint(width);
			pdfPage p = new pdfPage(pagina, height);
			_pagine.Add(p);
			return p;
		}

		public void createPDF(string path)
		{
			foreach (pdfPage p in _pagine)
			{
				p.Chiudi();
			}
			_documento.Save(path);
		}
	}

	public class pdfPage
	{
		private readonly XGraphics _g;

		private readonly int _altezza;

		internal pdfPage(PdfPage pagina, int altezza)
		{
			_g = XGraphics.FromPdfPage(pagina);
			_altezza = altezza;
		}

		internal void Chiudi()
		{
			_g.Dispose();
		}

		public void addText(string text, int x, int y, predefinedFont font, int size, pdfColor color)
		{
			_g.DrawString(text, Font(font, size), new XSolidBrush(color.Colore), x, _altezza - y);
		}

		/// <summary>Carica il JPEG di un URL di file ("file://" + percorso) e lo disegna alla sua misura; il lavoro si fa quando si itera.</summary>
		public IEnumerator newAddImage(string url, int x, int y)
		{
			byte[] dati = File.ReadAllBytes(url.Substring("file://".Length));
			XImage img = XImage.FromStream(() => new MemoryStream(dati));
			_g.DrawImage(img, x, _altezza - y - img.PixelHeight, img.PixelWidth, img.PixelHeight);
			yield break;
		}

		public void addTable(pdfTable table, int x, int y)
		{
			double top = _altezza - y;
			top = DisegnaRiga(table, table.tableHeaderStyle, table.tableHeader.Colonne.ConvertAll(c => new pdfTableCell(c.Testo, c.Allineamento)), x, top);
			foreach (pdfTableRow riga in table.Righe)
			{
				top = DisegnaRiga(table, table.rowStyle, riga.Celle, x, top);
			}
		}

		private double DisegnaRiga(pdfTable table, pdfTableRowStyle stile, List<pdfTableCell> celle, double x, double top)
		{
			XFont font = Font(stile.Font, stile.Size);
			double h = stile.Size + 2 * table.cellpadding;
			XPen bordo = new XPen(table.borderColor.Colore, table.borderSize);
			for (int i = 0; i < celle.Count; i++)
			{
				double w = table.tableHeader.Colonne[i].Larghezza;
				XRect cella = new XRect(x, top, w, h);
				_g.DrawRectangle(bordo, new XSolidBrush(stile.Sfondo.Colore), cella);
				cella.Inflate(-table.cellpadding, 0);
				XStringFormat formato = celle[i].columnAlign == predefinedAlignment.csRight ? XStringFormats.CenterRight : XStringFormats.CenterLeft;
				_g.DrawString(celle[i].columnValue ?? "", font, new XSolidBrush(stile.Testo.Colore), cella, formato);
				x += w;
			}
			return top + h;
		}

		private static XFont Font(predefinedFont font, int size)
		{
			// Any font other than the two Helvetica values is drawn bold italic, and every face is
			// supplied through DejaVuFontResolver rather than a built-in Helvetica.
			XFontStyle stile = font == predefinedFont.csHelvetica ? XFontStyle.Regular : font == predefinedFont.csHelveticaBold ? XFontStyle.Bold : XFontStyle.BoldItalic;
			return new XFont("Helvetica", size, stile, new XPdfFontOptions(PdfFontEncoding.Unicode));
		}
	}

	public class pdfColor
	{
		internal readonly XColor Colore;

		public pdfColor(string hex)
		{
			int v = Convert.ToInt32(hex, 16);
			Colore = XColor.FromArgb((v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
		}

		public pdfColor(predefinedColor color)
		{
			Colore = color == predefinedColor.csWhite ? XColors.White : XColors.Black;
		}
	}

	public class pdfTable
	{
		public int borderSize;

		public pdfColor borderColor;

		public int cellpadding;

		public readonly pdfTableHeader tableHeader = new pdfTableHeader();

		public pdfTableRowStyle tableHeaderStyle;

		public pdfTableRowStyle rowStyle;

		internal readonly List<pdfTableRow> Righe = new List<pdfTableRow>();

		/// <summary>Una riga con una cella vuota per colonna dell'intestazione, allineata come la sua colonna.</summary>
		public pdfTableRow createRow()
		{
			return new pdfTableRow(tableHeader.Colonne.ConvertAll(c => new pdfTableCell("", c.Allineamento)));
		}

		public void addRow(pdfTableRow row)
		{
			Righe.Add(row);
		}
	}

	public class pdfTableHeader
	{
		internal readonly List<pdfTableColumn> Colonne = new List<pdfTableColumn>();

		public void addColumn(pdfTableColumn column)
		{
			Colonne.Add(column);
		}
	}

	public class pdfTableColumn
	{
		internal readonly string Testo;

		internal readonly predefinedAlignment Allineamento;

		internal readonly int Larghezza;

		public pdfTableColumn(string text, predefinedAlignment align, int width)
		{
			Testo = text;
			Allineamento = align;
			Larghezza = width;
		}
	}

	public class pdfTableRow
	{
		internal readonly List<pdfTableCell> Celle;

		internal pdfTableRow(List<pdfTableCell> celle)
		{
			Celle = celle;
		}

		public pdfTableCell this[int index] => Celle[index];
	}

	public class pdfTableCell
	{
		public string columnValue;

		public predefinedAlignment columnAlign;

		internal pdfTableCell(string value, predefinedAlignment align)
		{
			columnValue = value;
			columnAlign = align;
		}
	}

	public class pdfTableRowStyle
	{
		internal readonly predefinedFont Font;

		internal readonly int Size;

		internal readonly pdfColor Testo;

		internal readonly pdfColor Sfondo;

		public pdfTableRowStyle(predefinedFont font, int size, pdfColor text, pdfColor background)
		{
			Font = font;
			Size = size;
			Testo = text;
			Sfondo = background;
		}
	}

	/// <summary>Dà a PdfSharpCore i caratteri DejaVu Sans (fonts-dejavu-core) al posto degli Helvetica.</summary>
	internal class DejaVuFontResolver : IFontResolver
	{
		public string DefaultFontName => "Helvetica";

		public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
		{
			// Maps any family to DejaVu Sans by style: bold and italic gives
			// DejaVuSans-BoldOblique, italic alone DejaVuSans-Oblique, neither plain DejaVuSans.
			return new FontResolverInfo("DejaVuSans" + (isBold ? "-Bold" : "") + (isItalic ? (isBold ? "Oblique" : "-Oblique") : ""));
		}

		public byte[] GetFont(string faceName)
		{
			// Takes the first matching .ttf anywhere under /usr/share/fonts; with none found the
			// index throws.
			return File.ReadAllBytes(Directory.GetFiles("/usr/share/fonts", faceName + ".ttf", SearchOption.AllDirectories)[0]);
		}
	}
}
