/*
 * Export filter plugin that turns every position of the plate held by its writer into a
 * ReactionExport record and hands the list to that writer. ShowDialog creates a fresh export view
 * model, links it back to this filter and loads the stored encoding before showing it. The view
 * model's commands later call SaveSettings, set ExportWriter and call Export. Settings live under
 * a per-user registry key shared with the save-file command, which reads the ExportFolder value
 * written here. LoadSettings and SaveSettings do nothing until ShowDialog has assigned the view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Waf.Applications;
using Draviza.Piro.Domain;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel;
using System.ComponentModel.Composition;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.Writer;
using Draviza.Piro.AppController.ExportFilters.Exceptions;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter
{
    /// <summary>
    /// Reaction setup export plugin for Rotor Gene.
    /// </summary>
    [Export(typeof(IExportFilter))]
    public class RotorGeneExportFilter : ReactionExportFilterBase
    {
        #region Non public properties
        /// <summary>
        /// Set by the export command just before Export is called; Export refuses to run while it
        /// is null.
        /// </summary>
        protected IReactionExportWriter _reactionExportWriter = null;
        protected RotorGeneExportViewModel _viewModel = null;
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appController"></param>
        [ImportingConstructor]
        public RotorGeneExportFilter(IApplicationController appController)
        {
            // _applicationController is declared in the base class; storing it is the only work
            // the importing constructor does.
            this._applicationController = appController;
        }
        #region ExportFilterBase implementation
        public override IReactionExportWriter ExportWriter
        {
            get
            {
                return this._reactionExportWriter;
            }
            set
            {
                this._reactionExportWriter = value;
            }
        }
        /// <summary>
        ///  <see cref="ExportFilterBase.FilterName"/>
        ///  Overridden. 
        ///  <param>Gets the name of the filter.</param>
        ///  
        /// </summary>
        /// <value></value>
        public override string FilterName
        {
            get
            {
                // A new text cache is built on every read, and the second GetText argument serves
                // as the fallback text.
                ModuleTextsCache moduleTexts = new ModuleTextsCache("Piro", "RotoGeneExportViewModel");
                return moduleTexts.GetText("RotoGeneExport", "RotoGene export");
            }
        }
        /// <summary>
        ///  <see cref="ExportFilterBase.ImageSource"/>
        ///  Overridden.
        /// </summary>
        /// <value></value>
        public override string ImageSource
        {
            get
            {
                // AbsolutePath yields only the path part of the pack URI, so the scheme and
                // authority are dropped from the returned string.
                return new Uri("pack://application:,,,/RotorGeneExportFilter;component/Icons/RotorGene_icon.png", System.UriKind.RelativeOrAbsolute).AbsolutePath;
            }
        }
        /// <summary>
        ///  <see cref="ExportFilterBase.ShouldExportReactionMatrix"/>
        ///  Overridden. 
        ///  <param>True is returned.</param>
        ///  
        /// </summary>
        /// <value></value>
        public override bool ShouldExportReactionMatrix
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        ///  <see cref="ExportFilterBase.ShowDialog"/>
        ///  Overridden. 
        /// </summary>
        /// <param name="owner"></param>
        public override void ShowDialog(object owner)
        {
            ApplicationContext appContext = ApplicationContext.Context();
            // In ItestMode no view model is created, so no dialog appears and the settings methods
            // keep doing nothing.
            if (appContext.ItestMode)
                return;
            // The view model is exported as NonShared, so each call gets a new instance whose Init
            // has already gathered encodings, plates and compositions.
            this._viewModel = appContext.CompositionContainer.GetExportedValue<RotorGeneExportViewModel>();
            // This back-reference lets the view model's commands reach SaveSettings, ExportWriter
            // and Export on this filter.
            this._viewModel.ReactionExportFilter = this;
            // Must follow the assignment above, since LoadSettings only acts on a non-null
            // _viewModel.
            LoadSettings();
            this._viewModel.ShowDialog(owner);
        }
        /// <summary>
        ///  <see cref="ExportFilterBase.SaveSettings"/>
        ///  Overridden. 
        /// </summary>
        public override void SaveSettings()
        {
            if (this._viewModel != null)
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Draviza.Piro.AppController.Services.BrandingService.Branding.RegistryRoot + "\\Settings\\StandardExportFilters\\RotorGeneExportFilter");
                // The encoding is stored as its code page number, for example 65001 for UTF-8, and
                // LoadSettings turns it back into an Encoding.
                key.SetValue("SelectedEncoding", this._viewModel.SelectedEncoding.CodePage, Microsoft.Win32.RegistryValueKind.DWord);
                if (!string.IsNullOrEmpty(this._viewModel.ExportFilename))
                {
                    // Only the folder of the chosen file is stored, and the save-file command uses
                    // it as its initial directory. Path errors from FileInfo are swallowed, so the
                    // encoding value is still kept.
                    try
                    {
                        key.SetValue("ExportFolder", new System.IO.FileInfo(this._viewModel.ExportFilename).DirectoryName, Microsoft.Win32.RegistryValueKind.String);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        ///  <see cref="ExportFilterBase.LoadSettings"/>
        ///  Overridden. 
        /// </summary>
        public override void LoadSettings()
        {
            if (this._viewModel != null)
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Draviza.Piro.AppController.Services.BrandingService.Branding.RegistryRoot + "\\Settings\\StandardExportFilters\\RotorGeneExportFilter", false);
                // A missing key leaves the view model's current encoding in place; a missing value
                // falls back to the current code page.
                if (key != null)
                {
                    this._viewModel.SelectedEncoding = System.Text.Encoding.GetEncoding((int)key.GetValue("SelectedEncoding", this._viewModel.SelectedEncoding.CodePage));
                }

            }
        }
        /// <summary>
        ///  <see cref="ExportFilterBase.Export"/>
        ///  Overridden. 
        /// </summary>
        public override void Export()
        {
            // Export depends on the writer set by the export command, which also sets the writer's
            // PlateToExport.
            if (this._reactionExportWriter == null)
                throw new InvalidOperationException("ReactionExportWriter has not been set.");

            try
            {
                // The writer must be a RotorGeneExportWriter, because the plate to walk comes from
                // its PlateToExport.
                RotorGeneExportWriter rotorGeneExportWriter = this._reactionExportWriter as RotorGeneExportWriter;
                List<ReactionExport> reactionExportList = new List<ReactionExport>();
                // Every position yields one record, in the plate's position order, including
                // positions outside a reaction area.
                foreach (Position p in rotorGeneExportWriter.PlateToExport.Positions)
                {
                    ReactionDefinition rd = null;
                    ReactionContent rc = null;
                    // Only reaction-area positions carry a ReactionContent; for them the
                    // allocation is treated as a Well.
                    if (p.FunctionalArea is ReactionArea)
                    {
                        rc = ((p.Allocation as Well).Content as ReactionContent);
                        rd = rc.Definition;
                    }
                    var export = new ReactionExport();
                    export.Well = p.FullDisplayCoordinate;
                    export.Coordinate = p.DisplayCoordinate;
                    export.ReactionDefinition = rd;
                    // Positions without content get an empty sample name and ID and a
                    // concentration of "0.00". Content concentrations are formatted with two
                    // decimals in _enCulture, so 1.5 becomes "1.50" when that culture uses a dot
                    // separator.
                    export.SampleName = rc != null ? rc.SampleName : string.Empty;
                    export.SampleID = rc != null ? rc.SampleID : string.Empty;
                    export.Concentration = rc != null ? rc.Concentration.ToString("0.00", _enCulture) : "0.00";
                    export.ReactionContent = rc;

                    reactionExportList.Add(export);
                }
                // Writes through the property, which returns the same writer checked above.
                this.ExportWriter.Write(reactionExportList);
            }
            catch (Exception e)
            {
                // Every failure, including writer I/O errors, reaches callers as a
                // ReactionExportFilterException with the original error as its inner exception.
                throw new ReactionExportFilterException("Unable to export reactions.", e);
            }
        }
        public override ExportFilterType FilterType
        {
            get { return ExportFilterType.Copy; }
        }
        #endregion
    }
}
