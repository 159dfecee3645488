using System;
using System.Windows.Forms;
using ChartFX.WinForms;


namespace MEKMService
{
    public partial class frmDummy : Form
    {
        public readonly string Filename;
        public frmDummy(string filename)
        {
            InitializeComponent();

            OverlappingBars();
            Filename = filename;
            chart1.ExportImageSize = new System.Drawing.Size(this.chart1.Width, this.chart1.Height);
            if (System.IO.File.Exists(filename))
            {
                System.IO.File.Delete(filename);
            }
            if (filename.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) || filename.EndsWith(".png",StringComparison.InvariantCultureIgnoreCase))
            {
                // jpeg places black scaling bar, so first create bmp and then convert to jpeg!
                string temp = System.IO.Path.GetTempFileName() + ".bmp";
                try
                {
                    chart1.Export(ChartFX.WinForms.FileFormat.Bmp, temp);
                    using (System.Drawing.Image img = new System.Drawing.Bitmap(temp))
                    {
                        if (filename.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                        {
                            img.Save(filename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            img.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                }
                finally
                {
                    try
                    {
                        if (System.IO.File.Exists(temp)) System.IO.File.Delete(temp);
                    }
                    catch
                    {}

                }
            }
            else
            {
                chart1.Export(ChartFX.WinForms.FileFormat.Bmp, filename);
            }
        }

        // Bars overlapping each other
        private void OverlappingBars()
        {
            PopulateCarProduction(this.chart1);
            chart1.Titles.Add(new TitleDockable("Wine Sales by Month"));
            chart1.AxisY.LabelsFormat.Format = AxisFormat.Percentage;
            chart1.AllSeries.Horizontal = true;
            chart1.AxisX.AutoScroll = true;

            chart1.Gallery = ChartFX.WinForms.Gallery.Bar;
            ChartFX.WinForms.Galleries.Bar gal = (ChartFX.WinForms.Galleries.Bar)chart1.GalleryAttributes;
            gal.Overlap = true;
            gal.Template = ChartFX.WinForms.Galleries.VectorBarTemplate.TorqueBarInv;	// Legends will show different colors

            chart1.Series[0].Volume = 20;	// z-order positioning
            chart1.Series[1].Volume = 50;
            chart1.Series[2].Volume = 80;
        }

        public void PopulateCarProduction(Chart chart1)
        {
        }
    }
}
