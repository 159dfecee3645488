using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace MEKMService.Tests
{
    public class FrmDummyTests
    {
        [Fact]
        public void ExportsTheChartAsPngAndBmp()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (ImageFormat format in new[] { ImageFormat.Png, ImageFormat.Bmp })
            {
                string file = path + "." + format.ToString().ToLowerInvariant();
                new frmDummy(file).Dispose();
                using (Image image = Image.FromFile(file))
                {
                    Assert.Equal(format, image.RawFormat);
                    Assert.Equal(new Size(800, 450), image.Size);
                }
                File.Delete(file);
            }
        }
    }
}
