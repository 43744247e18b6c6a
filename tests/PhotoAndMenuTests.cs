/*
 * Tests the photo and menu jobs of GetData against PNG images the tests draw and store in the file
 * catalogue. Each test starts from a rebuilt database holding user ann mapped to employee E1.
 * Stored images are 100x120 single-colour PNGs, while each job's image output is checked by
 * decoding it, confirming it is a 50x60 PNG and sampling its centre pixel, so picking the wrong
 * stored file shows as a wrong colour. The menu test checks filtering and ordering, and that the
 * XML answer carries the same JSON text.
 */
using Newtonsoft.Json;
using SoldeVex.Mobile.Element;
using SoldeVex.SolreraES.Core.Application.Message;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static SoldeVex.Mobile.Tests.TestDatabase;

namespace SoldeVex.Mobile.Tests
{
    /// <summary>
    /// The photo jobs of GetData, on PNG files stored in SFILECATALOG, and the mobile menu job.
    /// </summary>
    public class PhotoAndMenuTests
    {
        /// <summary>
        /// One shared instance serves every test; isolation between tests comes only from the
        /// database reset in the constructor.
        /// </summary>
        private readonly GetData jobs = GetData.Instance;

        public PhotoAndMenuTests()
        {
            // xUnit builds a new class instance for each test, so this reset and the user mapping
            // that every job here looks up run before each test.
            Reset();
            Insert("SUSERGENERALDATA", new { UserName = "ann", EmployeeID = "E1" });
        }

        /// <summary>
        /// Stores a solid-colour PNG under the given catalogue Id and file name; the Id is what
        /// personal records point at, and the file name is what photo rows and parameters name.
        /// </summary>
        private static void StorePng(string id, string fileName, Color color)
        {
            // The stored size differs from the 50x60 the jobs return, so the size check in
            // Png50x60 shows that the jobs rescale rather than pass the stored bytes through.
            using (var bitmap = new Bitmap(100, 120))
            using (var stream = new MemoryStream())
            {
                // Fills the whole bitmap with one colour, so any pixel sampled after resizing
                // still shows which file was used.
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(color);
                bitmap.Save(stream, ImageFormat.Png);
                Insert("SFILECATALOG", new { Id = id, FileName = fileName, FileData = stream.ToArray() });
            }
        }

        /// <summary>
        /// The bytes are a 50x60 PNG; gives the colour of its middle.
        /// </summary>
        private static Color Png50x60(byte[] bytes)
        {
            // The first four bytes must be the start of the PNG signature, so output in another
            // format fails here before decoding.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes.Take(4));
            using (var bitmap = new Bitmap(new MemoryStream(bytes)))
            {
                Assert.Equal(new Size(50, 60), bitmap.Size);
                // (25, 30) is the centre of a 50x60 image, away from any edge effects of resizing.
                return bitmap.GetPixel(25, 30);
            }
        }

        [Fact]
        public void GetImageGivesTheFileOfTheCurrentPersonalRecordElseTheUserPhoto()
        {
            StorePng("7", "ann.png", Color.Red);
            // A personal record valid from Past to Future counts as current. Its FileID points at
            // catalogue row 7, and that row's file name wins over the name in SUSERPHOTO.
            Insert("PHRPA0001", new { EmployeeID = "E1", StartDate = Past, EndDate = Future, FileID = "7" });
            Insert("SUSERPHOTO", new { UserName = "ann", Photo = "ann-photo.png" });
            Assert.Equal("ann.png", jobs.GetImage("ann"));

            // Clearing FileID makes the job fall back to the photo name in SUSERPHOTO.
            Execute("UPDATE PHRPA0001 SET FileID = NULL", new Dictionary<string, object>());
            Assert.Equal("ann-photo.png", jobs.GetImage("ann"));
        }

