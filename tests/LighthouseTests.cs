/*
 * Runs the Lighthouse AI, geography and code commands on fixed inputs and compares their output
 * variables with exact expected values. The constructor draws a 60x40 white image with a red 20x15
 * rectangle at (10, 5), stores a three-sentence text, and adds one known place. Commands name
 * their inputs either by variable (vImage) or by quoted literal ("\"INV-1001\"").
 */
using Newtonsoft.Json.Linq;
using RenlaTo.Commands.Platform.Lighthouse.Functions.AI.ImageAndObjectRecognition;
using RenlaTo.Commands.Platform.Lighthouse.Functions.AI.NaturalLanguage;
using RenlaTo.Commands.Platform.Lighthouse.Functions.MapsAndGeography;
using RenlaTo.Commands.Platform.Lighthouse.Functions.OCR.CodesAndMarks;
using RenlaTo.Platform.SDK.Model.Lighthouse;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Xunit;

namespace RenlaTo.Commands.Platform.Tests
{
    public class LighthouseTests : TestServer
    {
        private const string Text = "I love this wonderful product. The delivery was bad. Support was great and I am happy.";

        /// <summary>
        /// The base constructor runs first, so Folder and Engine are ready here. xUnit builds a new
        /// instance for each test, so each test gets a fresh image, fresh variables and a fresh
        /// place record.
        /// </summary>
        public LighthouseTests()
        {
            var image = new Bitmap(60, 40);
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                graphics.FillRectangle(Brushes.Red, 10, 5, 20, 15);
            }
            Directory.CreateDirectory(Folder);
            image.Save(Path.Combine(Folder, "photo.png"));
            Engine.Variables["vImage"] = Path.Combine(Folder, "photo.png");
            Engine.Variables["vFolder"] = Folder;
            Engine.Variables["vText"] = Text;
            // Both geography tests rely on this single place: one looks up its exact address, and
            // the other asks for the place nearest a point.
            Records(r => r.Places.Add(new Place { Address = "Eiffel Tower, Paris", Lat = 48.8584, Lng = 2.2945 }));
        }

        /// <summary>
        /// These are the bounds of the red rectangle drawn in the constructor. Both face commands
        /// must report exactly this region as a compact JSON array.
        /// </summary>
        private const string Box = "[{\"X\":10,\"Y\":5,\"Width\":20,\"Height\":15}]";

        [Fact]
        public void FaceDetectionGivesTheCoordinatesAndWritesAMarkedImage()
        {
            Assert.Equal(Box, Run(new FaceDetectionCommand { v_FilePath = "vImage", v_DirectoryPath = "vFolder", v_OutputUserVariableName = "vOut" }, "vOut"));
            Assert.True(File.Exists(Path.Combine(Folder, "photo_faces.png")));
        }

        [Fact]
        public void FaceRedactionGivesTheCoordinatesAndWritesAFilledImage()
        {
            Assert.Equal(Box, Run(new FaceRedactionCommand { v_FilePath = "vImage", v_DirectoryPath = "vFolder", v_OutputUserVariableName = "vOut" }, "vOut"));
            // Pixel (20, 10) lies inside the rectangle, which spans x 10 to 29 and y 5 to 19, so
            // black there shows the region was filled.
            using (var redacted = new Bitmap(Path.Combine(Folder, "photo_redacted.png")))
                Assert.Equal(Color.Black.ToArgb(), redacted.GetPixel(20, 10).ToArgb());
        }

        [Fact]
        public void ObjectDetectionGivesTheResultAsJson()
        {
            var result = JArray.Parse((string)Run(new ObjectDetectionCommand { v_FilePath = "vImage", v_DirectoryPath = "vFolder", v_OutputUserVariableName = "vOut" }, "vOut"));
            Assert.Equal("Red object", (string)result[0]["Label"]);
            Assert.True(File.Exists(Path.Combine(Folder, "photo_objects.png")));
        }

        [Fact]
        public void ImageClassificationScoresEachLabelOfAList()
        {
            Engine.Variables["vLabels"] = new List<string> { "red", "blue" };
            var result = JObject.Parse((string)Run(new ImageClassificationCommand { v_FilePath = "vImage", v_Labels = "vLabels", v_OutputUserVariableName = "vOut" }, "vOut"));
            // The only colour besides white is red, so "red" must outscore "blue".
            Assert.True((double)result["red"] > (double)result["blue"]);
        }

        [Fact]
        public void ImageDescriptionDescribesTheImage()
        {
            // The description must match this text exactly, including the image's 60x40 size.
            Assert.Equal("A 60x40 image, mostly mistyrose.", Run(new ImageDescriptionCommand { v_FilePath = "vImage", v_OutputUserVariableName = "vOut" }, "vOut"));
        }

