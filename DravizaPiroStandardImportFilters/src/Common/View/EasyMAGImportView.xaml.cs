using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.StandardImportFilters.Common.Interface;

namespace Draviza.Piro.StandardImportFilters.Common.View
{
    [Export(typeof(IEasyMAGImportView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class EasyMAGImportView : Window, IEasyMAGImportView
    {
        public EasyMAGImportView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model shows the grid of the mode (segments or storage plates).
        /// </summary>
        public bool? ShowDialog(object owner, bool isStorageImport)
        {
            Owner = owner as Window;
            return ShowDialog();
        }
    }
}
