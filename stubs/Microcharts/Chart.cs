// Stand-in for Microcharts' core chart types (Chart, BarChart, Entry): they hold the values a chart is drawn from; no drawing.
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public abstract class Chart
    {
        public float LabelTextSize { get; set; }

        public float? MaxValue { get; set; }

        public IEnumerable<Entry> Entries { get; set; }
    }

    public class BarChart : Chart
    {
    }

    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; }
    }
}