        [Fact]
        public void GetImageFromByteArrayGivesThePhotoAsAPngDataUri()
        {
            StorePng("7", "ann.png", Color.Red);
            Insert("SUSERPHOTO", new { UserName = "ann", Photo = "ann.png" });

            string uri = jobs.GetImageFromByteArray("ann");

            Assert.StartsWith("data:image/png;base64,", uri);
            // 22 is the length of the "data:image/png;base64," prefix, so Substring leaves just
            // the Base64 payload.
            Assert.Equal(Color.Red.ToArgb(), Png50x60(Convert.FromBase64String(uri.Substring(22))).ToArgb());
        }

        [Fact]
        public void GetImageFromByteArrayGivesEmptyTextForAUserWithoutAPhoto()
        {
            // Only the user mapping exists and there is no SUSERPHOTO row, so the result is empty
            // text rather than null.
            Assert.Equal("", jobs.GetImageFromByteArray("ann"));
        }

        [Fact]
        public void GetImageArrayGivesThePhotoElseTheDefaultProfilePicture()
        {
            StorePng("7", "ann.png", Color.Red);
            StorePng("8", "default.png", Color.Blue);
            // MBLFOTOPROFILE names the catalogue file used for a user with no photo. bob has
            // neither a photo row nor a user mapping, so he gets the blue default.
            Insert("PCMEPGENPARAM", new { Parameter = "MBLFOTOPROFILE", Value1 = "default.png" });
            Insert("SUSERPHOTO", new { UserName = "ann", Photo = "ann.png" });

            Assert.Equal(Color.Red.ToArgb(), Png50x60(jobs.GetImageArray("ann")).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), Png50x60(jobs.GetImageArray("bob")).ToArgb());
        }

        [Fact]
        public void GetImageFromFileNameGivesTheStoredFileAt50x60()
        {
            StorePng("7", "a.png", Color.Red);
            StorePng("8", "b.png", Color.Green);

            Assert.Equal(Color.Green.ToArgb(), Png50x60(jobs.GetImageFromFileName("b.png")).ToArgb());
            // A name absent from the catalogue yields an empty array; Assert.Empty would fail on
            // null.
            Assert.Empty(jobs.GetImageFromFileName("missing.png"));
        }

        [Fact]
        public void GetMobileMenuGivesTheActiveMenusOfTheTypeAndLanguageAsJsonOrXml()
        {
            // Of the five rows only PAYSLIP and LEAVE match language EN, type ESS and Active "1".
            // OLD is inactive, CUTI has another language and TEAM has another type.
            Insert("SMENUMOBILE", new { MenuId = "PAYSLIP", Title = "Payslip", MenuType = "ESS", LangId = "EN", Sequence = 2, Active = "1" });
            Insert("SMENUMOBILE", new { MenuId = "LEAVE", Title = "Leave", MenuType = "ESS", LangId = "EN", Sequence = 1, Active = "1" });
            Insert("SMENUMOBILE", new { MenuId = "OLD", Title = "Old", MenuType = "ESS", LangId = "EN", Sequence = 0, Active = "0" });
            Insert("SMENUMOBILE", new { MenuId = "CUTI", Title = "Cuti", MenuType = "ESS", LangId = "ID", Sequence = 1, Active = "1" });
            Insert("SMENUMOBILE", new { MenuId = "TEAM", Title = "Team", MenuType = "MSS", LangId = "EN", Sequence = 1, Active = "1" });

            SolreraResult json = jobs.GetMobileMenu("EN", "ESS", "ann", "JSON");
            SolreraResult xml = jobs.GetMobileMenu("EN", "ESS", "ann", "XML");

            Assert.True(json.success);
            // For JSON the data is itself a JSON string literal holding the menu JSON, so it is
            // deserialised twice.
            string menuJson = JsonConvert.DeserializeObject<string>((string)json.data);
            var menu = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(menuJson);
            // Sequence 1 sorts before sequence 2, so LEAVE comes first although it was inserted
            // after PAYSLIP.
            Assert.Equal(new object[] { "LEAVE", "PAYSLIP" }, menu.Select(m => m["MenuId"]));
            // The XML answer's root element holds, as its text, the same JSON the JSON answer
            // carries.
            Assert.Equal(menuJson, XDocument.Parse((string)xml.data).Root.Value);
        }
    }
}
