/*
 * Draws fixed sample data as overlapping horizontal bars and, during construction, exports the
 * chart to the given file. PNG and JPEG targets go through a temporary BMP that is then converted,
 * while any other name receives BMP data whatever its extension.
 */
using System;
using System.Windows.Forms;
using ChartFX.WinForms;


namespace MEKMService
{
    public partial class frmDummy : Form
    {
        /// <summary>
        /// Target path as passed in; the export has already been written when the constructor
        /// returns.
        /// </summary>
        public readonly string Filename;
        public frmDummy(string filename)
        {
            InitializeComponent();

            OverlappingBars();
            Filename = filename;
            // The export size follows the control's size at this point, 800 × 450 from the
            // designer, because the form hasn't been shown or resized yet.
            chart1.ExportImageSize = new System.Drawing.Size(this.chart1.Width, this.chart1.Height);
            if (System.IO.File.Exists(filename))
            {
                System.IO.File.Delete(filename);
            }
            // The extension match ignores case, so CHART.PNG is saved as PNG.
            if (filename.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) || filename.EndsWith(".png",StringComparison.InvariantCultureIgnoreCase))
            {
                // jpeg places black scaling bar, so first create bmp and then convert to jpeg!
                string tempFile = System.IO.Path.GetTempFileName();
                // GetTempFileName creates an empty file; the bitmap goes to that name plus .bmp,
                // and finally deletes both, ignoring any failure.
                string temp = tempFile + ".bmp";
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
                        System.IO.File.Delete(tempFile);
                    }
                    catch
                    {}

                }
            }
            else
            {
                // Any other extension, for example chart.gif, receives BMP content.
                chart1.Export(ChartFX.WinForms.FileFormat.Bmp, filename);
            }
        }

        // Bars overlapping each other
        private void OverlappingBars()
        {
            // The data has to be populated first so that Series[0] to Series[2] exist when their
            // Volume is set below.
            PopulateCarProduction(this.chart1);
            chart1.Titles.Add(new TitleDockable("Wine Sales by Month"));
            // The percentage format shows the 0 to 1 values as percentages, so 0.62 appears as
            // 62%.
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
            double[,] production = {
                { 0.62, 0.58, 0.71, 0.75, 0.80, 0.84, 0.78, 0.69, 0.88, 0.92, 0.86, 0.95 },   // Sedans
                { 0.41, 0.45, 0.47, 0.52, 0.55, 0.50, 0.48, 0.44, 0.57, 0.61, 0.59, 0.63 },   // Vans
                { 0.18, 0.22, 0.25, 0.21, 0.27, 0.30, 0.26, 0.24, 0.31, 0.33, 0.29, 0.35 } }; // Trucks
            // The series and point counts are set before the loop copies the 3 × 12 values into
            // the chart row by row.
            chart1.Data.Series = 3;
            chart1.Data.Points = 12;
            for (int series = 0; series < 3; series++)
            {
                for (int point = 0; point < 12; point++)
                {
                    chart1.Data[series, point] = production[series, point];
                }
            }
        }
    }
}
