/*
 * Keeps a single license activation window at a time, owned by the main window, and Current
 * creates it when it is first needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WALTR.Windows
{
    /// <summary>
    /// Interaction logic for ActivateUniversalLicenseWindow.xaml
    /// </summary>
    public partial class ActivateUniversalLicenseWindow : Window
    {
        private static ActivateUniversalLicenseWindow _current;
        public static ActivateUniversalLicenseWindow Current => _current ?? (_current = new ActivateUniversalLicenseWindow());

        public ActivateUniversalLicenseWindow()
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;
            this.Closed += (object sender, EventArgs args) =>
            {
                // A closed WPF window can't be shown again, so clearing the field makes Current
                // build a fresh one.
                _current = null;
            };
        }

    }
}
