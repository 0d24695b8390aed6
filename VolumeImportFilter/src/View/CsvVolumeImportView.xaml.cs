/*
 * Hosts the CSV volume import window as a MEF part exported as ICsvVolumeImportView, with a fresh
 * instance for each import (NonShared), and maps that interface's members onto the WPF Window's
 * own.
 */
using System.ComponentModel.Composition;
using System.Windows;
using VolumeImportFilter.Interface;

namespace VolumeImportFilter.View
{
    [Export(typeof(ICsvVolumeImportView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CsvVolumeImportView : Window, ICsvVolumeImportView
    {
        public CsvVolumeImportView()
        {
            InitializeComponent();
        }
        
        public bool? ShowDialog(object owner)
        {
            // An owner that is not a Window gives a null Owner, so the dialog then opens unowned.
            Owner = owner as Window;
            return base.ShowDialog();
        }

        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        void ICsvVolumeImportView.Close()
        {
            Close();
        }
    }
}
