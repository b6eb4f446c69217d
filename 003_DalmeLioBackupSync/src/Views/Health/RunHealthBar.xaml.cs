/*
 * Timeline control whose Segments dependency property carries the runs to draw, one segment each.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.BackupSync.Views.Health
{
    /// <summary>
    /// The run-health timeline: one segment per run.
    /// </summary>
    public partial class RunHealthBar : UserControl
    {
        public RunHealthBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so Segments is null until bound and accepts any
        /// IEnumerable.
        /// </summary>
        public static readonly DependencyProperty SegmentsProperty =
            DependencyProperty.Register(nameof(Segments), typeof(IEnumerable), typeof(RunHealthBar));

        public IEnumerable Segments
        {
            get { return (IEnumerable)GetValue(SegmentsProperty); }
            set { SetValue(SegmentsProperty, value); }
        }
    }
}
