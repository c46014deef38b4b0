// Stand-in for the Google.Cloud.Vision.V1 client, which NuGet does not serve here, and for
// the Vision cloud service, which cannot be reached: the OCR is done on this machine by
// Debian's tesseract (tesseract-ocr, tesseract-ocr-eng). Only the members Form1 calls.
// It needs no credentials file.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Google.Cloud.Vision.V1
{
    public sealed class Image
    {
        internal byte[] Content;

        public static Image FromFile(string path)
        {
            return new Image { Content = File.ReadAllBytes(path) };
        }

        public static Image FromBytes(byte[] bytes)
        {
            return new Image { Content = bytes };
        }
    }

    public sealed class EntityAnnotation
    {
        public string Description { get; set; }
    }

    public sealed class TextAnnotation
    {
        public List<Page> Pages { get; } = new List<Page>();
    }

    public sealed class Page
    {
        public List<Block> Blocks { get; } = new List<Block>();
    }

    public sealed class Block
    {
        public List<Paragraph> Paragraphs { get; } = new List<Paragraph>();
    }

    public sealed class Paragraph
    {
        public List<Word> Words { get; } = new List<Word>();
    }

    public sealed class Word
    {
        public List<Symbol> Symbols { get; } = new List<Symbol>();
    }

    public sealed class Symbol
    {
        public string Text { get; set; }
    }

    public sealed class ImageAnnotatorClient
    {
        // One recognised word of tesseract's TSV output, with the block, paragraph and line it stands in.
        private sealed class TsvWord
        {
            public string Block;
            public string Paragraph;
            public string Line;
            public string Text;
        }

        public static ImageAnnotatorClient Create()
        {
            return new ImageAnnotatorClient();
        }

        // As the service does: the whole text first, then one annotation for each word.
        public IReadOnlyList<EntityAnnotation> DetectText(Image image)
        {
            List<TsvWord> words = Recognize(image);
            List<EntityAnnotation> annotations = new List<EntityAnnotation>();
            if (words.Count == 0)
            {
                return annotations;
            }
            string text = string.Join("\n", words.GroupBy(w => w.Block + "." + w.Paragraph + "." + w.Line)
                .Select(line => string.Join(" ", line.Select(w => w.Text))));
            annotations.Add(new EntityAnnotation { Description = text + "\n" });
            annotations.AddRange(words.Select(w => new EntityAnnotation { Description = w.Text }));
            return annotations;
        }

        // One page holding tesseract's blocks, paragraphs and words; null where no text is found.
        public TextAnnotation DetectDocumentText(Image image)
        {
            List<TsvWord> words = Recognize(image);
            if (words.Count == 0)
            {
                return null;
            }
            Page page = new Page();
            foreach (IGrouping<string, TsvWord> blockWords in words.GroupBy(w => w.Block))
            {
                Block block = new Block();
                foreach (IGrouping<string, TsvWord> paragraphWords in blockWords.GroupBy(w => w.Paragraph))
                {
                    Paragraph paragraph = new Paragraph();
                    foreach (TsvWord tsvWord in paragraphWords)
                    {
                        Word word = new Word();
                        word.Symbols.AddRange(tsvWord.Text.Select(c => new Symbol { Text = c.ToString() }));
                        paragraph.Words.Add(word);
                    }
                    block.Paragraphs.Add(paragraph);
                }
                page.Blocks.Add(block);
            }
            TextAnnotation annotation = new TextAnnotation();
            annotation.Pages.Add(page);
            return annotation;
        }

        private static List<TsvWord> Recognize(Image image)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, image.Content);
                ProcessStartInfo start = new ProcessStartInfo("tesseract", "\"" + path + "\" stdout tsv")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                using (Process tesseract = Process.Start(start))
                {
                    string tsv = tesseract.StandardOutput.ReadToEnd();
                    tesseract.WaitForExit();
                    // level page block paragraph line word left top width height conf text; level 5 is a word
                    return tsv.Split('\n').Select(row => row.TrimEnd('\r').Split('\t'))
                        .Where(cells => cells.Length == 12 && cells[0] == "5" && cells[11].Trim().Length > 0)
                        .Select(cells => new TsvWord { Block = cells[2], Paragraph = cells[3], Line = cells[4], Text = cells[11].Trim() })
                        .ToList();
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
