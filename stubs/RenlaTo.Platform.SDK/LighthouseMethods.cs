// Stand-ins for the hosted Lighthouse functions: no served package does this work here, so each
// computes a plain answer from its input. Images: the region is the bounding box of the pixels that
// differ from the image's corner colour; the description names the size and the nearest named
// colour. Text: small word lists, label words counted in the text, the leading sentence(s).
// Geocoding: the known places in the server's records. QR codes are real, made with QRCoder.
// MICR: no OCR can be had, so the file's text is read as the recognised MICR line.
using QRCoder;
using RenlaTo.Platform.SDK.Model.General.Auth;
using RenlaTo.Platform.SDK.Model.Lighthouse;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RenlaTo.Platform.SDK.HelperMethods.Lighthouse.Functions
{
    public static class ImageAndObjectRecognitionMethods
    {
        public static FacesResponse DetectFaces(UserInfo userInfo, string filePath, string directoryPath) =>
            new FacesResponse { Coordinates = MarkRegion(filePath, directoryPath, "_faces", false) };

        public static FacesResponse RedactFaces(UserInfo userInfo, string filePath, string directoryPath) =>
            new FacesResponse { Coordinates = MarkRegion(filePath, directoryPath, "_redacted", true) };

        public static FunctionResponse<List<DetectedObject>> DetectObjects(UserInfo userInfo, string filePath, string directoryPath)
        {
            var boxes = MarkRegion(filePath, directoryPath, "_objects", false);
            using (var image = new Bitmap(filePath))
                return new FunctionResponse<List<DetectedObject>>
                {
                    Result = boxes.Select(b => new DetectedObject { Label = NearestColourName(AverageColour(image, b)) + " object", Score = 1, Box = b }).ToList()
                };
        }

        /// <summary>Each label that names a colour scores by how near the image's average colour is to it; others score 0.</summary>
        public static FunctionResponse<Dictionary<string, double>> ClassifyObjectsInImage(UserInfo userInfo, string labels, string filePath)
        {
            using (var image = new Bitmap(filePath))
            {
                var average = AverageColour(image, null);
                return new FunctionResponse<Dictionary<string, double>>
                {
                    Result = labels.Split(',').ToDictionary(label => label, label =>
                    {
                        var colour = Color.FromName(label.Trim());
                        return colour.IsKnownColor ? Math.Round(1 - Distance(colour, average) / Distance(Color.Black, Color.White), 3) : 0;
                    })
                };
            }
        }

        public static string DescribeImage(UserInfo userInfo, string filePath)
        {
            using (var image = new Bitmap(filePath))
                return $"A {image.Width}x{image.Height} image, mostly {NearestColourName(AverageColour(image, null)).ToLowerInvariant()}.";
        }

        private static List<BoundingBox> MarkRegion(string filePath, string directoryPath, string suffix, bool fill)
        {
            using (var image = new Bitmap(filePath))
            {
                var corner = image.GetPixel(0, 0);
                int left = image.Width, top = image.Height, right = -1, bottom = -1;
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        if (Distance(image.GetPixel(x, y), corner) > 30)
                        {
                            left = Math.Min(left, x); top = Math.Min(top, y);
                            right = Math.Max(right, x); bottom = Math.Max(bottom, y);
                        }
                var boxes = new List<BoundingBox>();
                if (right >= 0)
                    boxes.Add(new BoundingBox { X = left, Y = top, Width = right - left + 1, Height = bottom - top + 1 });
                using (var copy = new Bitmap(image))
                {
                    using (var graphics = Graphics.FromImage(copy))
                        foreach (var b in boxes)
                            if (fill)
                                graphics.FillRectangle(Brushes.Black, b.X, b.Y, b.Width, b.Height);
                            else
                                graphics.DrawRectangle(Pens.Red, b.X, b.Y, b.Width - 1, b.Height - 1);
                    copy.Save(Path.Combine(directoryPath, Path.GetFileNameWithoutExtension(filePath) + suffix + ".png"), ImageFormat.Png);
                }
                return boxes;
            }
        }

        private static Color AverageColour(Bitmap image, BoundingBox box)
        {
            box = box ?? new BoundingBox { Width = image.Width, Height = image.Height };
            long r = 0, g = 0, b = 0;
            for (int y = box.Y; y < box.Y + box.Height; y++)
                for (int x = box.X; x < box.X + box.Width; x++)
                {
                    var pixel = image.GetPixel(x, y);
                    r += pixel.R; g += pixel.G; b += pixel.B;
                }
            long count = (long)box.Width * box.Height;
            return Color.FromArgb((int)(r / count), (int)(g / count), (int)(b / count));
        }

        private static string NearestColourName(Color colour) =>
            Enum.GetValues(typeof(KnownColor)).Cast<KnownColor>().Select(Color.FromKnownColor)
                .Where(c => !c.IsSystemColor && c.A == 255).OrderBy(c => Distance(c, colour)).First().Name;

        private static double Distance(Color a, Color b) =>
            Math.Sqrt(Math.Pow(a.R - b.R, 2) + Math.Pow(a.G - b.G, 2) + Math.Pow(a.B - b.B, 2));
    }

    public static class NaturalLanguageMethods
    {
        private static readonly Dictionary<string, string[]> Sentiments = new Dictionary<string, string[]>
        {
            ["positive"] = new[] { "good", "great", "happy", "love", "excellent", "wonderful", "nice", "best", "like", "fantastic" },
            ["negative"] = new[] { "bad", "terrible", "sad", "hate", "awful", "worst", "poor", "angry", "horrible", "dislike" }
        };

        private static readonly Dictionary<string, string[]> Emotions = new Dictionary<string, string[]>
        {
            ["joy"] = new[] { "happy", "joy", "love", "glad", "delighted", "great" },
            ["anger"] = new[] { "angry", "furious", "hate", "mad", "annoyed" },
            ["sadness"] = new[] { "sad", "unhappy", "cry", "sorrow", "miserable" },
            ["fear"] = new[] { "afraid", "scared", "fear", "worried", "terrified" },
            ["surprise"] = new[] { "surprised", "amazed", "astonished", "unexpected" }
        };

        public static FunctionResponse<LabelScore> AnalyzeSentiments(UserInfo userInfo, string text) =>
            new FunctionResponse<LabelScore> { Result = Strongest(text, Sentiments, "neutral") };

        public static LabelScore AnalyzeEmotion(UserInfo userInfo, string text) => Strongest(text, Emotions, "neutral");

        /// <summary>Each label scores by the share of the label words found in the text that are its own words.</summary>
        public static FunctionResponse<Dictionary<string, double>> ClassifyText(UserInfo userInfo, string text, string labels) =>
            new FunctionResponse<Dictionary<string, double>> { Result = Scores(text, labels.Split(',').ToDictionary(l => l, l => Words(l).ToArray())) };

        /// <summary>The leading third of the sentences, at least one.</summary>
        public static string SummarizeText(UserInfo userInfo, string text)
        {
            var sentences = Regex.Split(text.Trim(), @"(?<=[.!?])\s+");
            return string.Join(" ", sentences.Take(Math.Max(1, sentences.Length / 3)));
        }

        private static LabelScore Strongest(string text, Dictionary<string, string[]> lists, string none)
        {
            var best = Scores(text, lists).OrderByDescending(s => s.Value).First();
            return best.Value > 0 ? new LabelScore { Label = best.Key, Score = best.Value } : new LabelScore { Label = none, Score = 1 };
        }

        private static Dictionary<string, double> Scores(string text, Dictionary<string, string[]> lists)
        {
            var words = Words(text).ToList();
            var counts = lists.ToDictionary(l => l.Key, l => words.Count(l.Value.Contains));
            var total = counts.Values.Sum();
            return counts.ToDictionary(c => c.Key, c => total == 0 ? 0 : Math.Round((double)c.Value / total, 3));
        }

        private static IEnumerable<string> Words(string text) =>
            Regex.Matches(text ?? "", @"[\p{L}']+").Cast<Match>().Select(m => m.Value.ToLowerInvariant());
    }

    public static class MapsAndGeographyMethods
    {
        public static GeoCoordinates GetCoordinatesFromAddress(UserInfo userInfo, string address)
        {
            var place = ServerRecords.Read(userInfo, r => r.Places.FirstOrDefault(p => string.Equals(p.Address, address?.Trim(), StringComparison.OrdinalIgnoreCase)));
            return place == null ? null : new GeoCoordinates { Lat = place.Lat.ToString(CultureInfo.InvariantCulture), Lng = place.Lng.ToString(CultureInfo.InvariantCulture) };
        }

        /// <summary>The address of the nearest known place.</summary>
        public static string GetAddressFromCoordinates(UserInfo userInfo, string latitude, string longitude)
        {
            double lat = double.Parse(latitude, CultureInfo.InvariantCulture), lng = double.Parse(longitude, CultureInfo.InvariantCulture);
            return ServerRecords.Read(userInfo, r => r.Places.OrderBy(p => Math.Pow(p.Lat - lat, 2) + Math.Pow(p.Lng - lng, 2)).FirstOrDefault()?.Address);
        }
    }

    public static class CodesAndMarksMethods
    {
        /// <summary>Writes QRCode.png, a QR code of the data, into the folder.</summary>
        public static void CreateQRCode(UserInfo userInfo, string data, string directory)
        {
            using (var generator = new QRCodeGenerator())
            using (var code = generator.CreateQrCode(data, QRCodeGenerator.ECCLevel.Q))
                File.WriteAllBytes(Path.Combine(directory, "QRCode.png"), new PngByteQRCode(code).GetGraphic(10));
        }

        /// <summary>Splits a MICR line such as "⑆021000021⑆ 123456789⑈ 1001" into its numbers.</summary>
        public static FunctionResponse<MicrLine> ReadMICR(UserInfo userInfo, string filePath)
        {
            var line = File.ReadAllText(filePath);
            string Find(string pattern) => Regex.Match(line, pattern).Groups[1].Value.Replace(" ", "");
            return new FunctionResponse<MicrLine>
            {
                Result = new MicrLine
                {
                    Routing_Number = Find(@"⑆\s*(\d+)\s*⑆"),
                    Account_Number = Find(@"([\d ]*\d)\s*⑈"),
                    Check_Number = Find(@"⑈\s*(\d+)")
                }
            };
        }
    }
}
