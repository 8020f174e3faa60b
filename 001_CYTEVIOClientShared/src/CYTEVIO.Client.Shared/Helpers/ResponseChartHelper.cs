/*
 * Animates a bar chart of answer counts. StartUpdating stores a ResponseSummary, creates the chart
 * if needed and starts a System.Threading.Timer that fires every 15 ms. Each tick rebuilds the
 * entries scaled by a percentage that rises by one per tick, raises ChartUpdated, and stops the
 * timer after 100. StopUpdating clears the summary and halts the timer. All three share one lock,
 * so a tick never sees a half-changed summary; ticks run on thread-pool threads, so ChartUpdated
 * handlers are called off the UI thread.
 */
using Microcharts;
using CYTEVIO.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using System.Threading;

namespace CYTEVIO.Client.Shared.Helpers
{
    public class ResponseChartHelper
    {
        public event EventHandler<Chart> ChartUpdated;

        private Chart _chart;
        Timer _timer;
        ResponseSummary _responseSummary;
        readonly object _updateGuard = new object();

        private int _percent;

        public Chart Chart
        {
            get
            {
                if (_chart == null)
                {
                    CreateChart();
                }
                return _chart;
            }
        }

        public int Percent => _percent;

        public void StopUpdating()
        {
            lock (_updateGuard)
            {
                _responseSummary = null;
                // Passing -1 for both times stops the timer without disposing it, so StartUpdating
                // can reuse it.
                _timer?.Change(-1, -1);
            }
        }

        public void StartUpdating(ResponseSummary responseSummary, int startPercentage = 0)
        {
            lock (_updateGuard)
            {
                _responseSummary = responseSummary;
                if (_responseSummary == null)
                {
                    return;
                }

                if (_chart == null)
                {
                    CreateChart();
                }
                InitializeTimer(startPercentage);
            }
        }

        private void CreateChart()
        {
            _chart = new BarChart { LabelTextSize = 40, Entries = new Entry[0] };
        }

        void InitializeTimer(int startPercentage)
        {
            _percent = startPercentage;

            if (_timer == null)
            {
                _timer = new Timer(OnTimerAdvanced); 
            }
            // The first tick fires at once. Restarting also resets the percentage to
            // startPercentage, so the animation replays from there.
            _timer.Change(0, 15);
        }

        void OnTimerAdvanced(object state)
        {
            lock (_updateGuard)
            {
                if (_responseSummary == null || _chart == null)
                {
                    return;
                }

                try
                {
                    var entries = new List<Entry>();
                    var colors = ColorScheme.ButtonScheme;
                    for (int i = 0; i < _responseSummary.ResponseCountPerAnswer.Length; i++)
                    {
                        // Values are count times percent so bars grow smoothly; dividing by 100 in
                        // ValueLabel shows the true count at 100 percent, while count 7 at 50
                        // percent shows value 350 labelled "3".
                        int value = _percent * _responseSummary.ResponseCountPerAnswer[i];
                        // Uses the supplied label when present and non-empty; otherwise it uses
                        // the letters A, B, C and so on from character code 65 plus the index.
                        string label = (_responseSummary.Labels != null && i < _responseSummary.Labels.Length && !string.IsNullOrEmpty(_responseSummary.Labels[i])) ? _responseSummary.Labels[i] : Convert.ToChar(65 + i).ToString();
                        Entry entry = new Entry(value)
                        {
                            Label = label,
                            ValueLabel = (value / 100).ToString(),
                            Color = label == "-" ? SKColors.LightGray : new SKColor(colors[i % colors.Length].R, colors[i % colors.Length].G, colors[i % colors.Length].B)
                        };
                        entries.Add(entry);
                    }
                    if (_responseSummary.ResponseCountPerAnswer.Length > 0)
                    {
                        // Scale tops at the largest count plus 4, rounded up to a multiple of 5
                        // and scaled by 100: a maximum of 7 gives 15, so 1500, and a maximum of 0
                        // gives 500.
                        _chart.MaxValue = (float)(Math.Ceiling((_responseSummary.ResponseCountPerAnswer.Max() + 4) / 5.0) * 5 * 100);
                    }
                    _chart.Entries = entries.ToArray();

                    OnChartUpdated();

                    _percent++;
                    // Ticking stops after the 100 percent frame has been published; the percentage
                    // is left at 100.
                    if (_percent > 100)
                    {
                        _timer.Change(-1, -1);
                        _percent = 100;
                    }
                }
                catch
                {
                    // Any failure while building entries stops the animation instead of repeating
                    // the error every 15 ms.
                    _timer.Change(-1, -1);
                }
            }
        }

        private void OnChartUpdated()
        {
            ChartUpdated?.Invoke(this, _chart);
        }
    }
}