        [Fact]
        public void SentimentAnalysisGivesTheResultAsJson()
        {
            // The JSON is compared as a string, so property order and the number format of the
            // score both matter.
            Assert.Equal("{\"Label\":\"positive\",\"Score\":0.8}", Run(new SentimentAnalysisCommand { v_Text = "vText", v_OutputUserVariableName = "vOut" }, "vOut"));
        }

        [Fact]
        public void EmotionAnalysisGivesALabelAndAScore()
        {
            Run(new EmotionAnalysisCommand { v_Text = "vText", v_OutputUserVariableName = "vLabel", v_OutputUserVariableName1 = "vScore" });
            Assert.Equal("joy", Engine.Variables["vLabel"]);
            // The score is compared as the double 1.0, so the variable must hold a number and not
            // a string.
            Assert.Equal(1.0, Engine.Variables["vScore"]);
        }

        [Fact]
        public void TextClassificationJoinsTheLabelsWithCommas()
        {
            Engine.Variables["vLabels"] = new List<string> { "delivery", "support" };
            var fromList = Run(new TextClassificationCommand { v_Text = "vText", v_Labels = "vLabels", v_OutputUserVariableName = "vOut" }, "vOut");
            var fromText = Run(new TextClassificationCommand { v_Text = "vText", v_Labels = "\"delivery, support\"", v_OutputUserVariableName = "vOut" }, "vOut");
            // Each label scores 0.5. The list variable and the comma-separated literal, which has
            // a space after the comma, must give the same JSON.
            Assert.Equal("{\"delivery\":0.5,\"support\":0.5}", fromList);
            Assert.Equal(fromList, fromText);
        }

        [Fact]
        public void TextSummarizerGivesTheLeadingSentence()
        {
            // The summary expected is the first sentence of Text, with its full stop.
            Assert.Equal("I love this wonderful product.", Run(new TextSummarizerCommand { v_LongText = "vText", v_OutputUserVariableName = "vOut" }, "vOut"));
        }

        [Fact]
        public void GeoCoordinatesForAKnownAddressAndNullsForAnUnknownOne()
        {
            var command = new GetGeoCoordinatesforAddressCommand { v_Address = "\"Eiffel Tower, Paris\"", v_OutputUserVariableName = "vLat", v_OutputUserVariableName1 = "vLng" };
            Run(command);
            // The coordinates come back as strings. An unknown address then sets both variables to
            // null instead of throwing, which replaces the earlier values.
            Assert.Equal(new object[] { "48.8584", "2.2945" }, new[] { Engine.Variables["vLat"], Engine.Variables["vLng"] });

            command.v_Address = "\"Nowhere\"";
            Run(command);
            Assert.Equal(new object[] { null, null }, new[] { Engine.Variables["vLat"], Engine.Variables["vLng"] });
        }

        [Fact]
        public void AddressFromGeoCoordinatesGivesTheNearestKnownPlace()
        {
            // The point 48.86, 2.29 is near but not equal to the stored coordinates, so the
            // command must pick the closest known place rather than need an exact match.
            Assert.Equal("Eiffel Tower, Paris", Run(new GetAddressFromGeoCoordinatesCommand { v_Latitude = "\"48.86\"", v_Longitude = "\"2.29\"", v_OutputUserVariableName = "vOut" }, "vOut"));
        }

        [Fact]
        public void GenerateQRCodeWritesACodeThatReadsBackAsTheData()
        {
            // v_FilePath is given a folder, and the code is expected in it as QRCode.png. ZXing
            // then decodes that image back to the data.
            Run(new GenerateQRCodeCommand { v_Data = "\"INV-1001\"", v_FilePath = "vFolder" });
            using (var code = new Bitmap(Path.Combine(Folder, "QRCode.png")))
                Assert.Equal("INV-1001", new ZXing.BarcodeReader().Decode(code).Text);
        }

        [Fact]
        public void MICRReaderSplitsTheLine()
        {
            // The routing number sits between the two transit symbols, the account number ends at
            // the on-us symbol, and the check number follows it.
            Engine.Variables["vFile"] = NewFile("micr.txt", "⑆021000021⑆ 123456789⑈ 1001");
            Run(new MICRReaderCommand { v_FilePath = "vFile", v_OutputUserVariableName = "vAccount", v_OutputUserVariableName1 = "vCheck", v_OutputUserVariableName2 = "vRouting" });
            Assert.Equal(new object[] { "123456789", "1001", "021000021" }, new[] { Engine.Variables["vAccount"], Engine.Variables["vCheck"], Engine.Variables["vRouting"] });
        }
    }
}
