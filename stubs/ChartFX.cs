// Stand-in for the ChartFX.WinForms chart control, a commercial renderer that no registry here serves.
// It holds only what frmDummy uses; Export draws the titles and the horizontal bars plainly, no axes or legends.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ChartFX.WinForms
{
    public enum AxisFormat { Percentage }

    public enum FileFormat { Bmp }

    public enum Gallery { Bar }

    public class TitleDockable
    {
        public TitleDockable(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    public class Title
    {
        public int Separation { get; set; }
    }

    public class ValueFormat
    {
        public AxisFormat Format { get; set; }
    }

    public class Axis
    {
        public Title Title { get; } = new Title();
        public ValueFormat LabelsFormat { get; } = new ValueFormat();
        public bool AutoScroll { get; set; }
    }

    public class Pane
    {
        public Title Title { get; } = new Title();
    }

    public class AllSeriesAttributes
    {
        public object MarkerTemplate { get; set; }
        public bool Horizontal { get; set; }
    }

    public class SeriesAttributes
    {
        public int Volume { get; set; }
    }

    public class Data
    {
        private readonly List<SeriesAttributes> series;
        private double[,] values = new double[0, 0];

        internal Data(List<SeriesAttributes> series)
        {
            this.series = series;
        }

        public int Series
        {
            get { return values.GetLength(0); }
            set
            {
                values = new double[value, Points];
                while (series.Count < value) series.Add(new SeriesAttributes());
            }
        }

        public int Points
        {
            get { return values.GetLength(1); }
            set { values = new double[Series, value]; }
        }

        public double this[int series, int point]
        {
            get { return values[series, point]; }
            set { values[series, point] = value; }
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        private static readonly Color[] SeriesColors = { Color.SteelBlue, Color.DarkOrange, Color.SeaGreen, Color.Firebrick, Color.MediumPurple };
        private Gallery gallery;

        public Chart()
        {
            Data = new Data(Series);
        }

        public AllSeriesAttributes AllSeries { get; } = new AllSeriesAttributes();
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();
        public Pane MainPane { get; } = new Pane();
        public List<TitleDockable> Titles { get; } = new List<TitleDockable>();
        public List<SeriesAttributes> Series { get; } = new List<SeriesAttributes>();
        public Data Data { get; }
        public object GalleryAttributes { get; private set; }
        public Size ExportImageSize { get; set; }

        public Gallery Gallery
        {
            get { return gallery; }
            set
            {
                gallery = value;
                GalleryAttributes = new Galleries.Bar();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Export(FileFormat format, string fileName)
        {
            using (Bitmap bitmap = new Bitmap(ExportImageSize.Width, ExportImageSize.Height))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                float top = 5;
                foreach (TitleDockable title in Titles)
                {
                    g.DrawString(title.Text, Font, Brushes.Black, 5, top);
                    top += Font.GetHeight(g) + 5;
                }
                double max = 0;
                for (int s = 0; s < Data.Series; s++)
                    for (int p = 0; p < Data.Points; p++)
                        max = Math.Max(max, Data[s, p]);
                float rowHeight = (bitmap.Height - top) / Math.Max(1, Data.Points);
                for (int p = 0; p < Data.Points; p++)
                {
                    for (int s = 0; s < Data.Series; s++)
                    {
                        float thickness = rowHeight * Series[s].Volume / 100f;
                        float length = max > 0 ? (float)(Data[s, p] / max * (bitmap.Width - 10)) : 0;
                        using (Brush brush = new SolidBrush(SeriesColors[s % SeriesColors.Length]))
                        {
                            g.FillRectangle(brush, 5, top + p * rowHeight + (rowHeight - thickness) / 2, length, thickness);
                        }
                    }
                }
                bitmap.Save(fileName, ImageFormat.Bmp);
            }
        }
    }
}

namespace ChartFX.WinForms.Galleries
{
    public enum VectorBarTemplate { TorqueBarInv }

    public class Bar
    {
        public bool Overlap { get; set; }
        public VectorBarTemplate Template { get; set; }
    }
}
