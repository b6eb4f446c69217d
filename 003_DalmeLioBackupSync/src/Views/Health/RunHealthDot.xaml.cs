/*
 * Dot control whose Health dependency property decides how it looks.
 */
using System.Windows;
using System.Windows.Controls;
using DalmeLio.Models.Jobs;

namespace DalmeLio.BackupSync.Views.Health
{
    /// <summary>
    /// One run as a dot: its <see cref="RunHealth"/> is the whole visual.
    /// </summary>
    public partial class RunHealthDot : UserControl
    {
        public RunHealthDot()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to RunHealth.Ok, so a dot with no bound value shows as Ok.
        /// </summary>
        public static readonly DependencyProperty HealthProperty =
            DependencyProperty.Register(
                nameof(Health),
                typeof(RunHealth),
                typeof(RunHealthDot),
                new PropertyMetadata(RunHealth.Ok));

        public RunHealth Health
        {
            get { return (RunHealth)GetValue(HealthProperty); }
            set { SetValue(HealthProperty, value); }
        }
    }
}
